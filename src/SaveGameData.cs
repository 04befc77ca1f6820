/*
 * Serializable struct of saved progress: tutorial flags, win counts per mode, highest levels
 * reached, magic points, puzzle score, puzzle completion flags and the guide beam setting. Its
 * fields are public, so the caller fills and reads them directly.
 */
using System;
using System.Xml.Serialization;

namespace PrismaticXNA
{
    /// <summary>
    /// The data used to save score and configuration data
    /// to isolated storage.
    /// </summary>
    [Serializable()]
    public struct SaveGameData
    {
        public bool[] shouldShowTutorial;
        /// <summary>
        /// There is one win counter for each GameMode except PUZZLE.
        /// </summary>
        public int numTimedWins;
        public int numPointsWins;
        public int numPiecesWins;
        public int numGoldTimedWins;
        public int numGoldPointsWins;
        public int numGoldPiecesWins;
        public int numVersusWins;

        public int highestTimedLevel;
        public int highestPointsLevel;
        public int highestPiecesLevel;
        
        public int numMagicPoints;

        public int totalPuzzleScore;
        public bool[] puzzlesCompleted;

        public bool showGuideBeam;
    }
}
