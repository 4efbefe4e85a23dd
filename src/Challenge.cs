/*
 * Holds one challenge entry: two callbacks, a title shown after a delay, a special parameter
 * defaulting to -1, a biome and a priority.
 */
using System;

internal struct Challenge
{
	public Action action;

	public Action prepAction;

	public string title;

	public float titleDelay;

	public int specialParameter;

	public BiomeType biome;

	/// <summary>
	/// Higher values come first in ChallengeList.FinalizeList unless the survival type is Random.
	/// </summary>
	public int priority;

	public Challenge(Action action, Action prepAction, string title, float titleDelay, int specialParameter = -1, BiomeType biome = BiomeType.None, int priority = 0)
	{
		this.action = action;
		this.prepAction = prepAction;
		this.title = title;
		this.titleDelay = titleDelay;
		this.specialParameter = specialParameter;
		this.biome = biome;
		this.priority = priority;
	}
}
