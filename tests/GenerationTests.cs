/*
 * Drives level loading through console commands and checks the results. It covers a generated
 * three-room chain whose doors meet, repeatable seeds, the error for an unknown generator, and the
 * seed commands. It also covers rooms banned for the rest of a run, the three ways ReloadLevel
 * reloads, a second generated level placed at an offset, and category limits. Rooms reduces a
 * layout to each room's name and position, so that two layouts compare by value.
 */
using System.Collections.Generic;
using System.Linq;
using DefaultNamespace.General;
using Magic.Generator;
using Magic.Packages.MagicLoading.Runtime.Data;
using Magic.RoomEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class GenerationTests : World
{
    LevelManager Manager => content.levelManager;

    static List<(string, Vector2)> Rooms(LevelLayout layout)
    {
        return layout.rooms.Select(r => (r.roomDesc.name, r.position)).ToList();
    }

    [Fact]
    public void LoadGraphAndGenerateLoadsAChainWhoseDoorsMeet()
    {
        Run("LoadGraphAndGenerate caves-gen");
        var layout = Manager.currentLevelLayout;
        Assert.Equal(3, layout.rooms.Count);
        Assert.True(layout.rooms[0].isStartRoom);
        Assert.True(layout.rooms[2].isFinishRoom);
        Assert.Equal(2, layout.startToEndCount);
        foreach (var node in layout.rooms)
        {
            // Loaded rooms are looked up by the layout's room name without its _room suffix.
            Assert.Equal(node.position, LoadedRoom(node.roomDesc.name.Replace("_room", "")).CachedPos);
            foreach (var connection in node.connections)
            {
                var other = layout.rooms[connection.otherNodeGraphIndex];
                var back = other.connections[connection.otherRoomDoorIndex];
                // The other room's connection at the given door index points back to this room.
                Assert.Equal(node.graphIndex, back.otherNodeGraphIndex);
                var door = connection.connectingDoor;
                // The doors meet when a step from this door along its orientation lands exactly on
                // the other room's door.
                Assert.Equal(node.position + door.localPosition + door.GetOrientationVector(), other.position + back.connectingDoor.localPosition);
            }
        }

        // The run's banned list holds the layout's room names, lowercased and without _room, in
        // layout order.
        Assert.Equal(Rooms(layout).Select(r => r.Item1.Replace("_room", "").ToLower()), LevelGenerator.Instance.GetRunBannedRooms());
        Assert.Equal(LevelGenerator.Instance.GetSettings.seed, Manager.GetCurrentLevelSeed());
    }

    [Fact]
    public void TheSameInitializedSeedGivesTheSameLayout()
    {
        Run("InitializeSeedValue 42");
        Run("LoadGraphAndGenerate caves-gen");
        var first = Rooms(Manager.currentLevelLayout);
        Run("LoadGraphAndGenerate caves-gen");
        // NotSame shows that a new layout was built, so the equal room lists come from the seed
        // rather than from a kept layout.
        Assert.NotSame(first, Manager.currentLevelLayout);
        Assert.Equal(first, Rooms(Manager.currentLevelLayout));
    }

    [Fact]
    public void AnUnknownGeneratorIsReportedAndNothingIsUnloaded()
    {
        Run("LoadLevelLayout Castle");
        Run("LoadGraphAndGenerate nope");
        Assert.Contains("Couldn't find requested generator in the LevelDatabase. (GUID=nope)", errors);
        // The castle's four rooms and its layout are still there, so the failed request unloaded
        // nothing.
        Assert.Equal(4, RoomHandler.roomList.Count);
        Assert.Same(content.castle, Manager.currentLevelLayout);
    }

    [Fact]
    public void SeedCommandsSetClearAndCopyTheSeed()
    {
        var settings = LevelGenerator.Instance.GetSettings;
        Run("InitializeSeedValue 42", 0);
        Assert.Equal((42, true, 42), (settings.seed, settings.seedValueIsInitialized, settings.DebugSeed));
        Run("AddCurrentSeedToClipboard", 0);
        Assert.Equal("42", GUIUtility.systemCopyBuffer);

        foreach (var line in new[] { "InitializeSeedValue 0", "InitializeSeedValue -3", "InitializeSeedValue x", "InitializeSeedValue" })
        {
            // Each line starts from an initialized seed of 7, so the line itself must clear the
            // flag; zero, a negative number, a non-number and a missing argument all do.
            LevelManager.InitializeSeedValue(7);
            Run(line, 0);
            Assert.False(settings.seedValueIsInitialized);
        }
    }

    [Fact]
    public void RoomsOfARunAreBannedUntilANewRunAndAnImpossibleLevelFails()
    {
        Run("LoadGraphAndGenerate caves-gen");
        var first = Rooms(Manager.currentLevelLayout).Select(r => r.Item1).ToList();
        Run("ReloadLevel");
        var second = Rooms(Manager.currentLevelLayout).Select(r => r.Item1).ToList();
        Assert.Empty(first.Intersect(second));

        // All six caves are used in this run, so no third level can be made.
        Run("ReloadLevel");
        Assert.Contains(errors, e => e.StartsWith("level Loading failed Caves"));
        Assert.Null(Manager.currentLevelLayout);

        // A fresh LoadGraphAndGenerate starts a new run: its level builds again, and only its
        // three rooms are banned.
        Run("LoadGraphAndGenerate caves-gen");
        Assert.Equal(3, Manager.currentLevelLayout.rooms.Count);
        Assert.Equal(3, LevelGenerator.Instance.GetRunBannedRooms().Count);
    }

    [Fact]
    public void ReloadLevelRegeneratesReloadsALayoutOrReloadsTheScenes()
    {
        Run("LoadLevelLayout Castle");
        var hub = LoadedRoom("Hub");
        Run("ReloadLevel");
        Assert.Same(content.castle, Manager.currentLevelLayout);
        // The old Hub instance is destroyed, and the same castle layout is loaded again.
        Assert.False(hub);
        Assert.Equal(4, RoomHandler.roomList.Count);

        Run("InitializeSeedValue 5");
        Run("LoadGraphAndGenerate caves-gen");
        var generated = Manager.currentLevelLayout;
        Run("ReloadLevel");
        Assert.NotSame(generated, Manager.currentLevelLayout);
        Assert.Equal(3, RoomHandler.roomList.Count);

        // Unloading finishes at the end of the frame, hence the Step; clearing the level and the
        // layout leaves ReloadLevel only the loaded scenes to go on.
        LoadScheduler.UnloadAll(null);
        Step();
        LevelGenerator.Instance.level = null;
        Manager.currentLevelLayout = null;
        LoadScheduler.LoadScene(LevelDatabase.GetRoomByName("Tower").GetDescriptor<LevelDescriptor>(), new Vector2(0, 40), null, LoadSceneMode.Additive);
        Step();
        var tower = LoadedRoom("Tower");
        Run("ReloadLevel");
        Assert.False(tower);
        Assert.Equal(new Vector2(0, 40), LoadedRoom("Tower").CachedPos);
    }

    [Fact]
    public void LoadAdditionnalLevelGenGeneratesASecondLevelAtItsOffset()
    {
        Run("LoadLevelLayout Castle");
        var loader = new GameObject("Loader");
        // The loader is inactive while it is configured, so toLoad and position are set before it
        // wakes on SetActive(true).
        loader.SetActive(false);
        var component = loader.AddComponent<LoadAdditionnalLevelGen>();
        component.toLoad = new AssetReferenceLevelGenDescriptor { name = "Caves", Guid = "caves-gen" };
        component.position = new Vector2(200, 0);
        loader.SetActive(true);
        Step();

        var caves = RoomHandler.roomList.Where(r => r.runtimeLayoutIndex == 1).ToList();
        Assert.Equal(3, caves.Count);
        // The second level's rooms carry layout index 1, and its first graph room sits at the
        // requested offset; 4 castle rooms plus 3 give 7.
        Assert.Equal(new Vector2(200, 0), caves.Single(r => r.runtimeIndexInGraph == 0).CachedPos);
        Assert.Same(content.castle, Manager.currentLevelLayout);
        Assert.Equal(7, RoomHandler.roomList.Count);
    }

    [Fact]
    public void CategoriesAreUnlimitedWithoutADescriptorAndLimitedPastTheConfiguredOnes()
    {
        // With no level descriptor set, any category is unlimited; with the caves descriptor, only
        // category 0 of those tested stays unlimited.
        Assert.True(Manager.IsCategoryNoLimit(3));
        LevelGenerator.Instance.level = content.caves;
        Assert.True(Manager.IsCategoryNoLimit(0));
        Assert.False(Manager.IsCategoryNoLimit(1));
        Assert.False(Manager.IsCategoryNoLimit(2));
    }
}
