/*
 * One leaderboard row: a score, an eight-character name and the highest level reached, each freely
 * settable.
 */
namespace MeteorMadness
{
    public class LeaderboardEntry
    {
        private ulong scoreValue = new ulong();

        public ulong ScoreValue
        {
            get { return scoreValue; }
            set { scoreValue = value; }
        }
        private char[] playerName = new char[8];

        public char[] PlayerName
        {
            get { return playerName; }
            set { playerName = value; }
        }
        private uint maxLevel = new uint();

        public uint MaxLevel
        {
            get { return maxLevel; }
            set { maxLevel = value; }
        }

        public LeaderboardEntry(ulong score, char[] name, uint level)
        {
            this.scoreValue = score;
            // Keeps the caller's array itself rather than a copy, so the default eight-char array
            // is replaced and later edits to that array show up in this entry.
            this.playerName = name;
            this.maxLevel = level;
        }
    }
}
