/*
 * The host's part: builds the stand-in level, points the loader at the plugins folder that the
 * build filled with the suite, loads it, runs three seconds of frames and prints the screen.
 */
using System;
using System.IO;
using BepInEx;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Paths.PluginPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "plugins");
        LevelBuilder.Build();
        PluginLoader.LoadAll();
        Engine.Run(3f);
        Console.WriteLine();
        Console.WriteLine("Screen:");
        Console.Write(Engine.ScreenListing());
    }
}
