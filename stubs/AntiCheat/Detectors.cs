// Stand-in for Anti-Cheat Toolkit (CodeStage.AntiCheat.Detectors): the obscured-types detector starts and never reports a cheat.
using System;

namespace CodeStage.AntiCheat.Detectors
{
    public static class ObscuredCheatingDetector
    {
        public static void StartDetection(Action callback) { }
    }
}
