/*
 * A base class for tests that resets the static state tests share before building content: the
 * unload notifier, the level generator and the room list. Tests run one at a time because that
 * state is static. Errors logged during a test are collected until Dispose detaches the handler.
 */
using System;
using System.Collections.Generic;
using Magic.Generator;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.RoomEditor;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a clear world with the example's content loaded, and collects the errors
/// logged meanwhile.
/// </summary>
public abstract class World : IDisposable
{
    protected readonly GameContent content;
    protected readonly List<string> errors = new List<string>();

    protected World()
    {
        LoadSchedulerNotifier.OnUnloadStart = null;
        LoadSchedulerNotifier.OnUnloadEnd = null;
        LoadSchedulerNotifier.isUnloading = false;
        LevelGenerator.Instance = new LevelGenerator();
        RoomHandler.roomList.Clear();
        UnityEngine.Scripting.GarbageCollector.GCMode = UnityEngine.Scripting.GarbageCollector.Mode.Enabled;
        content = GameContent.Build();
        // Plain assignment replaces any earlier handler instead of adding another one, so only
        // this test's list receives errors.
        Application.logMessageReceived = (text, stack, type) =>
        {
            if (type == LogType.Error)
            {
                errors.Add(text);
            }
        };
    }

    public void Dispose()
    {
        Application.logMessageReceived = null;
    }

    protected static void Step(int frames = 10)
    {
        EngineHost.Step(frames);
    }

    protected static void Run(string consoleLine, int frames = 10)
    {
        // The console command is given frames afterwards so its effects can take hold before the
        // caller checks them.
        CUDLR.Console.Run(consoleLine);
        Step(frames);
    }

    protected static RoomData LoadedRoom(string sceneName)
    {
        return RoomHandler.roomList.Find(r => r.gameObject.scene.name == sceneName);
    }

    protected static TileType TileAt(RoomData room, int x, int y)
    {
        // Tiles are stored row by row: with mapSize.x 10, tile (3,2) is at index 3 + 10*2 = 23.
        return room.groundTileMap[x + room.mapSize.x * y].type;
    }
}
