/*
 * Serializable record holding arrays of names, levels and scores.
 */
using System;

namespace PrismaticXNA
{
    [Serializable()]
    public struct HighScoreData
    {
        public string[] names;
        public int[] levels;
        public int[] scores;
    }
}
