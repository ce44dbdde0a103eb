/*
 * Groups every word in a trie by its length through a depth-first walk from the root. GetWords
 * returns the stored list of words for one length.
 */
using System;
using System.Collections.Generic;
public class WordsIndexedByLength
{
    /// <summary>
    /// There are 100 buckets, and the bucket index is the word length.
    /// </summary>
    private List<string>[] wordsByLength = new List<string>[100];
    public WordsIndexedByLength(Trie trie)
    {
        for(int i = 0; i < this.wordsByLength.Length; ++i)
            this.wordsByLength[i] = new List<string>();
        this.AddWordsFrom(trie.rootNode, 0);
    }
    /// <summary>
    /// The depth equals the word length, since each child adds one character.
    /// </summary>
    private void AddWordsFrom(Trie.Node node, int length)
    {
        if(node.isIncluded)
            this.wordsByLength[length].Add(node.GetPrefix());
        foreach(var child in node.GetChildren())
            this.AddWordsFrom(child, length + 1);
    }
    public List<string> GetWords(int length)
    {
        if(length > wordsByLength.Length)
            throw new ArgumentException("Unreasonable word length passed to WordsIndexedByLength");
        return wordsByLength[length];
    }
}
