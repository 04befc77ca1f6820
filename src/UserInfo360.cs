using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;

namespace PrismaticXNA
{
    /// <summary>
    /// A class which stores a pile of random stuff (for now)
    /// </summary>
    public class UserInfo360
    {

        private SaveGameData mData;
        private string mSaveFilename;
        public bool Loaded
        {
            get{ return mLoaded;}
        } // player info loaded property

        private bool mSavePending;
        private bool mLoadPending;
        private bool mLoaded;

        /// <summary>
		/// Constructor
		/// </summary>
        public UserInfo360()
        {
            mSavePending = false;
            mLoadPending = false;
            mLoaded = false;
            InitializeData();
		} // Constructor

        public void Initialize()
        {
            // With nobody signed in at controllerIndex, mSaveFilename keeps its previous value,
            // which may be null.
            if (Gamer.SignedInGamers[StaticStuff.controllerIndex] == null) return;

            string username = Gamer.SignedInGamers[StaticStuff.controllerIndex].Gamertag;
            // The save file is named after the gamertag, so each player on the device has a
            // separate file.
            mSaveFilename = username;
        }

        /// <summary>
        /// This only sets a flag; the actual read happens in TryToSaveIfNeeded, and only when no
        /// save is pending.
        /// </summary>
        public void Load()
        {
            mLoadPending = true;
        }

        private bool DoLoad()
        {
            bool success = false;
            // open the container representing Prismatic's storage
            if (StaticStuff.mDevice != null && StaticStuff.mDevice.IsConnected)
            {
                StorageContainer container = StaticStuff.mDevice.OpenContainer("Prismatic");
                // this is a good idea to avoid possible corruption issues, 
                // especially in this case where we have multiple accounts saving to the same device
                string filename = Path.Combine(container.Path, mSaveFilename);
                // check to see whether the save exists
                if (File.Exists(filename))
                {
                    // open the file
                    FileStream fileStream = new FileStream(filename, FileMode.Open);
                    // read the data from the file
                    XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));
                    try
                    {
                        mData = (SaveGameData)serializer.Deserialize(fileStream);
                    } catch(Exception){}
                    fileStream.Close();
                }
                // dispose the container, to commit changes
                success = true;
                mLoadPending = false;
                mLoaded = true;
                container.Dispose();
            }

            return success;
        }

        public void InitializeData()
        {
            mData = new SaveGameData();
            // 50 tutorial phases, all shown until completed; this assumes every TutorialPhase
            // value is below 50.
            mData.shouldShowTutorial = new bool[50];
            for (int i = 0; i < 50; i++)
            {
                mData.shouldShowTutorial[i] = true;
            }
            mData.numTimedWins = 0;
            mData.numPointsWins = 0;
            mData.numPiecesWins = 0;
            mData.numGoldTimedWins = 0;
            mData.numGoldPiecesWins = 0;
            mData.numGoldPointsWins = 0;
            mData.numVersusWins = 0;
            mData.highestTimedLevel = 0;
            mData.highestPiecesLevel = 0;
            mData.highestPointsLevel = 0;
            // A new player starts with 5 magic points.
            mData.numMagicPoints = 5;
            mData.totalPuzzleScore = 0;
            // Puzzle numbers are 1-based, so puzzle n is at index n - 1; only the first 100
            // entries are counted.
            mData.puzzlesCompleted = new bool[StaticStuff.NUM_SAVED_PUZZLES];
            mData.showGuideBeam = true;
        } // InitializeData

        public bool GetShouldShowTutorial(TutorialPhase phase)
        {
            return mData.shouldShowTutorial[(int)phase];
        }
        public void CompleteTutorial(TutorialPhase phase)
        {
            mData.shouldShowTutorial[(int)phase] = false;
            BeginSaveAttempt();
        }

        public int GetNumWins(GameMode gameMode)
        {
            switch (gameMode)
            {
                case GameMode.TIMED: return mData.numTimedWins;
                case GameMode.LIMITED_PIECES: return mData.numPiecesWins;
                case GameMode.BIG_POINTS: return mData.numPointsWins;
                case GameMode.GOLD_TIMED: return mData.numGoldTimedWins;
                case GameMode.GOLD_PIECES: return mData.numGoldPiecesWins;
                case GameMode.GOLD_POINTS: return mData.numGoldPointsWins;
                case GameMode.VERSUS: return mData.numVersusWins;
                default: return 0;
            } // switch
        } // GetNumWins
        public void IncrementWins(GameMode gameMode)
        {
            switch (gameMode)
            {
                case GameMode.TIMED:
                    // Each win counter stops at 10; further wins still trigger a save.
                    if (mData.numTimedWins < 10) mData.numTimedWins++;
                    break;
                case GameMode.LIMITED_PIECES:
                    if (mData.numPiecesWins < 10) mData.numPiecesWins++;
                    break;
                case GameMode.BIG_POINTS:
                    if (mData.numPointsWins < 10) mData.numPointsWins++;
                    break;
                case GameMode.GOLD_TIMED:
                    if (mData.numGoldTimedWins < 10) mData.numGoldTimedWins++;
                    break;
                case GameMode.GOLD_PIECES:
                    if (mData.numGoldPiecesWins < 10) mData.numGoldPiecesWins++;
                    break;
                case GameMode.GOLD_POINTS:
                    if (mData.numGoldPointsWins < 10) mData.numGoldPointsWins++;
                    break;
                case GameMode.VERSUS:
                    if (mData.numVersusWins < 10) mData.numVersusWins++;
                    break;
            } // switch
            BeginSaveAttempt();
        }// IncrementWins

        public int GetHighestLevel(GameMode gameMode)
        {
            switch (gameMode)
            {
                case GameMode.TIMED: return mData.highestTimedLevel;
                case GameMode.LIMITED_PIECES: return mData.highestPiecesLevel;
                case GameMode.BIG_POINTS: return mData.highestPointsLevel;
                // For puzzle mode the highest level is the number of completed puzzles.
                case GameMode.PUZZLE: return NumberOfPuzzlesCompleted();
                default: return 0;
            } // switch
        } // GetHighestLevel
        public void SetLevelReached(GameMode gameMode, int level)
        {
            switch (gameMode)
            {
                case GameMode.TIMED:
                    // Only a higher level is stored, although the save is marked pending either
                    // way.
                    if (level > mData.highestTimedLevel) mData.highestTimedLevel = level;
                    break;
                case GameMode.LIMITED_PIECES:
                    if (level > mData.highestPiecesLevel) mData.highestPiecesLevel = level;
                    break;
                case GameMode.BIG_POINTS:
                    if (level > mData.highestPointsLevel) mData.highestPointsLevel = level;
                    break;
            } // switch
            BeginSaveAttempt();
        } // SetLevelReached

        public void MarkPuzzleComplete(int which, int score)
        {
            // A puzzle adds to the total score only the first time it is completed.
            if (!IsPuzzleComplete(which))
            {
                mData.totalPuzzleScore += score;
                mData.puzzlesCompleted[which - 1] = true;
                BeginSaveAttempt();
            }
        } // MarkPuzzleComplete
        public bool IsPuzzleComplete(int which)
        {
            return mData.puzzlesCompleted[which - 1];
        }
        public int NumberOfPuzzlesCompleted()
        {
            int num = 0;
            for (int i = 0; i < StaticStuff.NUM_SHOWN_PUZZLES; i++)
            {
                if (mData.puzzlesCompleted[i]) num++;
            } // for
            return num;
        }
        public int GetTotalPuzzleScore()
        {
            return mData.totalPuzzleScore;
        } // GetTotalPuzzleScore

        public int GetNumMagicPoints()
        {
            return mData.numMagicPoints;
        }
        public void AddMagicPoints(int howMany)
        {
            mData.numMagicPoints += howMany;
            BeginSaveAttempt();
        } // AddMagicPoints

        public bool ShouldShowGuideBeam()
        {
            return mData.showGuideBeam;
        } // ShouldShowGuideBeam
        public void SetShowGuideBeam(bool show)
        {
            mData.showGuideBeam = show;
            BeginSaveAttempt();
        } // SetShowGuideBeam

        public bool HasWon()
        {
            // Winning means all 100 puzzles are complete.
            return NumberOfPuzzlesCompleted() >= StaticStuff.NUM_SHOWN_PUZZLES;
        } // HasWon

        /// <summary>
        /// Called repeatedly; it returns false when a pending save or load could not be done yet,
        /// and a pending save takes priority over a pending load.
        /// </summary>
        public bool TryToSaveIfNeeded()
        {
            if (mSavePending)
            {
                // If there is no device and the Guide is closed, this reports failure; if the
                // Guide is open, it returns true and keeps the save pending.
                if (StaticStuff.mDevice == null && !Guide.IsVisible)
                {
                    return false;
                } // if device is currently disconnected

                if (StaticStuff.mDevice != null)
                {
                    try
                    {
                        // open the container representing Prismatic's storage
                        // Both are disposed on leaving this block, also when a write throws
                        using StorageContainer container = StaticStuff.mDevice.OpenContainer("Prismatic");
                        // this is a good idea to avoid possible corruption issues, especially in this case where we have multiple accounts saving to the same device
                        string filename = Path.Combine(container.Path, mSaveFilename);
                        // open a file, creating it if it does not yet exist
                        using FileStream fileStream = new FileStream(filename, FileMode.Create); // this will recreate it if it already exists
                        // write the data to the file
                        XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));
                        serializer.Serialize(fileStream, mData);
                        fileStream.Close();
                        // dispose the container, to commit changes
                        container.Dispose();
                        // The pending flag is cleared only after a full write, so a failure is
                        // retried on the next call.
                        mSavePending = false;
                    } // try
                    catch (Exception)
                    {
                        // There shouldn't be any possible way this could happen anymore, but
                        // maybe something that alters framebuffer resolution can cause an
                        // error during XmlSerializer's Serialize call.  Meh.
                        return false;
                    } // catch
                } // if (StaticStuff.mDevice != null)
            } // if mSavePending
            else if (mLoadPending)
            {
                return DoLoad();
            }
            return true;
        } // TryToSaveIfNeeded
        private void BeginSaveAttempt()
        {
            mSavePending = true;
        } // BeginSaveAttempt
    } // class UserInfo360
} // namespace PrismaticXNA
