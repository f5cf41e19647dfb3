using System;

namespace Player
{
    // The console player: `dotnet run --project player [prefsFile]`, then one command a line.
    public static class Program
    {
        public static int Main(string[] args)
        {
            string prefs = args.Length > 0 ? args[0] : "player.prefs.json";
            Game game = Game.Start(prefs);
            string line;
            while (!game.Quit && (line = Console.ReadLine()) != null)
            {
                string output = game.Execute(line);
                if (output.Length > 0)
                {
                    Console.WriteLine(output);
                }
            }
            game.Stop();
            return 0;
        }
    }
}
