using System;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // The game's data files (hardModules.json, savefiles/) lie in the output folder.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            var game = new Game(Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null && game.Execute(line)) { }
        }
    }
}
