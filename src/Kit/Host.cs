using System;
using System.IO;

namespace Crimson.Kit
{
    /// <summary>What the program knows about the machine it runs on: where its files live, and its log.</summary>
    public static class Host
    {
        /// <summary>The per-user folder that settings, history and the log are saved in.</summary>
        public static string DataDir { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Crimson Aim Trainer");

        /// <summary>Set when the program only renders pictures (the snapshot start) rather than serving a player.</summary>
        public static bool RenderMode { get; set; }

        public static void Log(string line)
        {
            try
            {
                Directory.CreateDirectory(DataDir);
                File.AppendAllText(Path.Combine(DataDir, "log.txt"), DateTime.Now.ToString("s") + "  " + line + Environment.NewLine);
            }
            catch { }
        }

        public static void Log(Exception ex) => Log(ex.ToString());
    }
}
