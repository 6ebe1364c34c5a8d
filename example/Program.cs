/*
 * Takes three optional arguments: the scene, an input script and a run length. When they are
 * missing it uses Bootstrap, an empty script (also used when the script argument is "-") and 60
 * seconds. It then sets the save folder, starts the host and runs it.
 */
using System;
using System.Globalization;
using System.IO;

namespace Example
{
    /// <summary>
    /// The host's part: dotnet run --project example -- [scene] [input-script] [seconds]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = args.Length > 0 ? args[0] : "Bootstrap";
            string script = args.Length > 1 && args[1] != "-" ? File.ReadAllText(args[1]) : "";
            // Invariant culture means "2.5" always parses as 2.5. Text that is not a number makes
            // float.Parse throw.
            float seconds = args.Length > 2 ? float.Parse(args[2], CultureInfo.InvariantCulture) : 60f;
            // The GAME_SAVE environment variable wins. Otherwise saves go to a save folder under
            // Host.Root.
            GamePrefs.folder = Environment.GetEnvironmentVariable("GAME_SAVE") ?? Path.Combine(Host.Root, "save");
            var host = new Host(Console.Out);
            host.Start(scene);
            host.Run(InputScript.Parse(script), seconds);
            return 0;
        }
    }
}
