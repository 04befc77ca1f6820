/*
 * Keeps a ten-entry high-score table for one game mode at a time and stores it as XML in the
 * "Prismatic" storage container of StaticStuff.mDevice. SetupScores picks the mode's heading and
 * file name, then loads the table. When no device is connected it uses a default table instead.
 * SaveScore records a finished game in the pending fields and inserts it at once if the device is
 * connected; otherwise mLoadPending is set and ScoresAreReady reports false. TryToSaveIfNeeded is
 * polled to finish that insertion and then write the table, returning false whenever a step could
 * not run so the caller can try again.
 */
using System.Xml.Serialization;
using System.IO;
using System;

namespace PrismaticXNA
{
	public class HighScores
	{
		public string mSaveFilename;
		public HighScoreData mData;
		public string mHeading;

		private bool mLoadPending;
		private bool mSavePending;

		private string mPendingName;
		private int    mPendingScore;
		private int    mPendingLevel;
		private GameMode mPendingMode;

		/// <summary>
		/// False only while a score waits in the pending fields for its table to be loaded.
		/// </summary>
		public bool ScoresAreReady
		{
			get {return !mLoadPending;}
		}

		public HighScores()
		{
			mLoadPending = false;
			mSavePending = false;
		}

		/// <summary>
		/// Fills the default table: entry i scores (10-i)*50 and has level (10-i)/2, so scores run
		/// 500, 450 … 50 and levels run 5, 4, 4, 3, 3, 2, 2, 1, 1, 0.
		/// </summary>
		void InitializeScores()
		{
			mData.names  = new string[10];
			mData.levels = new int[10];
			mData.scores = new int[10];
			for (int i = 0; i < 10; i++)
			{
				mData.names[i]  = "No one";
				mData.levels[i] = (10-i)/2;
				mData.scores[i] = (10-i)*50;
			}
		}

		/// <summary>
		/// A mode outside these three keeps the heading and file name of the previous call.
		/// </summary>
		public void SetupScores(GameMode gameMode)
		{
			switch (gameMode)
			{
				case GameMode.TIMED:
					mHeading      = "Timed";
					mSaveFilename = "TimedScores.xml";
					break;
				case GameMode.LIMITED_PIECES:
					mHeading      = "100 Pieces";
					mSaveFilename = "PiecesScores.xml";
					break;
				case GameMode.BIG_POINTS:
					mHeading      = "Points";
					mSaveFilename = "PointsScores.xml";
					break;
			}
			// Without a connected device the stored file can't be read, so the default table is
			// shown instead.
			if (StaticStuff.mDevice == null || !StaticStuff.mDevice.IsConnected)
			{
				InitializeScores();
				return;
			}
			DoLoad();
		}

		public void SaveScore(GameMode gameMode, string name, int score, int level)
		{
			// Other modes have no table, so their scores are dropped.
			if (gameMode == GameMode.TIMED || gameMode == GameMode.LIMITED_PIECES || gameMode == GameMode.BIG_POINTS)
			{
				SetupScores(gameMode);
				mPendingName  = name;
				mPendingScore = score;
				mPendingLevel = level;
				mPendingMode  = gameMode;
				// With no device yet, or one disconnected, the score is held in the pending fields
				// and inserted later by TryToSaveIfNeeded, once the stored table can be loaded.
				if (StaticStuff.mDevice == null || !StaticStuff.mDevice.IsConnected)
				{
					mLoadPending = true;
				}
				else
				{
					SortPendingScore();
				}
			}
		}

		/// <summary>
		/// Inserts the pending score only if it is strictly greater than the lowest entry. It
		/// overwrites slot 9 and is bubbled up in one pass, which is enough because the rest of the
		/// table is already sorted descending. For the default table a score of 120 lands in slot
		/// 9, passes 100 and stops below 150 in slot 8. On a tie the older entry stays above.
		/// </summary>
		void SortPendingScore()
		{
			if (mPendingScore > mData.scores[9])
			{
				mData.names [9] = mPendingName;
				mData.levels[9] = mPendingLevel;
				mData.scores[9] = mPendingScore;
				for (int i = 9; i > 0; i--)
				{
					if (mData.scores[i] > mData.scores[i-1])
					{
						string n = mData.names [i-1];
						int    l = mData.levels[i-1];
						int    s = mData.scores[i-1];
						mData.names [i-1]  = mData.names [i];
						mData.levels[i-1] = mData.levels[i];
						mData.scores[i-1] = mData.scores[i];
						mData.names [i]  = n;
						mData.levels[i] = l;
						mData.scores[i] = s;
					}
				}
				// Set only when the table changed; mLoadPending is cleared either way.
				mSavePending = true;
			}
			mLoadPending = false;
		}

		/// <summary>
		/// Replaces the mode's file with the whole current table, since FileMode.Create truncates
		/// any existing file.
		/// </summary>
		void DoSave()
		{			
			// Both are disposed on leaving, also when the write throws.
			using Microsoft.Xna.Framework.Storage.StorageContainer container = StaticStuff.mDevice.OpenContainer("Prismatic");
			string filename = Path.Combine(container.Path, mSaveFilename);
			using FileStream file = new FileStream(filename, FileMode.Create);
			XmlSerializer xmls = new XmlSerializer(typeof(HighScoreData));
			xmls.Serialize(file, mData);
			file.Close();
			container.Dispose();
		}

		/// <summary>
		/// Without a connected device mData is left as it was; a missing file gives the default
		/// table.
		/// </summary>
		void DoLoad()
		{
			if (StaticStuff.mDevice != null && StaticStuff.mDevice.IsConnected)
			{
				Microsoft.Xna.Framework.Storage.StorageContainer container;
				container = StaticStuff.mDevice.OpenContainer("Prismatic");
				string filename  = Path.Combine(container.Path, mSaveFilename);
				if (File.Exists(filename))
				{
					FileStream file = new FileStream(filename, FileMode.Open);
					XmlSerializer xmls = new System.Xml.Serialization.XmlSerializer(typeof(HighScoreData));
					try
					{
						mData = (HighScoreData)xmls.Deserialize(file);
					}
					catch (Exception)
					{
						// A corrupt or unreadable file gives the default table.
						InitializeScores();
					}
					file.Close();
				}
				else
				{
					InitializeScores();
				}
				container.Dispose();
			}
		}

		/// <summary>
		/// Runs at most one stage per call: a pending insertion first, and the write on a later
		/// call. Returns true when nothing was pending or the stage finished.
		/// </summary>
		public bool TryToSaveIfNeeded()
		{
			if (mLoadPending)
			{
				if (StaticStuff.mDevice == null || !StaticStuff.mDevice.IsConnected)
				{
					return false;
				}
				try
				{
					// The score's own table, though another may have been shown meanwhile.
					SetupScores(mPendingMode);
					SortPendingScore();
					mLoadPending = false;
					// The write is scheduled even when the score did not make the table.
					mSavePending = true;
				}
				catch (InvalidOperationException)
				{
					// silently ignore exceptions, if we can't load maybe we can save!
					return false;
				}
			}
			else if (mSavePending)
			{
				// Only a missing device stops the write here. If DoSave throws
				// InvalidOperationException, mSavePending stays set and the next call tries again.
				if (StaticStuff.mDevice == null)
				{
					return false;
				}
				try
				{
					DoSave();
					mSavePending = false;
				}
				catch (InvalidOperationException)
				{
					return false;
				}
			}
			return true;
		}
	}
}
