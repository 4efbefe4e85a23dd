/// <summary>
/// Pairs a callback taking an EnemyWaveSurvival with a squad ID, default 0.
/// </summary>
internal struct Wave
{
	public System.Action<EnemyWaveSurvival> action;

	public int squadID;

	public Wave(System.Action<EnemyWaveSurvival> action, int squadID = 0)
	{
		this.action = action;
		this.squadID = squadID;
	}
}
