// The start: hosts a lobby at the address that points at this machine, adds the robots through the AI button
// and their dropdowns, starts the match with the chosen character and runs the frame loop. The local player is
// driven by typed commands on standard input; what happens in the match is printed.
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
    const string Usage = @"Commands (x z is a point on the ground, the arena spans -20..20):
  touch x z      press and release at a point (a target there: normal attack)
  press x z      press at a point and keep it pressed
  drag x z       move the pressed pointer to a point (over a few frames)
  hold s         keep the pointer pressed for s seconds
  release        release the pointer where it is
  slot n         choose skill slot 0, 1 or 2
  wait s         let the game run for s seconds
  status         health, effects, kills and gold of everyone
  help, quit";

    static readonly string[] Options = { "--character", "--robots", "--address", "--seed", "--join" };

    public static int Main(string[] args)
    {
        // Only the first occurrence of an option counts; an option given last, with no value after
        // it, falls back to its default.
        string character = Arg(args, "--character", "Warrior");
        // Empty entries are dropped, so "--robots ," adds no robots and a trailing comma is
        // harmless.
        string[] robots = Arg(args, "--robots", "Werewolf,Huntress").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        // The address comes from the option, then the ARENA_HOST_ADDRESS variable, then localhost.
        string address = Arg(args, "--address", Environment.GetEnvironmentVariable("ARENA_HOST_ADDRESS") ?? "localhost");
        // Every argument starting with "--" is checked, so an option value that itself starts with
        // "--" is rejected as unknown.
        string unknown = args.FirstOrDefault(a => a.StartsWith("--") && !Options.Contains(a));
        if (unknown != null)
        {
            Console.WriteLine("Unknown option " + unknown + " (options: " + string.Join(" ", Options) + ")");
            return 1;
        }
        string seedText = Arg(args, "--seed", "1");
        int seed;
        if (!int.TryParse(seedText, out seed))
        {
            Console.WriteLine("The seed is a whole number, not " + seedText);
            return 1;
        }

        Match match = new Match(Console.WriteLine);
        string refusal = match.Start(character, robots, address, seed, args.Contains("--join"));
        if (refusal != null)
        {
            Console.WriteLine(refusal);
            return 1;
        }
        Console.WriteLine(Usage);
        string line;
        // The loop ends at the end of input as well as on quit, so piped command files need no
        // final quit.
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are skipped, so command files can carry
            // comments.
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                continue;
            }
            if (words[0] == "quit")
            {
                break;
            }
            string error = match.Command(words);
            if (error != null)
            {
                Console.WriteLine(error);
            }
        }
        return 0;
    }

    static string Arg(string[] args, string name, string fallback)
    {
        int i = Array.IndexOf(args, name);
        // Looks up the value after the first occurrence of name, or gives fallback when name is
        // absent or is the last argument.
        return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
    }
}
