// Does the script host's part: creates the script as the host does on load, places the player's ped
// and runs frames. Arguments: groups of "x y z seconds", run in turn.
using System;
using System.Globalization;
using System.Threading;
using GTA;
using GTA.Math;

namespace MultiBeachNpcPath.Example
{
    public static class Program
    {
        /// <summary>
        /// Arguments are read four at a time while a full group remains, so a trailing partial
        /// group is skipped: with six arguments only the group at index 0 runs, since 4 + 3 &lt; 6
        /// fails.
        /// </summary>
        public static void Main(string[] args)
        {
            MultiPathNpcScript script = new MultiPathNpcScript();
            DateTime start = DateTime.Now;
            // Advancing nextPrint by one second, not from the current time, keeps prints on a
            // one-second grid; after a stall longer than a second, each following frame prints
            // until it catches up.
            DateTime nextPrint = start.AddSeconds(1);
            for (int i = 0; i + 3 < args.Length; i += 4)
            {
                // The player's ped is never in the world's list, so frames never move it and it
                // stays where each group puts it.
                Game.Player.Character.Position = new Vector3(Parse(args[i]), Parse(args[i + 1]), Parse(args[i + 2]));
                DateTime end = DateTime.Now.AddSeconds(Parse(args[i + 3]));
                while (DateTime.Now < end)
                {
                    World.RunFrame(script);
                    if (DateTime.Now >= nextPrint)
                    {
                        Console.WriteLine("{0:F1}s player {1}", (DateTime.Now - start).TotalSeconds,
                            Format(Game.Player.Character.Position));
                        foreach (Ped ped in World.GetAllPeds())
                        {
                            string state = ped.Task.IsJumping ? "jumps" : ped.Task.IsRunning ? "runs" : "stands";
                            Console.WriteLine("  {0} {1} heading {2:F1} {3}", ped.Model.Name, Format(ped.Position),
                                ped.Heading, state);
                        }
                        nextPrint = nextPrint.AddSeconds(1);
                    }
                    Thread.Sleep(20);
                }
            }
        }

        private static float Parse(string text)
        {
            // Invariant culture makes "1.5" parse the same under any locale; text that is not a
            // number throws and ends the run.
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        private static string Format(Vector3 v)
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", v.X, v.Y, v.Z);
        }
    }
}
