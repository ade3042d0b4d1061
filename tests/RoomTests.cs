/*
 * Loads single room scenes through LoadScheduler at chosen positions and checks RoomData. The
 * checks cover conversion between cells and world positions, lookups in the space map, ground
 * tiles that reach into a neighbour, door walls opened by DisableDoorWall, and RoomHandler's
 * registration of rooms.
 */
using System.Collections.Generic;
using DefaultNamespace.General;
using Magic.Generator;
using Magic.Packages.MagicLoading.Runtime.Data;
using Magic.RoomEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class RoomTests : World
{
    static RoomData LoadRoomAt(string sceneName, Vector2 position)
    {
        Scene scene = default;
        // With synchronous loading the scene is ready after one Step. The callback keeps the first
        // scene, and its first root object carries the RoomData.
        LoadScheduler.singleton.ForceNextSceneLoadingSynchronous = true;
        LoadScheduler.LoadScene(LevelDatabase.GetRoomByName(sceneName).GetDescriptor<LevelDescriptor>(), position, scenes => scene = scenes[0], LoadSceneMode.Additive);
        Step(1);
        return scene.GetRootGameObjects()[0].GetComponent<RoomData>();
    }

    [Fact]
    public void ConvertsBetweenCellsAndWorldFromTheLoadPosition()
    {
        var room = LoadRoomAt("Hub", new Vector2(10, 0));
        room.tileSize = 2;
        // A scene loaded without the scheduler stays where it was built.
        var vault = SceneManager.LoadScene("Vault", new LoadSceneParameters(LoadSceneMode.Additive));
        Assert.Equal(Vector2.zero, vault.GetRootGameObjects()[0].GetComponent<RoomData>().CachedPos);
        Assert.Equal(new Vector2(10, 0), room.CachedPos);
        Assert.Equal("Hub_RoomData", room.name);
        // With tileSize 2 and the room at (10, 0), cell (2, 3) spans x 14..16 and y 6..8, so its
        // centre is (15, 7) and the anchors pick its corners and edges.
        Assert.Equal(new Vector2(15, 7), room.CellToWorld(new Vector2Int(2, 3)));
        Assert.Equal(new Vector2(14, 6), room.CellToWorld(2, 3, TextAnchor.LowerLeft));
        Assert.Equal(new Vector2(16, 7), room.CellToWorld(2, 3, TextAnchor.MiddleRight));
        Assert.Equal(new Vector2(15, 8), room.CellToWorld(2, 3, TextAnchor.UpperCenter));
        // The two floats act as a pivot inside the cell: (0, 1) is the upper-left corner, (14, 8).
        Assert.Equal(new Vector2(14, 8), room.CellToWorld(2, 3, 0f, 1f));
        // World positions floor to cells: (9 - 10) / 2 = -0.5 gives -1, while (13.9 - 10) / 2 =
        // 1.95 gives 1 and 5.9 / 2 = 2.95 gives 2.
        Assert.Equal(new Vector2Int(-1, 0), room.WorldToCell(new Vector2(9, 0)));
        Assert.Equal(new Vector2Int(1, 2), room.WorldToCell(new Vector2(13.9f, 5.9f)));
        Assert.True(room.IsOutOfRoom(new Vector2(60, 0)));
        Assert.True(room.IsOutOfRoom(new Vector2(9, 0)));

        // The lookup answers -1 while roomSpaceMap is unset and for x = 20, outside the 20-wide
        // map. Otherwise it reads index x + mapSize.x * y.
        Assert.Equal(-1, room.GetSpaceAtCoords(1, 1));
        room.roomSpaceMap = new float[room.mapSize.x * room.mapSize.y];
        room.roomSpaceMap[1 + room.mapSize.x] = 4;
        Assert.Equal(4, room.GetSpaceAtCoords(1, 1));
        Assert.Equal(-1, room.GetSpaceAtCoords(20, 1));
    }

    [Fact]
    public void GroundTilesReachIntoNeighboursAndFallBackToOutTile()
    {
        var hub = LoadRoomAt("Hub", Vector2.zero);
        var hall = LoadRoomAt("Hall", new Vector2(20, 0));
        hub.neighbors = new List<RoomData> { hall };
        hub.closeRooms = new List<RoomData>();

        // Hub is 20 wide, so x = 26 is read from hall at 26 - 20 = 6.
        Assert.Equal(TileType.OneWay, hub.GetGroundTileAtCoords(26, 3).type);
        hub.SetGroundTileAtCoords(23, 4, TileType.TemporaryGround);
        Assert.Equal(TileType.TemporaryGround, TileAt(hall, 3, 4));
        Assert.Same(hall.groundTileMap[3 + 20 * 4], hub.GetGroundTileAtCoords(23, 4, out RoomData linked, out int x, out int y, false));
        Assert.Equal((hall, 3, 4), (linked, x, y));
        // The check finds hall when its last argument is false. With the default it fails, since
        // closeRooms is empty.
        Assert.True(hub.HasCloseRoomInThisCoord(23, 4, out _, out _, out _, false));
        Assert.False(hub.HasCloseRoomInThisCoord(23, 4, out _, out _, out _));

        var outside = hub.GetGroundTileAtCoords(-5, 0, out bool isDefault);
        Assert.True(isDefault);
        // Changing the returned default tile leaves OutTile's type at Ground.
        outside.type = TileType.None;
        Assert.Equal(TileType.Ground, hub.OutTile.type);
        hub.SetGroundTileAtCoords(-5, 0, TileType.None);
        Assert.Contains("trying to edit invalid tile coord", errors);
        // Hall sits 20 units right of hub, so hub's cell (0, 0) is x = -20 in hall's cells.
        Assert.Equal(new Vector2Int(-20, 0), RoomData.TranslateCoordFromOneRoomToAnother(0, 0, hub, hall));
    }

    [Fact]
    public void DisableDoorWallOpensTheDoorCells()
    {
        var hub = LoadRoomAt("Hub", Vector2.zero);
        var right = hub.doorList[1];
        // The right door covers cells (19, 5) and (19, 6), which become None, while (19, 7) stays
        // Ground.
        hub.DisableDoorWall(right);
        Assert.False(right.doorObj.activeSelf);
        Assert.Equal(TileType.None, TileAt(hub, 19, 5));
        Assert.Equal(TileType.None, TileAt(hub, 19, 6));
        Assert.Equal(TileType.Ground, TileAt(hub, 19, 7));

        // A OneWay door stays OneWay.
        var left = hub.doorList[0];
        // The flat index x + 20 * y points at the left door cells (0, 5) and (0, 6).
        hub.groundTileMap[20 * 5].type = hub.groundTileMap[20 * 6].type = TileType.OneWay;
        hub.DisableDoorWall(left);
        Assert.Equal(TileType.OneWay, TileAt(hub, 0, 6));

        // New doors clear the Door flag of the listed cells only.
        hub.useNewDoors = true;
        hub.groundTileMap[8 + 20 * 11].type = TileType.Ground | TileType.Door;
        // With useNewDoors, only the door's listed cells (9, 11) and (10, 11) lose the Door flag.
        // Cell (8, 11), set by hand, keeps it.
        hub.DisableDoorWall(hub.doorList[2]);
        Assert.Equal(TileType.Ground, TileAt(hub, 9, 11));
        Assert.Equal(TileType.Ground, TileAt(hub, 10, 11));
        Assert.Equal(TileType.Ground | TileType.Door, TileAt(hub, 8, 11));
    }

    [Fact]
    public void RoomHandlerRegistersRoomsOnAwakeAndDropsThemOnDestroy()
    {
        var hub = LoadRoomAt("Hub", new Vector2(0, 12));
        // Hub at (0, 12) contains the point (20, 24), its far corner, but not (20.1, 24).
        Assert.Same(hub, RoomHandler.GetRoomFromPosition(new Vector2(20, 24)));
        Assert.Null(RoomHandler.GetRoomFromPosition(new Vector2(20.1f, 24)));
        Assert.Same(hub, RoomHandler.GetRoomFromPosition(new Vector2(3, 13), hub));

        var keeper = new GameObject("Keeper").AddComponent<SetRoomAsNotUnloadable>();
        keeper.transform.position = new Vector3(5, 15, 0);
        Assert.True(hub.canBeUnloadedWithDistance);
        Step(1);
        // The keeper's mark reaches the room only after a frame.
        Assert.False(hub.canBeUnloadedWithDistance);

        LoadScheduler.UnloadAll(null);
        Step(1);
        Assert.Empty(RoomHandler.roomList);
        // Once destroyed, a Unity object converts to false.
        Assert.False(hub);
    }
}
