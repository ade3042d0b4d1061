/*
 * Runs the game from standard input. Main builds the content, then reads lines one at a time. Each
 * line that is not empty or a comment is echoed, and Run dispatches it on its first word and
 * returns how many frames to step. After stepping, PrintChanges builds three state lines and
 * prints only those that differ from the previous call's. The static content and lastState are
 * shared by all three methods.
 */
using System;
using System.Linq;
using System.Reflection;
using DefaultNamespace.General;
using Magic.RoomEditor;
using MagicLibrary;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Plays the engine: builds the content, then reads typed lines. A console command goes to the
/// CUDLR console; the host lines below stand for the player and the game's menus. After each line
/// it runs frames and prints what changed. A line that throws is logged as an error, as the engine
/// logs a script's exception, and the next line is read.
/// </summary>
public static class Program
{
    /// <summary>
    /// This many frames are run after each line, unless a step line gives another count.
    /// </summary>
    const int FramesPerLine = 10;

    static GameContent content;
    /// <summary>
    /// Every built state line has non-empty text, so the first PrintChanges call prints all three.
    /// </summary>
    static string[] lastState = { "", "", "" };

    public static void Main()
    {
        content = GameContent.Build();
        Console.WriteLine("Started. Console commands: LoadLevelLayout <name>, LoadGraphAndGenerate <guid>, InitializeSeedValue <n>, AddCurrentSeedToClipboard, ReloadLevel.");
        Console.WriteLine("Host lines: move <x> <y>, step <frames>, map mini|full|teleport|none, axis <name> <value>, teleport, open, save, load, menu.");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }

            Console.WriteLine("> " + line);
            // The default stays in place when Run throws, so a failing line still advances ten
            // frames.
            var frames = FramesPerLine;
            try
            {
                // RemoveEmptyEntries drops the gaps left by repeated spaces. The line is non-empty
                // after Trim, so words[0] always exists.
                frames = Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            EngineHost.Step(frames);
            PrintChanges();
        }
    }

    static int Run(string[] words)
    {
        var map = content.miniMap;
        switch (words[0])
        {
            case "step":
                // "step 30" runs 30 frames in place of the default. A missing count throws, is
                // logged, and ten frames run instead.
                return int.Parse(words[1]);
            case "move":
                content.player.position = new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0);
                break;
            case "axis":
                EngineHost.SetAxis(words[1], float.Parse(words[2]));
                break;
            // The case guards are tried in order. "map none", or any other second word, reaches
            // the plain case and hides the map. A bare "map" throws on words[1] and is logged as
            // an error.
            case "map" when words[1] == "mini":
                map.SetDisplayToMiniMap();
                break;
            case "map" when words[1] == "full":
                map.SetDisplayToFullMap();
                break;
            case "map" when words[1] == "teleport":
                map.SetDisplayToTeleportMap();
                break;
            case "map":
                map.SetDisplayToNoMap();
                break;
            case "teleport":
                // The teleport menu: the selected teleporter icon, or any, is chosen.
                if (EventSystem.current.currentSelectedGameObject == null)
                {
                    map.SelectAnyTeleporter();
                }

                // The selection is read again because SelectAnyTeleporter may have set it.
                var selected = EventSystem.current.currentSelectedGameObject;
                if (selected == null)
                {
                    Console.WriteLine("no teleporter on the map");
                    break;
                }

                selected.GetComponentInChildren<BasicMapIcon>().TeleportPlayerToOwner();
                break;
            case "open":
                // The player breaks the secret walls of their room: each linked secret door opens.
                foreach (var door in content.levelManager.CurrentPlayerRoom.doorList)
                {
                    // Unity's bool check treats a missing or destroyed object as null. A secret
                    // door with no otherRoom is not linked and is skipped.
                    var secret = door.secretRoomGpe ? door.secretRoomGpe.GetComponent<SecretDoor>() : null;
                    if (secret != null && secret.otherRoom != null)
                    {
                        secret.Open();
                        Console.WriteLine("opened " + secret.room.gameObject.scene.name + " wall off " + !secret.door.doorObj.activeSelf + ", "
                            + secret.otherRoom.gameObject.scene.name + " wall off " + !secret.otherDoor.doorObj.activeSelf);
                    }
                }

                break;
            case "save":
                SaveManager.Save<BasicRoomEditorSlotData>();
                // After saving, the raw contents of slot 0's file are printed.
                Console.WriteLine("saved " + SaveManager.GetSlotPath(0) + ": " + System.IO.File.ReadAllText(SaveManager.GetSlotPath(0)));
                break;
            case "load":
                SaveManager.Load<BasicRoomEditorSlotData>();
                Console.WriteLine("loaded; banned rooms: " + string.Join(",", Magic.Generator.LevelGenerator.Instance.GetRunBannedRooms()));
                break;
            case "menu":
                content.levelManager.GoBackToMainMenu(scenes => Console.WriteLine("main menu loaded: " + scenes[0].name));
                break;
            default:
                // Any other first word is handed to CUDLR, with the words rejoined by single
                // spaces.
                CUDLR.Console.Run(string.Join(" ", words));
                break;
        }

        return FramesPerLine;
    }

    static void PrintChanges()
    {
        // Each loaded room is shown as scene name, then "@", then its CachedPos.
        var rooms = RoomHandler.roomList.Select(r => r.gameObject.scene.name + "@" + r.CachedPos).ToList();
        var manager = content.levelManager;
        var map = content.miniMap;
        var mapImage = map.mapImage.GetComponent<UnityEngine.UI.RawImage>();
        // mapMode and zoom are private fields declared on MiniMap, so they are read by reflection.
        // If either field were renamed, GetField would return null and GetValue would throw.
        var mode = typeof(MiniMap).GetField("mapMode", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(map);
        var zoom = typeof(MiniMap).GetField("zoom", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(map);
        var icons = map.mapImage.transform.childCount;
        var state = new[]
        {
            "rooms loaded: " + (rooms.Count == 0 ? "none" : string.Join(", ", rooms)),
            "player at " + (Vector2)content.player.position + " in " + (manager.CurrentPlayerRoom ? manager.CurrentPlayerRoom.gameObject.scene.name : "no room"),
            "map: " + mode + ", zoom " + zoom + ", texture " + (mapImage.texture ? mapImage.texture.width + "x" + mapImage.texture.height : "none") + ", icons " + icons
        };
        for (int i = 0; i < state.Length; i++)
        {
            if (state[i] != lastState[i])
            {
                Console.WriteLine(state[i]);
            }
        }

        // The new state is kept so the next call compares against it.
        lastState = state;
    }
}
