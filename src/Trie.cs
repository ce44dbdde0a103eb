/*
 * Stores a dictionary of words as a compact trie. Node records sit in a flat list, and a child is
 * found through a dictionary keyed by parentIndex * alphabet size + charIndex. A trie is either
 * built from lowercased words, with an alphabet of their distinct characters in first-seen order,
 * or loaded from the binary layout that Save writes. The Node struct is a light handle (trie,
 * index) for walking the trie from the root at index 0. GetPrefix rebuilds a node's word by
 * following parent links.
 */
using static BinarySerialization;
using System;
using System.IO;
using System.Collections.Generic;

public class Trie
{
    /// <summary>
    /// A Node holds no data of its own; every query reads the owning Trie's arrays through index.
    /// </summary>
    public struct Node
    {
        private Trie trie;
        private int index;

        internal Node(Trie trie, int index)
        {
            this.trie = trie;
            this.index = index;
        }

        /// <summary>
        /// Index 0 is the root because both build paths put the root first.
        /// </summary>
        public bool isRoot
        {
            get { return index == 0; }
        }

        /// <summary>
        /// This is true where a whole word ends, not just a prefix of one.
        /// </summary>
        public bool isIncluded
        {
            get { return trie.nodes[index].included; }
        }

        /// <summary>
        /// Takes one child per character and fails on the first missing one. From the node for
        /// "ca", HasSuffix("t") is true if "cat" was added. An empty suffix returns whether this
        /// node is itself a word.
        /// </summary>
        public bool HasSuffix(string suffix)
        {
            Node? node = this;
            foreach (var ch in suffix)
            {
                node = node.Value.GetChild(ch);
                if (node == null)
                    return false;
            }
            return node.Value.isIncluded;
        }

        /// <summary>
        /// The alphabet slots are tried in order, so children come back in alphabet order, which is
        /// first-seen order for a built trie.
        /// </summary>
        public List<Node> GetChildren()
        {
            var children = new List<Node>(trie.alphabet.Length);
            var baseChildIndex = index * trie.alphabet.Length;
            for (var charIndex = 0; charIndex < trie.alphabet.Length; ++charIndex)
            {
                int childIndex;
                if (trie.childIndices.TryGetValue(baseChildIndex + charIndex, out childIndex))
                {
                    children.Add(new Node(trie, childIndex));
                }
            }
            return children;
        }

        /// <summary>
        /// Returns null for a character outside the alphabet or with no child. A built trie's
        /// alphabet holds only lowercased characters, so an uppercase letter finds nothing.
        /// </summary>
        public Node? GetChild(char ch)
        {
            var charIndex = trie.GetCharIndex(ch);
            if (charIndex != -1)
            {
                int childIndex = trie.GetChildIndexOrMinusOne(index, charIndex);
                if (childIndex != -1)
                    return new Node
                    {
                        trie = this.trie,
                        index = childIndex
                    };
            }
            return null;
        }

        public string GetPrefix()
        {
            // The longest word we can have is going to be the longest
            // word in the dictionary, so allocate a buffer of that size.
            var buffer = new char[trie.longestWordLength];
            int count = 0;
            // The loop stops at the root, which adds no character. For the node for "cat", the
            // buffer fills as t, a, c and is then reversed.
            for (int i = index; i != 0;)
            {
                var nodeData = trie.nodes[i];
                char ch = trie.alphabet[nodeData.charIndex];
                buffer[count++] = ch;
                i = nodeData.parentIndex;
            }
            // The characters were added in reverse order, 
            // reverse them to get back into word order.
            Array.Reverse(buffer, 0, count);
            return new string(buffer, 0, count);
        }
    }

    /// <summary>
    /// A per-node record. Only the root has parentIndex -1 and charIndex -1.
    /// </summary>
    private struct NodeData
    {
        public int parentIndex;
        public int charIndex;
        public bool included;
    }

    /// <summary>
    /// A character's position in this array is its charIndex.
    /// </summary>
    private readonly char[] alphabet;
    private readonly Dictionary<char, int> charIndexLookup;
    private readonly List<NodeData> nodes;
    /// <summary>
    /// Maps parentIndex * alphabet.Length + charIndex to the child's node index. With 26
    /// characters, node 3 and char index 2 give the key 80.
    /// </summary>
    private readonly Dictionary<int, int> childIndices;
    /// <summary>
    /// This sizes the GetPrefix buffer, so it has to cover the deepest node.
    /// </summary>
    private int longestWordLength = 0;
    private const int streamBufferSize = 1048576;

    /// <summary>
    /// A fixed header that Save writes first and Load reads back first.
    /// </summary>
    private static readonly byte[] fileMagicBytes = {0, 0, 6, 7, 84, 82, 73, 69};

    /// <summary>
    /// Used while building; it adds the root node at index 0.
    /// </summary>
    private Trie(char[] alphabet, Dictionary<char, int> charIndexLookup)
    {
        this.alphabet = alphabet;
        this.charIndexLookup = charIndexLookup;
        this.nodes = new List<NodeData>();
        this.childIndices = new Dictionary<int, int>();
        AddNode(0, -1);
    }

    /// <summary>
    /// Used by Load. The character lookup is rebuilt from the alphabet because it is not saved.
    /// </summary>
    private Trie(char[] alphabet, List<NodeData> nodes, Dictionary<int, int> childIndices, int longestWordLength)
    {
        this.alphabet = alphabet;
        this.charIndexLookup = BuildCharIndexLookup(alphabet);
        this.nodes = nodes;
        this.childIndices = childIndices;
        this.longestWordLength = longestWordLength;
    }

    public Node rootNode
    {
        get { return new Node(this, 0); }
    }

    /// <summary>
    /// Dictionary.Add throws if the alphabet repeats a character.
    /// </summary>
    private static Dictionary<char, int> BuildCharIndexLookup(char[] alphabet)
    {
        var lookup = new Dictionary<char, int>();
        for (int charIndex = 0; charIndex < alphabet.Length; ++charIndex)
        {
            lookup.Add(alphabet[charIndex], charIndex);
        }
        return lookup;
    }

    /// <summary>
    /// The alphabet must be complete before the Trie is created, because the child keys are
    /// computed from alphabet.Length; adding a character later would change every key. For example,
    /// ["Cab", "bad"] gives the alphabet c, a, b, d.
    /// </summary>
    public static Trie BuildFromStringArray(string[] words)
    {
        var alphabet = new List<char>();
        var charIndexLookup = new Dictionary<char, int>();
        foreach (string word in words)
        {
            foreach (char ch in word.ToLower())
            {
                if (!charIndexLookup.ContainsKey(ch))
                {
                    int charIndex = alphabet.Count;
                    alphabet.Add(ch);
                    charIndexLookup.Add(ch, charIndex);
                }
            }
        }
        var trie = new Trie(alphabet.ToArray(), charIndexLookup);
        foreach(string s in words)
        {
            trie.AddWord(s.ToLower());
        }
        return trie;
    }

    /// <summary>
    /// Adding a word twice only marks the same node again. The length check uses the word as given,
    /// so longestWordLength covers every node's depth.
    /// </summary>
    private void AddWord(string s)
    {
        if (s.Length > longestWordLength)
            longestWordLength = s.Length;
        var nodeIndex = 0;
        foreach (var ch in s)
        {
            nodeIndex = GetOrAddChild(nodeIndex, ch);
        }
        var node = nodes[nodeIndex];
        node.included = true;
        nodes[nodeIndex] = node;
    }

    /// <summary>
    /// If the child is missing, a node is appended and linked under its key, so node indices grow
    /// in order of creation.
    /// </summary>
    private int GetOrAddChild(int parentIndex, char ch)
    {
        var charIndex = GetCharIndex(ch);
        int childIndex = GetChildIndexOrMinusOne(parentIndex, charIndex);
        if (childIndex == -1)
        {
            childIndex = AddNode(parentIndex, charIndex);
            childIndices[this.alphabet.Length * parentIndex + charIndex] = childIndex;
        }
        return childIndex;
    }

    private int AddNode(int parentIndex, int charIndex)
    {
        var nodeIndex = nodes.Count;
        nodes.Add(new NodeData
        {
            parentIndex = parentIndex,
            charIndex = charIndex,
            included = false
        });
        return nodeIndex;
    }

    private int GetChildIndexOrMinusOne(int parentIndex, int charIndex)
    {
        int index;
        if (!childIndices.TryGetValue(parentIndex * this.alphabet.Length + charIndex, out index))
        {
            index = -1;
        }
        return index;
    }

    private int GetCharIndex(char ch)
    {
        int charIndex;
        if (charIndexLookup.TryGetValue(ch, out charIndex))
        {
            return charIndex;
        }
        else return -1;
    }

    /// <summary>
    /// Flattens the nodes into parallel arrays of parent, character and included values. The child
    /// map is flattened into key and value arrays in dictionary order. Load reads the fields in
    /// exactly this order, so the two must stay in step.
    /// </summary>
    public void Save(Stream outputStream)
    {
        using (Writer writer = new Writer(outputStream))
        {
            var parentIndexMap = new int[this.nodes.Count];
            var charIndexMap = new int[this.nodes.Count];
            var includedMap = new bool[this.nodes.Count];
            for(int i = 0; i < this.nodes.Count; ++i)
            {
                parentIndexMap[i] = this.nodes[i].parentIndex;
                charIndexMap[i] = this.nodes[i].charIndex;
                includedMap[i] = this.nodes[i].included;
            }

            var childIndexKeys = new int[this.childIndices.Count];
            var childIndexValues = new int[this.childIndices.Count];
            int j = 0;
            foreach(var pair in childIndices)
            {
                childIndexKeys[j] = pair.Key;
                childIndexValues[j] = pair.Value;
                ++j;
            }

            writer.Write(fileMagicBytes);
            writer.Write(new string(this.alphabet));
            writer.Write(this.longestWordLength);
            writer.WriteCompactIntArray(parentIndexMap);
            writer.WriteCompactIntArray(charIndexMap);
            writer.WriteCompactBoolArray(includedMap);
            writer.WriteCompactIntArray(childIndexKeys);
            writer.WriteCompactIntArray(childIndexValues);
        }
    }

    /// <summary>
    /// The header is read first so that the stream is positioned at the alphabet. The node count
    /// comes from the parent array, and the other node arrays are indexed by the same i.
    /// </summary>
    public static Trie Load(Stream inputStream)
    {
        using (Reader reader = new Reader(inputStream))
        {
            var magicBytes = reader.ReadBytes(fileMagicBytes.Length);
            var alphabet = reader.ReadString().ToCharArray();
            var longestWordLength = reader.ReadInt32();
            var parentIndexMap = reader.ReadCompactIntArray();
            var charIndexMap = reader.ReadCompactIntArray();
            var includedMap = reader.ReadCompactBoolArray();
            var childIndexKeys = reader.ReadCompactIntArray();
            var childIndexValues = reader.ReadCompactIntArray();

            var nodeCount = parentIndexMap.Length;
            var nodes = new List<NodeData>(nodeCount);
            for (int i = 0; i != nodeCount; ++i)
            {
                nodes.Add(new NodeData
                {
                    parentIndex = parentIndexMap[i],
                    charIndex = charIndexMap[i],
                    included = includedMap[i]
                });
            }

            var childIndices = new Dictionary<int, int>();
            for(int i = 0; i < childIndexKeys.Length; ++i)
            {
                // Dictionary.Add throws if the stream holds the same key twice.
                childIndices.Add(childIndexKeys[i], childIndexValues[i]);
            }

            return new Trie(alphabet, nodes, childIndices, longestWordLength);
        }
    }
}
