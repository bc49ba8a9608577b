using System;
using System.IO;

namespace MeteorMadness
{
    public static class Program
    {
        /// <summary>
        /// Cell.cs and LevelData.cs read Content/ by relative path, so the program's folder is
        /// made the working directory before the game starts.
        /// </summary>
        static void Main(string[] args)
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            using (Main game = new Main())
            {
                game.Run();
            }
        }
    }
}
