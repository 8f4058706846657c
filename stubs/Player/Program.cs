// The start: a console program that plays Unity's part: registers the scenes, loads build index 0 and runs typed commands.
using System;
using System.IO;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string file = null, data = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else file = args[i];
            }
            Game game = new Game(data ?? Path.Combine(Path.GetTempPath(), "AlienInvasionPlayer"));
            game.Start();
            TextReader input = file == null ? Console.In : new StreamReader(file);
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (!game.Execute(line)) break;
            }
            game.Quit();
            return 0;
        }
    }
}
