/*
 * Fills column 2 of a 7-by-8 board with eight dropped letters, the first at y = 0. It then checks
 * how RemoveLetters lets the letters above the removed ones fall, reading the column from y = 0
 * up.
 */
using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    public class GameBoardTests
    {
        private static string Column(GameBoard board, int x)
        {
            string s = "";
            for (int y = 0; y < board.height; y++) s += board.GetLetter(x, y);
            return s;
        }

        private static GameBoard FullColumn(string letters)
        {
            var board = new GameBoard(7, 8);
            foreach (char c in letters) board.DropLetterInColumn(c, 2);
            return board;
        }

        [Fact]
        public void RemovingFromAFullColumnLetsTheLettersAboveFall()
        {
            GameBoard board = FullColumn("abcdefgh");
            board.RemoveLetters(new List<Point> { new Point(2, 3) });
            // Removing d at y = 3 moves e through h down one row and leaves the top cell empty, so
            // seven blocks remain.
            Assert.Equal("abcefgh" + Grid.EMPTY_CHAR, Column(board, 2));
            Assert.Equal(7, board.GetBlocksInColumn(2));
        }

        [Fact]
        public void TwoPointsInOneColumnGiveTheSameBoardInEitherOrder()
        {
            GameBoard lowFirst = FullColumn("abcdefgh");
            // Removing b and c, at y = 1 and y = 2, must give the same column in either list
            // order: adefgh with two empty cells on top.
            lowFirst.RemoveLetters(new List<Point> { new Point(2, 1), new Point(2, 2) });
            GameBoard highFirst = FullColumn("abcdefgh");
            highFirst.RemoveLetters(new List<Point> { new Point(2, 2), new Point(2, 1) });
            string expected = "adefgh" + Grid.EMPTY_CHAR + Grid.EMPTY_CHAR;
            Assert.Equal(expected, Column(lowFirst, 2));
            Assert.Equal(expected, Column(highFirst, 2));
        }
    }
}
