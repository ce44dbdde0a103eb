// Stand-in for the game's servers. Not written yet: see README.
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        Console.Error.WriteLine("The server stand-in is not written yet.");
        return 1;
    }
}
