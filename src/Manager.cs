/// <summary>
/// The running GameManager's time-step factors as statics, for `using static Manager`.
/// </summary>
public static class Manager
{
    public static float tStep { get { return Vars.manager.manager.tStep; } }
    public static float tg { get { return Vars.manager.manager.tg; } }
}
