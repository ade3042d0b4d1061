/*
 * Tests saving and loading a run through slot 0, a slot with no level manager, and going back to
 * the main menu. Each test starts from the fresh world that World sets up, and runs frames through
 * Run and Step.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using DefaultNamespace.General;
using Magic.Generator;
using Magic.RoomEditor;
using MagicLibrary;
using UnityEngine;
using Xunit;

public class SaveTests : World
{
    /// <summary>
    /// Reads the slot from SaveManager on every access, so a value read before a Load can be
    /// compared with the one read after it.
    /// </summary>
    static BasicRoomEditorSlotData CurrentSlot => ((MultiSlotSavedData)SaveManager.GetAllSavedData()).GetCurrentSlotData<BasicRoomEditorSlotData>();

    [Fact]
    public void SavingWritesTheRunAndLoadingHandsItBack()
    {
        Run("LoadGraphAndGenerate caves-gen");
        var layout = content.levelManager.currentLevelLayout;
        // Putting the player inside room 1 and stepping frames makes that room visited, so the
        // saved indexes become [0,1].
        content.player.position = (Vector3)(layout.rooms[1].position + new Vector2(3, 3));
        Step();
        // Copied so that the expected list keeps its contents when the generator's list is
        // replaced below.
        var banned = new List<string>(LevelGenerator.Instance.GetRunBannedRooms());

        SaveManager.Save<BasicRoomEditorSlotData>();
        var written = JsonDocument.Parse(File.ReadAllText(SaveManager.GetSlotPath(0))).RootElement.GetProperty("levelManagerSaveData");
        Assert.Equal("Caves", written.GetProperty("currentLevel").GetString());
        Assert.Equal("[0,1]", written.GetProperty("visitedRoomIndexes").GetRawText());
        Assert.Equal(banned.Count, written.GetProperty("save_runBannedRoomGUIDs").GetArrayLength());

        var before = CurrentSlot;
        // The generator's list is emptied before loading, so the final check passes only if
        // loading puts the saved GUIDs back.
        LevelGenerator.Instance.SetRunBannedRooms(new List<string>());
        SaveManager.Load<BasicRoomEditorSlotData>();
        Assert.NotSame(before, CurrentSlot);
        Assert.Equal(new List<int> { 0, 1 }, CurrentSlot.levelManagerSaveData.visitedRoomIndexes);
        Assert.Equal(banned, LevelGenerator.Instance.GetRunBannedRooms());

        // A slot from an older save, with no banned list, loads with an empty one.
        File.WriteAllText(SaveManager.GetSlotPath(0), "{\"levelManagerSaveData\":{\"currentLevel\":\"Caves\",\"visitedRoomIndexes\":[2]}}");
        SaveManager.Load<BasicRoomEditorSlotData>();
        Assert.Empty(LevelGenerator.Instance.GetRunBannedRooms());
    }

    [Fact]
    public void WithoutALevelManagerTheSlotAppliesAndFillsNothing()
    {
        // DestroyImmediate removes the manager at once rather than at the end of the frame, so the
        // slot calls that follow find no manager.
        Object.DestroyImmediate(content.levelManager.gameObject);
        var slot = new BasicRoomEditorSlotData();
        slot.FillDatas();
        slot.ApplyDatas();
        slot.OnBeforeSave();
        Assert.Null(slot.levelManagerSaveData);
    }

    [Fact]
    public void GoBackToMainMenuUnloadsEverythingThenLoadsTheMenu()
    {
        Run("LoadLevelLayout Castle");
        var events = new List<string>();
        // Records how many rooms are still loaded when the event fires, so "back 0" shows that
        // every room was unloaded before the menu callback ran.
        content.levelManager.onGoBackMainMenu += () => events.Add("back " + RoomHandler.roomList.Count);
        content.levelManager.GoBackToMainMenu(scenes => events.Add("menu " + scenes[0].name + " " + scenes[0].GetRootGameObjects()[0].name));
        Step();
        Assert.Equal(new[] { "back 0", "menu MainMenu MainMenu" }, events);
    }
}
