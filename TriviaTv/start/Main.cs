using System;
using UnityEngine;

/// <summary>
/// Starts the TV console: its scene, built in code, handed to the engine stand-in's player, which runs the frames
/// and takes the person at the TV's typed commands from standard input.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Player.Load(typeof(GameController).Assembly, () => TvScene.Build());
        Player.Run(Console.In);
    }
}
