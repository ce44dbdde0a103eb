/*
 * Checks that a trie built from a word list keeps exactly those words, both after saving and
 * loading it back and when the words are capitalized, and that its nodes report their prefixes and
 * children.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    public class TrieTests
    {
        [Fact]
        public void SavedTrieLoadsBackWithTheSameWords()
        {
            Trie built = Trie.BuildFromStringArray(new[] { "cat", "car", "cart", "dog" });
            var stream = new MemoryStream();
            built.Save(stream);
            // Reads from a new stream over the saved bytes, because the written stream is left at
            // its end.
            Trie loaded = Trie.Load(new MemoryStream(stream.ToArray()));

            foreach (string word in new[] { "cat", "car", "cart", "dog" }) Assert.True(loaded.rootNode.HasSuffix(word), word);
            // Prefixes (ca, do), an extension (cars) and a reversal (god) of stored words must not
            // match.
            foreach (string notWord in new[] { "ca", "do", "cars", "god" }) Assert.False(loaded.rootNode.HasSuffix(notWord), notWord);

            Trie.Node car = loaded.rootNode.GetChild('c').Value.GetChild('a').Value.GetChild('r').Value;
            Assert.Equal("car", car.GetPrefix());
            // Only cart extends car, so car's single child has the prefix cart.
            Assert.Equal(new[] { "cart" }, car.GetChildren().Select(n => n.GetPrefix()));
        }

        [Fact]
        public void CapitalizedWordsAreKeptInLowerCase()
        {
            Trie trie = Trie.BuildFromStringArray(new[] { "Cat", "dog" });
            Assert.True(trie.rootNode.HasSuffix("cat"));
            Assert.True(trie.rootNode.HasSuffix("dog"));
            Assert.False(trie.rootNode.HasSuffix("cog"));
        }
    }
}
