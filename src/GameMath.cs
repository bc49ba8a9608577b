namespace MeteorMadness
{
    public static class GameMath
    {
        /// <summary>
        /// The share of whole that part is, in percent: 5000 of 20000 gives 25.
        /// </summary>
        public static int Percentage(int part, int whole)
        {
            return (int)((long)part * 100 / whole);
        }
    }
}
