/*
 * Logs each failure or warning at most once per session, keyed by the place it came from.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;

namespace BRATAVIK.Stjarna
{
    /// <summary>
    /// Reports each failure or warning once per session, so a broken pass does not flood the log.
    /// </summary>
    internal static class Safety
    {
        private static readonly HashSet<string> Reported = new HashSet<string>(StringComparer.Ordinal);

        public static void Failed(string where, Exception ex)
        {
            // The key is recorded before the log is checked, so a failure seen while Log is unset
            // is never logged later.
            if (!Reported.Add(where)) return;

            ManualLogSource log = StjarnaPlugin.Log;
            if (log == null) return;

            log.LogError("Stjarna: " + where +
                " threw and was ignored, so the game keeps its own quality number. This is a bug in Stjarna; " +
                "please report it. It will not be reported again this session.\n" + ex?.ToString());
        }

        public static void Warn(string where, string message)
        {
            // Warnings use a "warn:" prefix in the same set, so a warning and a failure from one
            // place are each reported once.
            if (!Reported.Add("warn:" + where)) return;
            StjarnaPlugin.Log?.LogWarning("Stjarna: " + message);
        }
    }
}
