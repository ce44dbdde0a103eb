/*
 * Stores a word-game board as columns of letter slots, indexed boardSlots[x][y], with letters
 * stacking upward from row 0. Dropping puts a letter in the lowest empty slot of a column or of a
 * random column in the lowest row that has room. RemoveLetters clears slots and packs each
 * affected column down. Whole boards load from strings laid out row by row from y = 0. Reads
 * outside the board return EMPTY, and writes outside it are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using Random = UnityEngine.Random; // Need to do this for System.Random vs. UnityEngine.Random issue

public class GameBoard
{
    private static readonly char EMPTY = Grid.EMPTY_CHAR;
    public int width { get; private set; }
    public int height { get; private set; }
    /// <summary>
    /// The outer list holds the columns (x) and each inner list holds that column's rows (y).
    /// </summary>
    List<List<BoardSlot>> boardSlots = new List<List<BoardSlot>>();

    public GameBoard(int x, int y)
    {
        width = x;
        height = y;
        for (int col = 0; col < x; ++col)
        {
            boardSlots.Add(new List<BoardSlot>(y));
            for (int row = 0; row < y; ++row)
            {
                boardSlots[col].Add(new BoardSlot());
            }
        }
    }

    public void PrintBoard()
    {
        String output = String.Empty;
        // Rows are printed from the top down, so row 0 appears as the last line.
        for (int row = height - 1; row >= 0; --row)
        {
            for (int col = 0; col < width; ++col)
            {
                if (col >= boardSlots.Count || row >= boardSlots[col].Count)
                {
                    Debug.LogError("out of range " + col + "," + row);
                }
                output += boardSlots[col][row].letter;
            }
            output += "\n";
        }
        Debug.Log(output);
    }

    /// <summary>
    /// Returns null when the board has no empty slot.
    /// </summary>
    public Point DropLetterInRandomSlot(char letter)
	{
		Point p = FindRandomEmptyDropSlot();
		if (p != null)
		{
			SetLetter(p.x, p.y, letter);
			return p;
		}
		else
		{
			return null;
		}
	}

    /// <summary>
    /// With height 8 and letters in rows 0 to 2, the letter lands in row 3. A full column returns
    /// false and the board is unchanged.
    /// </summary>
    public bool DropLetterInColumn(char letter, int column)
    {
        int blocksInColumn = GetBlocksInColumn(column);
        if (blocksInColumn >= height)
        {
            return false;
        }
        else
        {
            SetLetter(column, blocksInColumn, letter);
            return true;
        }
    }

    /// <summary>
    /// Returns the index of the lowest empty slot. That equals the number of letters when the
    /// column has no gaps, and it is height when the column is full.
    /// </summary>
    public int GetBlocksInColumn(int column)
    {
        for (int row = 0; row < height; ++row)
        {
            if (boardSlots[column][row].isEmpty)
                return row;
        }
        return height;
    }

    /// <summary>
    /// Rows are scanned from 0 upward, so the lowest row with a free slot always wins; chance only
    /// picks the column within that row. The columns wrap from a random start: with width 6 and
    /// startX 4 they are visited as 4, 5, 0, 1, 2, 3. Points in extraOccupiedPoints are treated as
    /// taken.
    /// </summary>
    public Point FindRandomEmptyDropSlot(HashSet<Point> extraOccupiedPoints = null)
    {
        if (extraOccupiedPoints == null)
        {
            extraOccupiedPoints = new HashSet<Point>();
        }
        Point pt = new Point(0, 0);
        int startX = Random.Range(0, width);
        for (int y = 0; y < height; ++y)
        {
            for (int xOffset = 0; xOffset < width; ++xOffset)
            {
                int trueX = (startX + xOffset) % width;
                pt.x = trueX;
                pt.y = y;
                if (boardSlots[trueX][y].isEmpty && !extraOccupiedPoints.Contains(pt))
                {
                    return pt;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returning EMPTY outside the board lets callers probe neighbours without a bounds check.
    /// </summary>
    public char GetLetter(int x, int y)
    {
        if (x >= 0 && x < width && y >= 0 && y < height)
        {
            return boardSlots[x][y].letter;
        }
        else
            return EMPTY;
    }

    private void RemoveLetter(Point pt)
    {
        if (pt.x >= 0 && pt.x < width && pt.y >= 0 && pt.y < height)
        {
            boardSlots[pt.x][pt.y].letter = EMPTY;
        }
    }

    public void SetLetter(int x, int y, char letter)
    {
        if (x >= 0 && x < width && y >= 0 && y < height)
        {
            boardSlots[x][y].letter = letter;
        }
    }

    /// <summary>
    /// The string is read row by row from y = 0, with '.' stored as '_'. With width 5, blocks[7]
    /// goes to x = 2, y = 1. Slots past the end of a short string are set to EMPTY.
    /// </summary>
    public List<Point> SetBoard(LetterSpawner spawner)
    {
        List<Point> invalidSlots = new List<Point>();
        string blocks = spawner.GetCurrentBlocks();
        blocks = blocks.Replace('.', '_');
        for (int y = 0; y < height; ++y)
        {
            for (int x = 0; x < width; ++x)
            {
                int index = y * width + x;
                if (index >= blocks.Length)
                {
                    boardSlots[x][y].letter = EMPTY;
                    continue;
                }
                char c = blocks[y * width + x];
                boardSlots[x][y].letter = c;
            }
        }
        return invalidSlots;
    }

    /// <summary>
    /// This uses the same row-by-row layout, but '.' leaves the slot's current letter in place. The
    /// string needs at least width * height characters, or the indexing throws.
    /// </summary>
    public void SetBoardFromBlocksString(String blocks)
    {
        for (int row = 0; row < height; row++)
        {
            for (int col = 0; col < width; col++)
            {
                char letter = blocks[width * row + col];
                if (letter != '.')
                    SetLetter(col, row, letter);
            }
        }
    }

    public void RemoveLetters(List<Point> points)
    {
        // Every point is cleared before any column is packed, because packing moves letters and
        // would shift the cells that later points name. For example, with A, B, C, D in rows 0 to
        // 3, removing rows 1 and 2 leaves A, D and then empties.
        foreach (Point p in points)
        {
            RemoveLetter(p);
        }
        foreach (Point p in points)
        {
            // The letters above the removed ones fall: the column is packed downwards, so the
            // order of the points and several points in one column give the same board.
            List<char> remaining = boardSlots[p.x].Select(slot => slot.letter).Where(letter => letter != EMPTY).ToList();
            for (int y = 0; y < height; ++y)
            {
                boardSlots[p.x][y].letter = y < remaining.Count ? remaining[y] : EMPTY;
            }
        }
    }

    /// <summary>
    /// Each slot holds one character, and EMPTY marks it as free.
    /// </summary>
    public class BoardSlot
    {
        public char letter = GameBoard.EMPTY;

        public bool isEmpty
        {
            get { return letter == GameBoard.EMPTY; }
        }
    }
}
