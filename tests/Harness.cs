using System;
using System.Collections.Generic;
using System.IO;
using OreWeakSpots;
using UnityEngine;
using Xunit;

// The engine's scene, its clock and the patches are global, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Harness
{
    private readonly StringWriter _log = new StringWriter();

    protected Harness()
    {
        Console.SetOut(_log);
        UnityEngine.Random.InitState(7);
    }

    protected string Log => _log.ToString();

    protected static string NewConfigDir() => Directory.CreateTempSubdirectory("oreweakspots").FullName;

    protected static World Start(bool creature = true)
    {
        World w = new World(NewConfigDir(), creature);
        Plugin.DebugLog.Value = true;
        return w;
    }

    // The player aims at the copper and looks on while its spots open.
    protected static List<Vector3> Mark(World w)
    {
        w.AimAt(World.Face);
        w.Run(2f);
        return w.Spots();
    }
}
