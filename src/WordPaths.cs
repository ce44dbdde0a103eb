/*
 * Finds every dictionary word that can be traced on the grid as a path of neighbouring cells,
 * visiting each cell at most once, and walks the trie in step with the path. A cell holding
 * ANY_CHAR acts as a wildcard that matches every child letter, and each use adds one to empties.
 * Each found Entry is stored under every point on its path, which supports lookups by cell, a
 * random pick and a longest-word search that skips wildcard words.
 */
using System;
using System.Collections.Generic;

public class WordPaths
{
    /// <summary>
    /// Holds a word, the cells it uses in letter order, and how many of those cells were wildcards.
    /// </summary>
    public class Entry : IComparable
    {
        public readonly string word;
        public readonly Point[] path;
        public readonly int empties;

        public Entry(string word, Point[] path, int empties)
        {
            this.word = word;
            this.path = path;
            this.empties = empties;
        }

        /// <summary>
        /// Longer words sort first: comparing a 3-letter word with a 5-letter one gives 5 - 3 = 2,
        /// so the 5-letter word comes earlier.
        /// </summary>
        public int CompareTo(object obj)
        {
            return ((Entry)obj).word.Length - this.word.Length;
        }

        /// <summary>
        /// Returns the cell's position in the path, or -1 when the cell is not on it. charAt uses
        /// this to return the word's letter there, which for a wildcard cell is the letter it stood
        /// for.
        /// </summary>
        public int charIndexAt(int x, int y)
        {
            for (int i = 0; i < this.path.Length; ++i)
            {
                Point pt = this.path[i];

                if (pt.x == x && pt.y == y)
                {
                    return i;
                }
            }
            return -1;
        }

        public char charAt(int x, int y)
        {
            int idx = charIndexAt(x, y);
            if (idx != -1)
            {
                return word[idx];
            }

            return Grid.EMPTY_CHAR;
        }
    }

    private class Traversal
    {
        /// <summary>
        /// The cells of the current path in order. One Traversal is used per start point, and
        /// traverse backtracks by removing the last cell.
        /// </summary>
        private LinkedList<Point> pathHere = new LinkedList<Point>();

        public Traversal()
        {

        }

        public void traverse(Point pt, int empties, ICollection<Trie.Node> parentTrieNodes, Grid grid, WordPaths wordPaths)
        {
            char c = grid.Get(pt);
            // Revisited cells and empty cells end the path here. The cell is added before the trie
            // nodes are tried and removed after them.
            if (!pathHere.Contains(pt) && c != Grid.EMPTY_CHAR)
            {
                pathHere.AddLast(pt);
                foreach (Trie.Node node in parentTrieNodes)
                {
                    // For a wildcard, every child of the node is a candidate letter. The children
                    // that end words are recorded, and all children continue together into the
                    // neighbours with empties + 1.
                    if (c == Grid.ANY_CHAR)
                    {
                        foreach (Trie.Node childNode in node.GetChildren())
                        {
                            if (childNode.isIncluded)
                                wordPaths.addEntry(makeEntry(childNode, empties + 1));
                        }
                        traverseNeighbors(pt, empties + 1, node.GetChildren(), grid, wordPaths);
                    }
                    else
                    {
                        Trie.Node? childNode = node.GetChild(c);
                        if (childNode != null)
                        {
                            if (childNode.Value.isIncluded)
                            {
                                wordPaths.addEntry(makeEntry(childNode.Value, empties));
                            }
                            // The single matched child is wrapped in a list to fit the collection
                            // parameter.
                            List<Trie.Node> nodes = new List<Trie.Node>();
                            nodes.Add(childNode.Value);
                            traverseNeighbors(pt, empties, nodes.AsReadOnly(), grid, wordPaths);
                        }
                    }
                }
                pathHere.RemoveLast();
            }
        }

        /// <summary>
        /// Continues the search into each direction's neighbour that is inside the grid, carrying
        /// the trie nodes reached so far.
        /// </summary>
        private void traverseNeighbors(Point pt, int empties, ICollection<Trie.Node> nodes, Grid grid, WordPaths wordPaths)
        {
            foreach (Direction.Dir dir in Direction.values)
            {
                Point neighbor = Direction.Shift(pt, dir);
                if (grid.IsInBounds(neighbor))
                    this.traverse(neighbor, empties, nodes, grid, wordPaths);
            }
        }

        /// <summary>
        /// The word comes from the trie node, so wildcard cells show the letter the trie matched.
        /// The path is copied so that later backtracking cannot change it.
        /// </summary>
        private Entry makeEntry(Trie.Node node, int empties)
        {
            string word = node.GetPrefix();
            Point[] path = new Point[pathHere.Count];
            pathHere.CopyTo(path, 0);
            return new Entry(word, path, empties);
        }
    }

    private readonly Dictionary<Point, List<Entry>> entries = new Dictionary<Point, List<Entry>>();
    private readonly Trie dict;
    private readonly Grid grid;
    /// <summary>
    /// Counts entry-point pairs, not entries: a 4-cell word adds 4.
    /// </summary>
    private int totalEntries = 0;

    public WordPaths(Trie dict, Grid grid)
    {
        this.dict = dict;
        this.grid = grid;
        this.build();
    }

    public List<Entry> getEntriesAt(int x, int y)
    {
        return getEntriesAt(new Point(x, y));
    }

    /// <summary>
    /// Returns the stored list itself when one exists, otherwise a new empty list.
    /// </summary>
    public List<Entry> getEntriesAt(Point pt)
    {
        if (entries.ContainsKey(pt))
        {
            return entries[pt];
        }

        return new List<Entry>();
    }

    /// <summary>
    /// Picks a point at random, then an entry at that point. Entries are therefore not equally
    /// likely: entries at points with fewer entries come up more often, and longer words can be
    /// reached from more points.
    /// </summary>
    public Entry getRandomEntry()
    {
        if (entries.Count > 0)
        {
            System.Random rand = new System.Random();

            List<List<Entry>> allEntries = new List<List<Entry>>(entries.Values);
            List<Entry> list = allEntries[rand.Next(entries.Count)];
            return list[rand.Next(list.Count)];
        }
        return null;
    }

    /// <summary>
    /// Wildcard entries are skipped. The strict &gt; keeps the first entry found among equal
    /// lengths, and that depends on dictionary enumeration order.
    /// </summary>
    public Entry getLongestEntry()
    {
        Entry result = null;
        if (entries.Count > 0)
        {
            List<List<Entry>> allEntries = new List<List<Entry>>(entries.Values);
            string best = string.Empty;
            foreach (List<Entry> list in allEntries)
            {
                foreach (Entry entry in list)
                {
                    if (entry.empties > 0) continue;
                    if (entry.word.Length > best.Length)
                    {
                        best = entry.word;
                        result = entry;
                    }
                }
            }
        }
        return result;
    }

    public int getTotalEntries()
    {
        return totalEntries;
    }

    /// <summary>
    /// Only points accepted by IsUsable start a traversal. Each start begins at the trie root with
    /// no wildcards used.
    /// </summary>
    private void build()
    {
        foreach (Point pt in grid.Points())
        {
            if (grid.IsUsable(pt))
            {
                List<Trie.Node> dictNodes = new List<Trie.Node>();
                dictNodes.Add(dict.rootNode);
                new Traversal().traverse(pt, 0, dictNodes.AsReadOnly(), grid, this);
            }
        }
    }

    /// <summary>
    /// The same Entry object is added to the list of each point on its path. A word reachable by
    /// several paths or from several starts produces separate entries.
    /// </summary>
    public void addEntry(Entry entry)
    {
        foreach (Point pt in entry.path)
        {
            List<Entry> listForPt = null;
            if (entries.ContainsKey(pt))
            {
                listForPt = entries[pt];
            }
            else
            {
                listForPt = new List<Entry>();
                entries.Add(pt, listForPt);
            }
            listForPt.Add(entry);
            totalEntries++;
        }
    }
}
