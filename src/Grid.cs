/*
 * Holds a letter grid indexed [x, y], with y growing upward, where '_' marks an empty cell and '*'
 * marks a cell that may take any letter. The static builders fill it from a GameBoard, a
 * LetterSpawner or a preset block list, lowercasing letters. Callers then read and write cells
 * through Get/Set and enumerate cells through the cached Points list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

public sealed class Grid {
    public static readonly char EMPTY_CHAR = '_';
    public static readonly char ANY_CHAR = '*';
    private readonly int width;
    private readonly int height;
    private readonly char[,] chars;
    private List<Point> pointslist;

    /// <summary>
    /// Every cell starts as EMPTY_CHAR, so cells a builder never visits stay empty.
    /// </summary>
    public Grid(int width, int height) {
        this.width = width;
        this.height = height;
        chars = new char[width, height];
        for (int y = 0; y < height; y++) {
            for (int x = 0; x < width; x++) {
                chars[x, y] = Grid.EMPTY_CHAR;
            }
        }
    }

    /// <summary>
    /// Prints from the top row (y = height - 1) down so that NORTH appears at the top; the
    /// withPoint cell is drawn as '*', which looks the same as ANY_CHAR.
    /// </summary>
    public void Print(Point withPoint = null) {
        string output = string.Empty;
        for (int y = height - 1; y >= 0; y--) {
            string line = string.Empty;
            for (int x = 0; x < width; x++) {
                if (withPoint != null && withPoint.x == x && withPoint.y == y) {
                    line += "* ";
                } else {
                    line += chars[x, y] + " ";
                }
            }
            output += line + "\n";
        }
        Debug.Log(output);
    }

    /// <summary>
    /// Returns true when the cell holds anything other than '_' (a letter or '*'), or when an
    /// in-bounds orthogonal neighbour does. The point itself must be in bounds, because Get indexes
    /// the array directly.
    /// </summary>
    public bool IsUsable(Point pt) {
        if (Get(pt) != EMPTY_CHAR) {
            return true;
        }
        // to determine whether a path can start from here
        foreach (var dir in Direction.values) {
            var adjacentPt = Direction.Shift(pt, dir);
            if (IsInBounds(adjacentPt) && Get(adjacentPt) != EMPTY_CHAR) {
                return true;
            }
        }
        return false;
    }

    // ======== basic getters/setters below ========

    public int GetWidth() {
        return width;
    }

    public int GetHeight() {
        return height;
    }

    public char Get(int x, int y) {
        return chars[x, y];
    }

    public char Get(Point pt) {
        return chars[pt.x, pt.y];
    }

    public void Set(int x, int y, char c) {
        chars[x, y] = c;
    }

    public void Set(Point pt, char c) {
        chars[pt.x, pt.y] = c;
    }

    public bool IsInBounds(int x, int y) {
        return 0 <= x && x < width && 0 <= y && y < height;
    }

    public bool IsInBounds(Point pt) {
        return IsInBounds(pt.x, pt.y);
    }

    /// <summary>
    /// Built once in column order (x outer, y inner) and then cached; every caller receives the
    /// same list instance, so changing it changes later results.
    /// </summary>
    public List<Point> Points() {
        if (this.pointslist == null) {
            pointslist = new List<Point>();
            for (int i = 0; i < width; i++) {
                for (int j = 0; j < height; j++) {
                    pointslist.Add(new Point(i, j));
                }
            }
        }
        return pointslist;
    }

    public static Grid BuildFromBoard(GameBoard board) {
        Grid grid = new Grid(board.width, board.height);
        for(int x = 0; x < board.width; x++) {
            for(int y = 0; y < board.height; y++) {
                char c = board.GetLetter(x, y);
                grid.Set(x, y, Char.ToLower(c));
            }
        }
        return grid;
    }

    /// <summary>
    /// The grid size comes from LetterSpawner.xLetters and yLetters, while the loops follow
    /// letterColumns, so any cells outside those columns stay '_'. Only LetterButton blocks
    /// contribute letters. The empty cell at nextLetterPos becomes ANY_CHAR, and other non-letter
    /// cells become empty.
    /// </summary>
    public static Grid BuildFromSpawner(LetterSpawner spawner) {
        Grid grid = new Grid(LetterSpawner.xLetters, LetterSpawner.yLetters);
        for (int x = 0; x < spawner.letterColumns.Count; x++) {
            for (int y = 0; y < spawner.letterColumns[x].Count; y++) {
                if (spawner.letterColumns[x][y].block != null && typeof(LetterButton).IsAssignableFrom(spawner.letterColumns[x][y].block.GetType())) {
                    LetterButton button = (LetterButton)spawner.letterColumns[x][y].block;
                    char letter = Char.ToLower(button.GetLetter());
                    grid.Set(x, y, letter);
                } else if (x == spawner.nextLetterPos.x && y == spawner.nextLetterPos.y) {
                    grid.Set(x, y, Grid.ANY_CHAR);
                } else {
                    grid.Set(x, y, Grid.EMPTY_CHAR);
                }
            }
        }
        return grid;
    }

    /// <summary>
    /// The block list runs row by row from the top: cell (x, y) sits at index (7 - y) * 7 + x, so y
    /// = 7 uses indices 0 to 6, and (2, 0) uses 7 * 7 + 2 = 51. Normal and Reusable blocks with no
    /// letter or "." become '*', those with a letter become that letter lowercased, and every other
    /// block type becomes '_'.
    /// </summary>
    public static Grid BuildFromBlocks(List<Level.PresetBlock> blocks) {
        Grid grid = new Grid(7, 8);
        for (int x = 0; x < 7; x++) {
            for (int y = 0; y < 8; y++) {
                var block = blocks[(7 - y) * 7 + x];

                char ch;
                if (block.blockType == Level.PresetBlock.BlockType.Normal || block.blockType == Level.PresetBlock.BlockType.Reusable) {
                    if (string.IsNullOrEmpty(block.letter) || block.letter == ".") {
                        ch = Grid.ANY_CHAR;
                    } else {
                        ch = Char.ToLower(block.letter[0]);
                    }
                } else {
                    ch = Grid.EMPTY_CHAR;
                }
                grid.Set(x, y, ch);
            }
        }
        return grid;
    }
}
