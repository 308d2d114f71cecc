using System;
using System.IO;
using System.Linq;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Plays the game through the example's scenes with the commands a player types, and reads what it prints.</summary>
    public class Player
    {
        private readonly StringWriter _output = new StringWriter();
        private readonly TextWriter _console = Console.Out;
        public Game Game { get; }

        public Player(bool freshPrefs = true)
        {
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            if (freshPrefs) File.Delete(UnityEngine.PlayerPrefs.FileName);
            Console.SetOut(_output);
            try { Game = new Game(_output); }
            finally { Console.SetOut(_console); }
        }

        /// <summary>Types the lines; returns everything printed meanwhile (the game's log and the commands' output).</summary>
        public string Do(params string[] lines)
        {
            int start = _output.GetStringBuilder().Length;
            Console.SetOut(_output);
            try { foreach (var line in lines) Game.Execute(line); }
            finally { Console.SetOut(_console); }
            return _output.ToString().Substring(start);
        }

        /// <summary>The line `show PATH` prints for the object itself.</summary>
        public string Show(string path) => Do("show " + path).Split('\n').First().Trim();
    }
}
