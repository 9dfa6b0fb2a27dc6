// Start: dotnet run --project example/Host -- [--game DIR] [--summitwatch] [--peaksentinel]
// then one command a line on standard input (see README.md).
using System;

namespace CyvaLix.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Without --game, the current working directory is the game folder.
            string game = Environment.CurrentDirectory;
            bool summitWatch = false, peakSentinel = false;
            for (int i = 0; i < args.Length; i++)
            {
                // A "--game" with no value after it falls through to the usage branch.
                if (args[i] == "--game" && i + 1 < args.Length) game = args[++i];
                else if (args[i] == "--summitwatch") summitWatch = true;
                else if (args[i] == "--peaksentinel") peakSentinel = true;
                else
                {
                    Console.Error.WriteLine("用法: Host [--game DIR] [--summitwatch] [--peaksentinel]");
                    // Exit code 2 means bad arguments; a normal run returns 0.
                    return 2;
                }
            }

            GameHost host = new GameHost();
            host.Start(game, summitWatch, peakSentinel);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Each command is echoed with "> " so the output reads as a transcript.
                Console.WriteLine("> " + line);
                if (!host.Execute(line)) break;
            }
            // The plugin is destroyed on quit and also at the end of input.
            host.Stop();
            return 0;
        }
    }
}
