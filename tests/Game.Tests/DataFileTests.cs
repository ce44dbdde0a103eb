/*
 * Writes small data files into a fresh folder, points Resources.root at it, and checks the letter
 * generator, the translation table and the disk-backed queue against them. Resources.root is
 * static, so the constructor saves it and Dispose puts it back.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    // The game's readers of its data files, on files written by the test.
    public class DataFileTests : IDisposable
    {
        private readonly string previousRoot = UnityEngine.Resources.root;
        private readonly string folder;

        public DataFileTests()
        {
            folder = EngineLoop.Start();
            UnityEngine.Resources.root = folder;
        }

        public void Dispose() { UnityEngine.Resources.root = previousRoot; }

        // The letters of language zz. The game loads its letters once, so every test that needs
        // them loads these.
        public const string Letters = "a,30,v\nb,10\nc,60\ne,10,v\n";

        [Fact]
        public void LettersAreDrawnByWeightAndVowelsApart()
        {
            // The weights total 30 + 10 + 60 + 10 = 110, so c is expected near 60/110 ≈ 0.545 and
            // b near 10/110 ≈ 0.091. The ranges leave room for chance over 11000 draws. The lines
            // marked v, for a and e, are the vowels.
            File.WriteAllText(Path.Combine(folder, "letters_zz.txt"), Letters);
            Player.SetLanguageCodeFromLoadingPhase("zz");
            LetterGenerator.LoadLetters();
            LetterGenerator.SetSeed("fixed");

            var all = Enumerable.Range(0, 11000).Select(_ => LetterGenerator.GenerateLetter()).ToList();
            Assert.InRange(all.Count(c => c == 'c') / 11000.0, 0.5, 0.6);
            Assert.InRange(all.Count(c => c == 'b') / 11000.0, 0.06, 0.12);
            Assert.All(Enumerable.Range(0, 200).Select(_ => LetterGenerator.GenerateLetter(LetterGenerator.LetterType.Vowel)), c => Assert.Contains(c, "ae"));
            Assert.All(Enumerable.Range(0, 200).Select(_ => LetterGenerator.GenerateLetter(LetterGenerator.LetterType.Consonant)), c => Assert.Contains(c, "bc"));
            Assert.Equal(60, LetterGenerator.GetLetterWeight('c'));
            // A letter that is not in the file has weight 0.
            Assert.Equal(0, LetterGenerator.GetLetterWeight('z'));
        }

        [Fact]
        public void TranslationsComeFromThePlayersLanguageColumn()
        {
            // Quoted cells keep their commas, and %1% is replaced by the first argument.
            File.WriteAllText(Path.Combine(folder, "translations.csv"),
                ",en,fi,es,pt\nplay,Play,Pelaa,Jugar,Jogar\ngreet,\"Hi, %1%\",\"Moi, %1%\",\"Hola, %1%\",\"Olá, %1%\"\n");
            Player.SetLanguageCodeFromLoadingPhase("fi");
            var translate = new Translate();
            // Keys match in any case, and an unknown key gives an empty string. A Translate made
            // after the language changes reads the pt column.
            Assert.Equal("Pelaa", translate.TranslateText("%PLAY%"));
            Assert.Equal("Moi, Ana", translate.TranslateText("%greet%", "Ana"));
            Assert.Equal("", translate.TranslateText("%missing%"));

            Player.SetLanguageCodeFromLoadingPhase("pt");
            Assert.Equal("Jogar", new Translate().TranslateText("%play%"));
        }

        [Fact]
        public void DiskQueueKeepsItsOrderAcrossAReload()
        {
            string dir = Path.Combine(folder, "queue");
            var queue = new DiskCachedQueue<string>(dir, 1 << 20, System.Text.Encoding.UTF8.GetBytes, System.Text.Encoding.UTF8.GetString);
            // Dequeuing one of 25 items leaves item1 to item24, and a second queue on the same
            // folder reads them back in that order.
            for (int i = 0; i < 25; i++) Assert.True(queue.TryEnqueue("item" + i));
            queue.TryDequeue();

            var reloaded = new DiskCachedQueue<string>(dir, 1 << 20, System.Text.Encoding.UTF8.GetBytes, System.Text.Encoding.UTF8.GetString);
            Assert.Equal(Enumerable.Range(1, 24).Select(i => "item" + i), reloaded.ToArray());
            // A third queue opened on the folder already ends with the newly enqueued item.
            Assert.True(reloaded.TryEnqueue("last"));
            Assert.Equal("last", new DiskCachedQueue<string>(dir, 1 << 20, System.Text.Encoding.UTF8.GetBytes, System.Text.Encoding.UTF8.GetString).ToArray().Last());
            // DequeueAll empties the queue, so TryDequeue then reports false.
            reloaded.DequeueAll();
            Assert.False(reloaded.TryDequeue(out string none));
        }
    }
}
