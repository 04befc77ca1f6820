/*
 * Loads every stored puzzle from Content/PuzzleData into one byte array at construction and
 * answers per-cell lookups from it.
 */
using System.IO;

namespace PrismaticXNA
{
    public class Puzzles
    {
		/// <summary>
		/// 12 × 12 cells of two bytes each: tile type, then direction.
		/// </summary>
		const int BYTES_PER_PUZZLE = 288;

		byte[] data = new byte[BYTES_PER_PUZZLE*StaticStuff.NUM_SAVED_PUZZLES];

		public Puzzles()
		{
			if (File.Exists("Content/PuzzleData"))
			{
				FileStream infile = File.Open("Content/PuzzleData", FileMode.Open, FileAccess.Read);
				infile.Read(data, 0, data.Length);
				infile.Close();
			}
			else
			{
				throw new FileNotFoundException("PuzzleData file is missing!");
			}
		}

		public void GetPieceAt(int level, int x, int y, ref TileType type, ref DirectionType direction)
		{
			// Levels start at 1: level 2, x 3, y 1 reads bytes 288 + 24 + 6 = 318 and 319.
			int offset = (level-1)*BYTES_PER_PUZZLE + y * 12 * 2 + x * 2;
			type = (TileType)data[offset];
			direction = (DirectionType)data[offset+1];
		}
	}
}
