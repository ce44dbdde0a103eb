// Makes src/Resources/words_<lang>.trie.bytes from a word list, one word a line, keeping the words
// the game can form: 2 to 10 letters, each a lowercase letter of the language's letters file, with
// at least one of its vowels (or y, for words like gym), which drops abbreviations such as kg.
//   dotnet run --project tools/MakeTrie -- WORDLIST OUTPUT.trie.bytes src/Resources/letters_<lang>.txt
using System;
using System.IO;
using System.Linq;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: MakeTrie WORDLIST OUTPUT.trie.bytes LETTERS");
            return 2;
        }
        string[] letters = File.ReadAllLines(args[2]).Where(l => l.Length > 0).ToArray();
        string alphabet = string.Concat(letters.Select(l => char.ToLowerInvariant(l[0])));
        string vowels = string.Concat(letters.Where(l => l.EndsWith(",v")).Select(l => char.ToLowerInvariant(l[0]))) + "y";
        string[] words = File.ReadAllLines(args[0]).Select(w => w.Trim())
            .Where(w => w.Length >= 2 && w.Length <= 10 && w.All(alphabet.Contains) && w.Any(vowels.Contains)).Distinct().ToArray();
        using (var output = File.Create(args[1]))
        {
            Trie.BuildFromStringArray(words).Save(output);
        }
        Console.WriteLine(words.Length + " words written to " + args[1]);
        return 0;
    }
}
