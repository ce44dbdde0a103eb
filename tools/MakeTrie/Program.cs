// Makes src/Resources/words_<lang>.trie from a word list, one word a line:
//   dotnet run --project tools/MakeTrie -- WORDLIST OUTPUT.trie
using System;
using System.IO;
using System.Linq;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: MakeTrie WORDLIST OUTPUT.trie");
            return 2;
        }
        string[] words = File.ReadAllLines(args[0]).Select(w => w.Trim().ToLowerInvariant()).Where(w => w.Length > 0).Distinct().ToArray();
        using (var output = File.Create(args[1]))
        {
            Trie.BuildFromStringArray(words).Save(output);
        }
        Console.WriteLine(words.Length + " words written to " + args[1]);
        return 0;
    }
}
