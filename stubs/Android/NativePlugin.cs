// Stands in for the game's Android Java plug-in (APK signature, native dialogs, toasts, share sheet, local notifications): there is no device and no APK here.
using System;
using UnityEngine;

namespace Evmevan.Android
{
    public static class NativePlugin
    {
        public static bool NotificationsEnabled { get; private set; }

        public static string GetAPKKeyHash()
        {
            return string.Empty;
        }

        public static void ShowDialog(string title, string message, string yes, string no, bool cancelable, Action<bool> onResult)
        {
            Debug.Log("[Android dialog] " + title + " " + message + " (" + yes + "/" + no + "): dismissed");
            if (onResult != null) onResult(false);
        }

        public static void ShowToast(string message)
        {
            Debug.Log("[Android toast] " + message);
        }

        public static void ShareText(string title, string body, string chooserTitle)
        {
            Debug.Log("[Android share] " + chooserTitle + ": " + title + " " + body);
        }

        public static void SetNotificationsEnabled(bool enabled)
        {
            NotificationsEnabled = enabled;
        }

        public static void ClearNotifications()
        {
        }
    }
}
