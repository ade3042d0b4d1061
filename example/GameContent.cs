/*
 * Builds the game's content in code instead of loading it from files. Build resets the engine host
 * and runs BuildAssets, which creates a level and a room descriptor for each room spec, registers
 * a scene builder for each room, and assembles the Castle layout graph and the Caves generator.
 * Build then registers and requests the Boot scene and steps the engine once. BuildBoot fills this
 * instance's levelManager, miniMap and player fields, so those stay null until the Boot scene has
 * been built. Room scenes are built by BuildRoom only when the engine loads a scene of that name.
 */
using System.Collections.Generic;
using DefaultNamespace.General;
using Magic.Generator;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Data;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.RoomEditor;
using Magic.SceneManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The content Unity would load from files, built in code: the boot scene (level manager, minimap
/// UI, scheduler, loader, player), the room scenes with their tiles and doors, the level database
/// with a hand-made layout ("Castle") and a generator ("caves-gen"), and a main-menu scene.
/// </summary>
public class GameContent
{
    /// <summary>
    /// One room's data, used both for its descriptors and for its scene. The name is also the scene
    /// name and, lowercased, the room's Guid. The teleporter flag is read only by the onRoomLoaded
    /// handler in BuildBoot.
    /// </summary>
    public class RoomSpec
    {
        public string name;
        public Vector2Int size;
        public DoorData[] doors;
        public bool teleporter;
    }

    /// <summary>
    /// The door's localPosition is its first tile cell, and size is how many cells it spans.
    /// BuildRoom extends Up and Down doors along x, and Left and Right doors along y. For example,
    /// an Up door at (9,11) with size 2 covers the cells (9,11) and (10,11).
    /// </summary>
    public static DoorData MakeDoor(Door.Orientation orientation, int x, int y, int size = 2)
    {
        return new DoorData { orientation = orientation, localPosition = new Vector2(x, y), size = size };
    }

    /// <summary>
    /// All four rooms are 20x12, so their doors sit on x 0 or 19, or on y 0 or 11. Connect in
    /// BuildAssets picks doors from this array by room and door index. Reordering either array
    /// changes which doors are linked.
    /// </summary>
    public static readonly RoomSpec[] CastleRooms =
    {
        new RoomSpec { name = "Hub", size = new Vector2Int(20, 12), doors = new[] { MakeDoor(Door.Orientation.Left, 0, 5), MakeDoor(Door.Orientation.Right, 19, 5), MakeDoor(Door.Orientation.Up, 9, 11) } },
        new RoomSpec { name = "Hall", size = new Vector2Int(20, 12), doors = new[] { MakeDoor(Door.Orientation.Left, 0, 5), MakeDoor(Door.Orientation.Down, 4, 0) }, teleporter = true },
        new RoomSpec { name = "Tower", size = new Vector2Int(20, 12), doors = new[] { MakeDoor(Door.Orientation.Down, 9, 0) }, teleporter = true },
        new RoomSpec { name = "Vault", size = new Vector2Int(20, 12), doors = new[] { MakeDoor(Door.Orientation.Right, 19, 5) } },
    };

    /// <summary>
    /// Each name becomes a 16x10 room with one door on each side. These rooms are used only through
    /// the caves generator, not the Castle layout.
    /// </summary>
    public static readonly string[] CaveNames = { "CaveA", "CaveB", "CaveC", "CaveD", "CaveE", "CaveF" };

    /// <summary>
    /// These are set by BuildAssets and BuildBoot and read by the host program. levelManager,
    /// miniMap and player are null until the Boot scene is built.
    /// </summary>
    public LevelDatabase database;
    public LevelLayout castle;
    public LevelGenerationDescriptor caves;
    public MagicAsset teleporter;
    public BasicLevelManager levelManager;
    public BasicMiniMap miniMap;
    public Transform player;

    /// <summary>
    /// Clears the world, builds the assets, registers the scenes and loads the boot scene.
    /// </summary>
    public static GameContent Build()
    {
        EngineHost.Reset();
        var content = new GameContent();
        content.BuildAssets();
        // The method group is bound to this instance, so building the Boot scene fills this
        // content's fields.
        EngineHost.RegisterScene("Boot", content.BuildBoot);
        // The main menu is only an empty root object. BasicLevelManager.mainMenu reaches it
        // through the SceneGuid "MainMenu".
        EngineHost.RegisterScene("MainMenu", () => new GameObject("MainMenu"));
        SceneManager.LoadScene("Boot", new LoadSceneParameters(LoadSceneMode.Single));
        EngineHost.Step();
        return content;
    }

    private void BuildAssets()
    {
        database = ScriptableObject.CreateInstance<LevelDatabase>();
        // The list is a copy, so the caves are appended without changing the static CastleRooms
        // array.
        var specs = new List<RoomSpec>(CastleRooms);
        foreach (var cave in CaveNames)
        {
            // The cave doors cover left (0,4)-(0,5), right (15,4)-(15,5), up (7,9)-(8,9) and down
            // (7,0)-(8,0).
            specs.Add(new RoomSpec
            {
                name = cave, size = new Vector2Int(16, 10),
                doors = new[] { MakeDoor(Door.Orientation.Left, 0, 4), MakeDoor(Door.Orientation.Right, 15, 4), MakeDoor(Door.Orientation.Up, 7, 9), MakeDoor(Door.Orientation.Down, 7, 0) }
            });
        }

        // These are keyed by room name so the layout and the generator can look descriptors up by
        // name. A duplicate name would overwrite the earlier entry.
        var descriptors = new Dictionary<string, RoomDescriptor>();
        foreach (var spec in specs)
        {
            var level = ScriptableObject.CreateInstance<LevelDescriptor>();
            level.name = spec.name;
            var room = ScriptableObject.CreateInstance<RoomDescriptor>();
            room.name = spec.name + "_room";
            room.roomSize = spec.size;
            room.doors.AddRange(spec.doors);
            descriptors[spec.name] = room;
            // The level descriptor's name equals the spec name. LoadScheduler loads a level by
            // level.name, which is the scene registered just below. The Guid is the lowercased
            // name, for example "Hub" gives "hub".
            database.rooms.Add(new Room { Name = spec.name, Guid = spec.name.ToLower(), descriptors = { level, room } });
            // Each lambda captures this iteration's spec.
            var roomSpec = spec;
            EngineHost.RegisterScene(spec.name, () => BuildRoom(roomSpec));
        }

        castle = ScriptableObject.CreateInstance<LevelLayout>();
        castle.name = "Castle";
        // The offsets match the 20x12 room size: Hall at x 20 sits right of Hub, Tower at y 12
        // sits above it, and Vault at x -20 sits to its left. AddNode gives these nodes graph
        // indices 0 to 3 in the order they are added.
        var hub = AddNode(castle, descriptors["Hub"], 0, 0, 0);
        var hall = AddNode(castle, descriptors["Hall"], 20, 0, 1);
        var tower = AddNode(castle, descriptors["Tower"], 0, 12, 2);
        var vault = AddNode(castle, descriptors["Vault"], -20, 0, 3);
        hub.isStartRoom = true;
        hall.isFinishRoom = true;
        vault.isSecret = true;
        // Hub's right door (19,5) meets Hall's left door (0,5). Hub's up door (9,11) meets Tower's
        // down door (9,0). Hub's left door (0,5) meets Vault's right door (19,5).
        Connect(hub, CastleRooms[0].doors[1], hall, CastleRooms[1].doors[0]);
        Connect(hub, CastleRooms[0].doors[2], tower, CastleRooms[2].doors[0]);
        Connect(hub, CastleRooms[0].doors[0], vault, CastleRooms[3].doors[0]);
        database.layouts.Add(new LevelDatabase.AssetEntry { Name = "Castle", Guid = "castle-layout", asset = castle });

        caves = ScriptableObject.CreateInstance<LevelGenerationDescriptor>();
        caves.name = "Caves";
        caves.roomCount = 3;
        foreach (var cave in CaveNames)
        {
            caves.rooms.Add(descriptors[cave]);
        }

        // Two spawn category amounts are added: the first has no limit and the second is limited.
        // Their other fields keep their defaults.
        caves.spawnCategoryAmounts.Add(new LevelGenerationDescriptor.SpawnCategoryAmount { noLimit = true });
        caves.spawnCategoryAmounts.Add(new LevelGenerationDescriptor.SpawnCategoryAmount { noLimit = false });
        // "caves-gen" is the guid the LoadGraphAndGenerate console command is given in the host's
        // help text.
        database.generators.Add(new Generator { Name = "Caves", Guid = "caves-gen", asset = caves });
    }

    /// <summary>
    /// graphIndex is the node's index in layout.rooms, read before the node is added, so the first
    /// node gets 0. Connect relies on these indices.
    /// </summary>
    public static RoomNode AddNode(LevelLayout layout, RoomDescriptor room, float x, float y, int category)
    {
        var node = new RoomNode { roomDesc = room, position = new Vector2(x, y), graphIndex = layout.rooms.Count, roomCategory = category };
        layout.rooms.Add(node);
        return node;
    }

    /// <summary>
    /// Each side's otherRoomDoorIndex is the index of the matching entry in the other node's
    /// connection list. For a, it is b's count before b's entry is added. For b, it is a's count
    /// minus one, because a's entry was just added. Example: linking Vault, Hub has two connections
    /// and Vault none, so Hub's entry points at 0 and Vault's entry points at 2. Swapping the two
    /// Add calls would break this pairing.
    /// </summary>
    public static void Connect(RoomNode a, DoorData doorA, RoomNode b, DoorData doorB)
    {
        a.connections.Add(new RoomNode.RoomConnection { connectingDoor = doorA, myNodeGraphIndex = a.graphIndex, otherNodeGraphIndex = b.graphIndex, otherRoomDoorIndex = b.connections.Count });
        b.connections.Add(new RoomNode.RoomConnection { connectingDoor = doorB, myNodeGraphIndex = b.graphIndex, otherNodeGraphIndex = a.graphIndex, otherRoomDoorIndex = a.connections.Count - 1 });
    }

    /// <summary>
    /// A room scene: walls of Ground round the edge, Door cells in the doorways, a OneWay ledge,
    /// and for each door its wall object, an object standing in the doorway and a hidden secret door.
    /// </summary>
    public static void BuildRoom(RoomSpec spec)
    {
        var root = new GameObject("Room");
        var room = root.AddComponent<RoomData>();
        room.mapSize = spec.size;
        room.tileSize = 1;
        // The tiles are stored row by row at index x + width * y. A 20x12 room has 240 cells, and
        // cell (19,5) is at index 119.
        room.groundTileMap = new TileData[spec.size.x * spec.size.y];
        for (int x = 0; x < spec.size.x; x++)
        {
            for (int y = 0; y < spec.size.y; y++)
            {
                bool edge = x == 0 || y == 0 || x == spec.size.x - 1 || y == spec.size.y - 1;
                // The ledge is four OneWay cells at y 3, x 6 to 9. Edge cells are checked first,
                // so a cell that is both stays Ground.
                bool ledge = y == 3 && x >= 6 && x < 10;
                room.groundTileMap[x + spec.size.x * y] = new TileData { type = edge ? TileType.Ground : ledge ? TileType.OneWay : TileType.None };
            }
        }

        room.doorList = new List<RoomData.DoorDataAndPrefab>();
        foreach (var door in spec.doors)
        {
            var entry = new RoomData.DoorDataAndPrefab { doorData = door, tileIdList = new List<int>(), gpeInDoor = new List<GameObject>() };
            for (int i = 0; i < door.size; i++)
            {
                // Up and Down doors lie in the top or bottom wall and span along x; Left and Right
                // doors span along y. A door that runs past the map's edge would index outside
                // groundTileMap.
                bool alongX = door.orientation == Door.Orientation.Up || door.orientation == Door.Orientation.Down;
                int x = (int)door.localPosition.x + (alongX ? i : 0);
                int y = (int)door.localPosition.y + (alongX ? 0 : i);
                // Door cells keep Ground and add Door as combined flags. The same cell index is
                // recorded in the door's tileIdList.
                room.groundTileMap[x + spec.size.x * y].type = TileType.Ground | TileType.Door;
                entry.tileIdList.Add(x + spec.size.x * y);
            }

            // The wall, the blocker and the secret door are all placed at the door's localPosition
            // under the Room root.
            entry.doorObj = Child(root, "DoorWall " + door.orientation, door.localPosition);
            var blocker = Child(root, "DoorBlock " + door.orientation, door.localPosition);
            blocker.AddComponent<DoorwayObject>();
            entry.gpeInDoor.Add(blocker);
            entry.secretRoomGpe = Child(root, "SecretDoor " + door.orientation, door.localPosition);
            entry.secretRoomGpe.AddComponent<SecretDoor>();
            room.doorList.Add(entry);
        }
    }

    private static GameObject Child(GameObject parent, string name, Vector2 localPosition)
    {
        var child = new GameObject(name);
        // Passing false keeps local values, so the localPosition set next is relative to the
        // parent.
        child.transform.SetParent(parent.transform, false);
        child.transform.localPosition = localPosition;
        return child;
    }

    private static RectTransform UiChild(Transform parent, string name)
    {
        var child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent, false);
        return (RectTransform)child.transform;
    }

    /// <summary>
    /// The boot scene: managers, the player, the minimap's UI and the map icon prefabs.
    /// </summary>
    private void BuildBoot()
    {
        var managers = new GameObject("Managers");
        managers.AddComponent<LoadScheduler>();
        managers.AddComponent<MagicLibCoroutineHandler>();
        managers.AddComponent<ResourceLoader>();
        managers.AddComponent<EventSystem>();

        player = new GameObject("Player").transform;
        player.position = new Vector3(5, 3, 0);

        levelManager = managers.AddComponent<BasicLevelManager>();
        levelManager.player = player;
        // "MainMenu" matches the scene registered in Build.
        levelManager.mainMenu = new SceneReference { SceneGuid = "MainMenu" };

        var canvas = new GameObject("Canvas", typeof(RectTransform));
        miniMap = canvas.AddComponent<BasicMiniMap>();
        miniMap.player = player;
        miniMap.mainGroup = canvas.AddComponent<CanvasGroup>();
        miniMap.minimapHolder = UiChild(canvas.transform, "MinimapHolder");
        miniMap.miniMapGroup = miniMap.minimapHolder.gameObject.AddComponent<CanvasGroup>();
        miniMap.fullMapHolder = UiChild(canvas.transform, "FullMapHolder");
        miniMap.fullMapHolder.sizeDelta = new Vector2(800, 600);
        miniMap.fullMapGroup = miniMap.fullMapHolder.gameObject.AddComponent<CanvasGroup>();
        miniMap.mapParent = UiChild(miniMap.minimapHolder, "MapParent");
        miniMap.mapBackground = UiChild(miniMap.mapParent, "MapBackground").gameObject;
        miniMap.mapImage = UiChild(miniMap.mapParent, "MapImage").gameObject;
        miniMap.mapMask = UiChild(miniMap.mapParent, "MapMask").gameObject;
        // Each of the three map layers gets a RawImage. The host program reads the texture from
        // mapImage's RawImage.
        foreach (var layer in new[] { miniMap.mapBackground, miniMap.mapImage, miniMap.mapMask })
        {
            layer.AddComponent<RawImage>();
        }

        miniMap.playerMarker = UiChild(miniMap.minimapHolder, "PlayerMarker");
        miniMap.maskBrushShader = Shader.Find("Map/MaskBrush");
        miniMap.maskShader = Shader.Find("Map/Mask");
        miniMap.mapImageShader = Shader.Find("Map/Image");
        miniMap.oneWayColor = new Color32(200, 200, 255, 255);
        miniMap.miniMapZoom = 2;
        miniMap.fullMapZoom = 4;
        miniMap.fogRadius = 6;
        miniMap.fogEdgeFadeSize = 2;

        // The icon sprite is an 8x8 texture covering the whole rect, pivoted at its corner.
        var iconSprite = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero);
        // The icon prefab is tagged "TPIcon" and switched off below, so it serves only as a
        // template.
        var iconPrefab = new GameObject("TeleporterIcon", typeof(RectTransform)) { tag = "TPIcon" };
        iconPrefab.AddComponent<BasicMapIcon>();
        UiChild(iconPrefab.transform, "Frame").gameObject.AddComponent<Image>();
        iconPrefab.SetActive(false);

        var teleporterPrefab = new GameObject("Teleporter");
        teleporterPrefab.transform.localPosition = new Vector3(12, 2, 0);
        var owner = teleporterPrefab.AddComponent<MapIconOwner>();
        owner.icon = iconSprite;
        owner.mapIcon = new MagicAsset { prefab = iconPrefab };
        // The teleporter stays inactive as a template; copies come from PoolManager.Instantiate in
        // the handler below.
        teleporterPrefab.SetActive(false);
        teleporter = new MagicAsset { prefab = teleporterPrefab };

        // Stands in for the game's spawners, which are not part of these scripts: a room that has a
        // teleporter gets one from the pool once it is loaded and placed.
        levelManager.onRoomLoaded += room =>
        {
            // The room is matched by its scene name against CastleRooms, so only Hall and Tower
            // get a teleporter, and caves never do.
            if (System.Array.Exists(CastleRooms, r => r.teleporter && r.name == room.gameObject.scene.name))
            {
                PoolManager.Instantiate(teleporter, room.transform);
            }
        };
    }
}
