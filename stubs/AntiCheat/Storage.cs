// Stand-in for Anti-Cheat Toolkit (CodeStage.AntiCheat.Storage): PlayerData imports this namespace and calls nothing in it; it holds the device-lock levels of saved prefs.
namespace CodeStage.AntiCheat.Storage
{
    public enum DeviceLockLevel { None, Soft, Strict }
}
