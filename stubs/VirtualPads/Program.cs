using System;
using BelbeTro;

namespace VirtualPads
{
    /// <summary>
    /// Starts the game as its Program.Main does, with N virtual pads (the argument, 1 to 4) plugged in.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            int count = args.Length > 0 ? Math.Clamp(int.Parse(args[0]), 1, 4) : 1;
            using (var game = new Game1())
            {
                game.Components.Add(new VirtualPadComponent(game, count));
                game.Run();
            }
        }
    }
}
