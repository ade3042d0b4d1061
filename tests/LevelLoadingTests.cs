/*
 * Loads level layouts through LevelManager and LoadScheduler and checks the results over the
 * frames advanced by the World base's Step and Run. A layout is either the prepared castle or a
 * cave chain that CaveChain builds on the fly. Events are collected through onRoomLoaded,
 * onAllRoomsLoaded and onEnterRoom. The checks cover room positions, distances to the finish room,
 * door walls and secret doors, and the two incremental loading modes. They also cover loads
 * requested during an unload, additional layouts at an offset, door-to-door spawn positions, spawn
 * ID lists and seeded random numbers.
 */
using System.Collections.Generic;
using System.Linq;
using DefaultNamespace.General;
using Magic.Generator;
using Magic.Packages.MagicLoading.Runtime.Data;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.RoomEditor;
using UnityEngine;
using Xunit;

public class LevelLoadingTests : World
{
    LevelManager Manager => content.levelManager;

    /// <summary>CaveA, CaveB and CaveC side by side, joined Right to Left.</summary>
    LevelLayout CaveChain(params string[] caves)
    {
        // Each room goes 16 units right of the one before (x = 16 * rooms already added, read
        // before AddNode adds the new one). The previous room's doors[1] is connected to the new
        // room's doors[0], and the first room gets no connection.
        var layout = ScriptableObject.CreateInstance<LevelLayout>();
        layout.name = "Chain";
        RoomNode previous = null;
        foreach (var cave in caves)
        {
            var room = LevelDatabase.GetRoomByName(cave).GetDescriptor<RoomDescriptor>();
            var node = GameContent.AddNode(layout, room, 16 * layout.rooms.Count, 0, 0);
            if (previous != null)
            {
                GameContent.Connect(previous, previous.roomDesc.doors[1], node, room.doors[0]);
            }

            previous = node;
        }

        return layout;
    }

    [Fact]
    public void LoadLevelLayoutLoadsTheFirstRoomNextFrameThenItsNeighbours()
    {
        var loaded = new List<string>();
        int allLoaded = 0;
        Manager.onRoomLoaded += r => loaded.Add(r.gameObject.scene.name);
        Manager.onAllRoomsLoaded += () => allLoaded++;

        // The call itself loads nothing. The first room arrives after one frame, and the rest of
        // the layout on the following step.
        LevelManager.LoadLevelLayout(true, content.castle);
        Assert.Empty(loaded);
        Step(1);
        Assert.Equal(new[] { "Hub" }, loaded);
        Assert.Equal(Vector2.zero, LoadedRoom("Hub").CachedPos);
        Assert.Equal(1, LoadedRoom("Hub").distanceToFinishRoom);
        // While the layout is still loading, the garbage collector is switched off.
        Assert.Equal(UnityEngine.Scripting.GarbageCollector.Mode.Disabled, UnityEngine.Scripting.GarbageCollector.GCMode);
        Step();
        Assert.Equal(new[] { "Hub", "Hall", "Tower", "Vault" }, loaded);
        Assert.Equal(1, allLoaded);
        Assert.Equal(new Vector2(20, 0), LoadedRoom("Hall").CachedPos);
        Assert.Equal(new Vector2(0, 12), LoadedRoom("Tower").CachedPos);
        Assert.Equal(new Vector2(-20, 0), LoadedRoom("Vault").CachedPos);
        // Hub's three neighbours sit around it: Hall on the right, Tower above and Vault on the
        // left.
        Assert.Equal(3, LoadedRoom("Hub").neighbors.Count);

        // The finish room is Hall; the others count their hops to it.
        Assert.Same(content.castle.rooms[1], content.castle.finishNode);
        // In layout order Hub, Hall, Tower, Vault, Hall is the finish room (0), Hub is one hop
        // away, and Tower and Vault are two hops away through Hub.
        Assert.Equal(new[] { 1, 0, 2, 2 }, content.castle.rooms.Select(r => r.distanceToFinishRoom));
        Assert.Equal(1, content.castle.startToEndCount);
        Assert.Equal(2, LoadedRoom("Tower").distanceToFinishRoom);
        Assert.Equal(2, LoadedRoom("Tower").roomCategory);
        // With four rooms loaded, a request for five passes only when the second argument is true.
        Assert.True(Manager.EnoughRoomsLoaded(4, false));
        Assert.False(Manager.EnoughRoomsLoaded(5, false));
        Assert.True(Manager.EnoughRoomsLoaded(5, true));
        Assert.True(Manager.IsRoomLoaded(LevelDatabase.GetRoomByName("Vault").GetDescriptor<LevelDescriptor>()));
        Assert.False(Manager.IsRoomLoaded(LevelDatabase.GetRoomByName("CaveA").GetDescriptor<LevelDescriptor>()));
    }

    [Fact]
    public void DoorsOpenAreSwitchedOffOrLinkedAsSecretDoors()
    {
        Run("LoadLevelLayout Castle");
        var hub = LoadedRoom("Hub");
        var vault = LoadedRoom("Vault");
        var hall = LoadedRoom("Hall");

        // A connected door loses its wall.
        var toHall = hub.doorList[1];
        // The connected door's wall object is switched off, and its cell (19, 5) becomes None,
        // while its gpeInDoor objects stay active.
        Assert.False(toHall.doorObj.activeSelf);
        Assert.Equal(TileType.None, TileAt(hub, 19, 5));
        Assert.True(toHall.gpeInDoor[0].activeSelf);

        // An unconnected door keeps its wall; its objects and its secret door are switched off.
        var unconnected = hall.doorList[1];
        Assert.True(unconnected.doorObj.activeSelf);
        Assert.False(unconnected.gpeInDoor[0].activeSelf);
        Assert.False(unconnected.secretRoomGpe.activeSelf);

        // A door to the secret room keeps its wall; its secret door knows both sides.
        var toVault = hub.doorList[0];
        Assert.True(toVault.doorObj.activeSelf);
        Assert.False(toVault.gpeInDoor[0].activeSelf);
        var secret = toVault.secretRoomGpe.GetComponent<SecretDoor>();
        var otherSide = vault.doorList[0].secretRoomGpe.GetComponent<SecretDoor>();
        // The secret door on the hub side records both its own room and door and the vault's.
        Assert.Equal((hub, toVault, vault, vault.doorList[0]), (secret.room, secret.door, secret.otherRoom, secret.otherDoor));
        Assert.Equal((vault, hub), (otherSide.room, otherSide.otherRoom));

        // Each door cell keeps its own OneWay state.
        vault.groundTileMap[19 + vault.mapSize.x * 6].type = TileType.OneWay;
        // Opening the vault-side secret door switches off the walls on both sides.
        otherSide.Open();
        Assert.False(toVault.doorObj.activeSelf);
        Assert.False(vault.doorList[0].doorObj.activeSelf);
        Assert.Equal(TileType.None, TileAt(hub, 0, 6));
        // The opened door cells become None, except the cell marked OneWay, which keeps that type.
        Assert.Equal(new[] { TileType.None, TileType.OneWay }, new[] { TileAt(vault, 19, 5), TileAt(vault, 19, 6) });
    }

    [Fact]
    public void AnUnknownLayoutIsReportedAndNothingLoads()
    {
        Run("LoadLevelLayout Nowhere");
        Assert.Contains("No level layout named Nowhere in the LevelDatabase.", errors);
        Assert.Empty(RoomHandler.roomList);
        // After the failed lookup, no room is registered and no layout becomes current.
        Assert.Null(Manager.currentLevelLayout);
    }

    [Fact]
    public void WalkingEntersEachRoomOnceAndLoadsTraversedRoomsNeighbours()
    {
        var entered = new List<string>();
        Manager.onEnterRoom += r => entered.Add(r.gameObject.scene.name);
        // In this mode a room's neighbours load only after the player has been in it. At x = 5 the
        // player is in CaveA, so CaveB loads but CaveC does not.
        Manager.loadAllRoomsAtOnce = LevelManager.LoadRoomsType.LoadConnectedRoomsOfTraversed;
        LevelManager.LoadLevelLayout(true, CaveChain("CaveA", "CaveB", "CaveC"));
        content.player.position = new Vector3(5, 3, 0);
        Step();
        Assert.NotNull(LoadedRoom("CaveB"));
        Assert.Null(LoadedRoom("CaveC"));
        Assert.Same(LoadedRoom("CaveA"), Manager.CurrentPlayerRoom);

        // x = 20 lies in CaveB, which starts at 16, so CaveB becomes the current room and its
        // neighbour CaveC loads.
        content.player.position = new Vector3(20, 3, 0);
        Step();
        Assert.Same(LoadedRoom("CaveB"), Manager.CurrentPlayerRoom);
        Assert.NotNull(LoadedRoom("CaveC"));
        content.player.position = new Vector3(5, 3, 0);
        Step();
        // Going back to CaveA adds no third entry.
        Assert.Equal(new[] { "CaveA", "CaveB" }, entered);
    }

    [Fact]
    public void DistanceModeLoadsNearRoomsUnloadsFarOnesAndKeepsMarkedOnes()
    {
        Manager.loadAllRoomsAtOnce = LevelManager.LoadRoomsType.LoadUnloadDependingOnDistance;
        Manager.distanceFromPlayerLoadRoom = 20;
        Manager.distanceFromPlayerUnloadRoom = 30;
        LevelManager.LoadLevelLayout(true, CaveChain("CaveA", "CaveB", "CaveC", "CaveD"));
        // With the player in CaveA, after 30 frames CaveB at x = 16 is loaded and CaveC at x = 32
        // is not.
        Step(30);
        Assert.NotNull(LoadedRoom("CaveB"));
        Assert.Null(LoadedRoom("CaveC"));

        content.player.position = new Vector3(20, 3, 0);
        Step();
        Assert.NotNull(LoadedRoom("CaveC"));
        // At x = 40, CaveA at 0 is unloaded and CaveD at 48 is loaded.
        content.player.position = new Vector3(40, 3, 0);
        Step();
        Assert.Null(LoadedRoom("CaveA"));
        Assert.NotNull(LoadedRoom("CaveD"));

        // CaveB is as far from CaveD as CaveA was from CaveC, but it is marked to stay.
        var keeper = new GameObject("Keeper").AddComponent<SetRoomAsNotUnloadable>();
        // The keeper stands at x = 20, inside CaveB.
        keeper.transform.position = new Vector3(20, 3, 0);
        content.player.position = new Vector3(56, 3, 0);
        Step();
        Assert.NotNull(LoadedRoom("CaveB"));
        Assert.Null(LoadedRoom("CaveA"));

        // Returning to x = 5 loads CaveA again.
        content.player.position = new Vector3(5, 3, 0);
        Step();
        Assert.NotNull(LoadedRoom("CaveA"));
    }

    [Fact]
    public void LoadsRequestedDuringAFullUnloadAreIgnored()
    {
        LevelManager.LoadLevelLayout(true, content.castle);
        Step();
        int loaded = 0;
        Manager.onRoomLoaded += r => loaded++;

        LoadScheduler.UnloadAll(null);
        // These three requests are made in the same frame as UnloadAll.
        LevelManager.LoadAdditionnalLevelLayout(CaveChain("CaveA"), new Vector2(100, 0));
        Manager.LoadAdditionnalRoomDesc(LevelDatabase.GetRoomByName("CaveB").GetDescriptor<RoomDescriptor>(), new Vector2(200, 0));
        Manager.LoadAdditionnalRoomDesc(LevelDatabase.GetRoomByName("CaveC").GetDescriptor<RoomDescriptor>(), new Vector2(300, 0));
        Step();
        // One load a frame: the first two arrive while unloading, the last after the unload ended.
        Assert.Equal(0, loaded);
        Assert.True(LoadSchedulerNotifier.WasBeforeLastUnload(0));
        Assert.NotNull(LoadedRoom("CaveC"));
        // A room loaded through LoadAdditionnalRoomDesc belongs to no layout, so its LevelLayout
        // is null.
        Assert.Null(LoadedRoom("CaveC").LevelLayout);
    }

    [Fact]
    public void LoadAdditionnalLevelLayoutLoadsASecondLayoutAtItsOffset()
    {
        Run("LoadLevelLayout Castle");
        var second = CaveChain("CaveA", "CaveB");
        var loader = new GameObject("Loader");
        // The object stays inactive until every field is set, so the component sees its final
        // values when it is switched on.
        loader.SetActive(false);
        var component = loader.AddComponent<LoadAdditionnalLevelLayout>();
        component.toLoad = second;
        component.position = new Vector2(100, 0);
        // With localPosition, the object's (10, 10) is added to (100, 0). CaveA lands at (110,
        // 10), and CaveB lands 16 further right at (126, 10).
        component.localPosition = true;
        loader.transform.position = new Vector3(10, 10, 0);
        loader.SetActive(true);
        Step();

        Assert.Equal(new Vector2(110, 10), LoadedRoom("CaveA").CachedPos);
        Assert.Equal(new Vector2(126, 10), LoadedRoom("CaveB").CachedPos);
        // CaveB belongs to the second layout loaded and is the second node in its graph, so both
        // indices are 1.
        Assert.Equal(1, LoadedRoom("CaveB").runtimeLayoutIndex);
        Assert.Equal(1, LoadedRoom("CaveB").runtimeIndexInGraph);
        Assert.Same(second, LoadedRoom("CaveB").LevelLayout);
        Assert.Equal(new[] { LoadedRoom("CaveA") }, LoadedRoom("CaveB").neighbors);

        var world = new GameObject("World loader");
        world.SetActive(false);
        var worldComponent = world.AddComponent<LoadAdditionnalLevelLayout>();
        worldComponent.toLoad = CaveChain("CaveC");
        worldComponent.position = new Vector2(300, 0);
        // Without localPosition the transform is ignored: CaveC lands at (300, 0) and gets layout
        // index 2 as the third layout.
        world.transform.position = new Vector3(10, 10, 0);
        world.SetActive(true);
        Step();
        Assert.Equal(new Vector2(300, 0), LoadedRoom("CaveC").CachedPos);
        Assert.Equal(2, LoadedRoom("CaveC").runtimeLayoutIndex);
    }

    [Fact]
    public void GetPositionToSpawnOnPutsTheNewRoomBeyondTheOtherDoor()
    {
        // Place builds both doors and asks where the new room's origin goes when the other room's
        // origin is at (100, 50).
        Vector2 Place(Door.Orientation other, int ox, int oy, Door.Orientation mine, int mx, int my) =>
            Manager.GetPositionToSpawnOn(new Vector2(100, 50), GameContent.MakeDoor(mine, mx, my), GameContent.MakeDoor(other, ox, oy));

        // In each case the offset is the other door's coordinate minus this door's, plus one cell
        // outward: 9 - 0 + 1 = 10 up, and 15 - 0 + 1 = 16 right for the Left door.
        Assert.Equal(new Vector2(100, 60), Place(Door.Orientation.Up, 7, 9, Door.Orientation.Down, 7, 0));
        Assert.Equal(new Vector2(100, 40), Place(Door.Orientation.Down, 7, 0, Door.Orientation.Up, 7, 9));
        Assert.Equal(new Vector2(116, 50), Place(Door.Orientation.Right, 15, 4, Door.Orientation.Left, 0, 4));
        Assert.Equal(new Vector2(84, 50), Place(Door.Orientation.Left, 0, 4, Door.Orientation.Right, 15, 4));
    }

    [Fact]
    public void SpawnListsFollowTheCurrentLayout()
    {
        // Before the castle is made current, ID 7 counts as a spawner and is in neither of the
        // other lists.
        Assert.True(Manager.IsIdInSpawnersList(7));
        Assert.False(Manager.IsIdInDoNotSpawnList(7));
        Assert.False(Manager.IsIdInSecretDoorList(7));

        Manager.currentLevelLayout = content.castle;
        content.castle.toSpawnIDs.Add(3);
        content.castle.doNotSpawnIDs.Add(7);
        content.castle.inSecretDoorsIDs.Add(7);
        // Once toSpawnIDs holds 3, only the IDs it lists count as spawners, so 7 no longer does.
        Assert.False(Manager.IsIdInSpawnersList(7));
        Assert.True(Manager.IsIdInSpawnersList(3));
        Assert.True(Manager.IsIdInDoNotSpawnList(7));
        Assert.True(Manager.IsIdInSecretDoorList(7));
        Assert.False(Manager.IsIdInSecretDoorList(3));
    }

    [Fact]
    public void CyvatraRandomRepeatsTheLevelSeedPlusItsModifier()
    {
        // A generator made with no arguments reports seed 0.
        Assert.Equal(0, new CYVATRARandom().GetSeed());
        LevelGenerator.Instance.GetSettings.seed = 100;
        var a = new CYVATRARandom(true, 3);
        var b = new CYVATRARandom(true, 3);
        // The seed is the level seed plus the modifier: 100 + 3 = 103. Two generators with that
        // seed give the same sequence of integers.
        Assert.Equal(103, a.GetSeed());
        Assert.Equal(Enumerable.Range(0, 5).Select(i => a.GetRandomInt(0, 1000)), Enumerable.Range(0, 5).Select(i => b.GetRandomInt(0, 1000)));
        Assert.InRange(a.GetRandom(2f, 3f), 2f, 3f);
    }
}
