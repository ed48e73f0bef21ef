using System;
using System.Linq;

/// <summary>
/// The boot scene's part: makes the game's boot object, drives frames and reads one command a
/// line from standard input. The optional argument replaces the initial scene.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        UnityEngine.Application.persistentDataPath = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? "run/data";
        var host = new Host(args.FirstOrDefault());
        host.Wait(1f);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (!host.Execute(line)) break;
        }
    }
}
