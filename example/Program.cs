using System;

// Starts the game as its host would, then runs one command a line from standard input until it ends:
// frames N, key K, move H V N, mouse X Y, click B, scroll D, slot P I B, hud.
public static class Program
{
    public static void Main(string[] args)
    {
        GameHost host = new GameHost(args.Length > 0 ? int.Parse(args[0]) : -1);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string output = host.Run(line);
            if (output != null) Console.WriteLine(output);
        }
    }
}
