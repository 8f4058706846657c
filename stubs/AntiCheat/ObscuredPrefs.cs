// Stand-in for Anti-Cheat Toolkit's ObscuredPrefs (in CodeStage.AntiCheat.ObscuredTypes, where the game reaches it): PlayerPrefs underneath; no alteration is ever detected here.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        public static event Action onAlterationDetected;
        public static event Action onPossibleForeignSavesDetected;

        public static void SetBool(string key, bool value) { PlayerPrefs.SetInt(key, value ? 1 : 0); }
        public static bool GetBool(string key, bool defaultValue) { return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0; }
    }
}
