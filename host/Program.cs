// The host example: does the engine's part for the game (builds the scenes, runs the loop, reads
// the player's commands). Not written yet: see README.
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        Console.Error.WriteLine("The host example is not written yet.");
        return 1;
    }
}
