using System;
using System.IO;
using System.Runtime.Serialization.Json;
using Crimson.Aim.Core;
using Crimson.Kit;

namespace Crimson.Aim.App
{
    /// <summary>The player's settings and history, kept in memory and saved as JSON in Host.DataDir.</summary>
    public static class State
    {
        public static AimSettings Settings { get; private set; } = new AimSettings();
        public static History History { get; private set; } = new History();

        /// <summary>Held only when a licence says so; the project has no licence code, so it stays false.</summary>
        public static bool Premium { get; private set; }

        static string SettingsFile => Path.Combine(Host.DataDir, "settings.json");
        static string HistoryFile => Path.Combine(Host.DataDir, "history.json");

        public static void Load()
        {
            Settings = Read<AimSettings>(SettingsFile) ?? new AimSettings();
            Settings.Repair();
            History = Read<History>(HistoryFile) ?? new History();
        }

        /// <summary>A scenario outside Premium is open to everyone; one inside it needs Premium held.</summary>
        public static bool CanPlay(string id) => !Scenarios.Create(id).Premium || Premium;

        public static void SaveSettings() => Write(SettingsFile, Settings);
        public static void SaveHistory() => Write(HistoryFile, History);

        static T Read<T>(string file) where T : class
        {
            if (!File.Exists(file)) return null;
            try
            {
                using (var s = File.OpenRead(file))
                    return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(s);
            }
            catch (Exception ex)
            {
                // A damaged file starts over from the defaults rather than stopping the program.
                Host.Log(ex);
                return null;
            }
        }

        static void Write<T>(string file, T value)
        {
            Directory.CreateDirectory(Host.DataDir);
            using (var s = File.Create(file))
                new DataContractJsonSerializer(typeof(T)).WriteObject(s, value);
        }
    }
}
