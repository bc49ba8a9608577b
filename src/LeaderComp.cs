/*
 * Orders leaderboard entries from highest to lowest score by negating the ascending comparison.
 */
using System;
using System.Collections.Generic;

namespace MeteorMadness
{
    public class LeaderComp : IComparer<LeaderboardEntry>
    {
        public int Compare(LeaderboardEntry entryA, LeaderboardEntry entryB)
        {
            return entryA.ScoreValue.CompareTo(entryB.ScoreValue) * -1;
        }
    }
}
