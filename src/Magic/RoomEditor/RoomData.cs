/*
 * Holds one baked room's grid of ground tiles and answers cell and world queries on it. Cells are
 * stored row-major at index x + mapSize.x * y, with cell (0,0) at CachedPos, which InitPos copies
 * from the transform during Awake; every conversion and bounds test here depends on that cached
 * origin and on tileSize. Reads outside the grid fall through to the first room in neighbors or
 * closeRooms that covers the cell, else to a shared Ground tile, while writes outside go only to
 * neighbors. Door methods toggle the objects inside a door and free the cells it covers.
 */
using DefaultNamespace.General;
using Magic.Generator;
using Magic.Helpers;
using Magic.Visual;
using MapData;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
namespace Magic.RoomEditor
{
    public class RoomData : SerializedMonoBehaviour, IOverridesSerializationFormat
    {
        #region UIThings
        /// <summary>
        /// Links a door's data to its scene objects and to the grid cells it covers.
        /// </summary>
        [Serializable]
        public class DoorDataAndPrefab
        {
            public DoorData doorData;
            public GameObject doorObj;
            public GameObject secretRoomGpe;
            /// <summary>
            /// Row-major indices into this room's grid; DisableDoorWall decodes each as x = id %
            /// mapSize.x and y = id / mapSize.x, so with mapSize.x 20 the id 45 is cell (5,2).
            /// </summary>
            public List<int> tileIdList;
            /// <summary>
            /// Each entry needs a component implementing IDoorDisable, since the enable and disable
            /// methods call it on every entry.
            /// </summary>
            public List<GameObject> gpeInDoor;

            public Vector2 GetOrientationVector()
            {
                return doorData.GetOrientationVector();
            }
        }
        #endregion

        #region  LevelLayout
        /// <summary>
        /// Set by InitPos; RoomHandler.IsInThisRoom treats the room as absent while this is false.
        /// </summary>
        public bool isInit { get; set; }
        public int runtimeIndexInGraph { get; set; }
        public int runtimeLayoutIndex { get; set; }

        public Transform CachedTrans { get; set; }
        /// <summary>
        /// World position of the lower-left corner of cell (0,0), copied from the transform by
        /// InitPos and not refreshed if the transform moves later.
        /// </summary>
        public Vector2 CachedPos { get; set; }
        public LevelLayout LevelLayout { get; set; }
        public LevelDescriptor LevelDescriptor { get; set; }
        #endregion

        #region DataInBakedScene
        public List<DoorDataAndPrefab> doorList;
        public Vector2Int mapSize;
        public float tileSize;
        /// <summary>
        /// Holds mapSize.x * mapSize.y entries; a slot can be null until SetGroundTileAtCoords
        /// fills it, and the getters return it as is.
        /// </summary>
        public TileData[] groundTileMap;
        /// <summary>
        /// Same indexing as groundTileMap; GetSpaceAtCoords returns -1 when this is null or empty.
        /// </summary>
        public float[] roomSpaceMap;

        public PatternRoomData patternData;

        public PatternRoomData.PatternInstanceList[] nearPatternPerCell;

        public int distanceToFinishRoom { get; set; } = 100;
        public MeshRenderer gridNanoRenderer;
        #endregion

        public bool canBeUnloadedWithDistance { get; set; } = true;

        #region AdjacentRooms
        public List<RoomData> neighbors;
        public List<RoomData> closeRooms;

        /// <summary>
        /// Midpoint of the room's area: with CachedPos (10,0), mapSize (20,10) and tileSize 1 it is
        /// (20,5).
        /// </summary>
        public Vector2 Center => CachedPos + (Vector2) mapSize * tileSize * 0.5f;

        [FormerlySerializedAs("roomType"), RoomType()] public int roomCategory;
        /// <summary>
        /// Single instance handed out for every cell that no room covers, so all such reads share
        /// it.
        /// </summary>
        private TileData outTile=new TileData(){type=TileType.Ground};

        public TileData OutTile
        {
            // The type is forced back to Ground on each read, so a change made by a caller, or an
            // instance passed to the setter with another type, never shows in a later read.
            get
            {
                outTile.type = TileType.Ground;
                return outTile;
            }

            set { outTile = value;}
        }

        [HideInInspector] public bool useNewDoors = false;
        #endregion

        public List<AnimatedMaterialList.AnimatedMaterials> AnimatedMatarials;

        /// <summary>
        /// Static, so handlers stay subscribed across every room; Awake invokes it before InitPos
        /// has set CachedPos and isInit.
        /// </summary>
        public static Action<RoomData> OnRoomDataAwake;

        public Vector2 lastPlayerPosInMe;

        /// <summary>
        /// Returns Binary whatever isPlayer is, so the Odin serializer uses the binary format both
        /// in the editor and in builds.
        /// </summary>
        public DataFormat GetFormatToSerializeAs(bool isPlayer)
        {
            return DataFormat.Binary;
        }
        
        #region UnityMethods
        
        /// <summary>
        /// Registers first so the room is listed even while isInit is false; InitPos runs last,
        /// after patternData.Init and the root-object move for this scene.
        /// </summary>
        private void Awake()
        {
            RoomHandler.roomList.AddUniqueList(this);
            if (OnRoomDataAwake != null) OnRoomDataAwake.Invoke(this);
            if (patternData)
            {
                patternData.Init();
            }

            LoadScheduler.singleton.MoveAllRootObject(gameObject.scene);
            InitPos();

        }

        /// <summary>
        /// Public so the cached origin can be refreshed later; assigning name on a component and on
        /// its GameObject sets the same GameObject name, here the scene name plus "_RoomData".
        /// </summary>
        public void InitPos()
        {
            CachedTrans = transform;
            CachedPos = CachedTrans.position;
            isInit = true;
            name = gameObject.scene.name + "_RoomData";
            gameObject.name = gameObject.scene.name + "_RoomData";
        }
        
        /// <summary>
        /// Unregisters so RoomHandler lookups stop returning this room.
        /// </summary>
        private void OnDestroy()
        {
            RoomHandler.roomList.Remove(this);
        }
        
        #endregion

        #region Doors
        /// <summary>
        /// A null door is a no-op; otherwise each object in gpeInDoor gets DisableInDoor with this
        /// room and false.
        /// </summary>
        public void DisableObjectsInDoor(DoorDataAndPrefab door, bool isSecret = false)
        {
            if (door == null)
                return;

            foreach (var gPe in door.gpeInDoor)
                gPe.GetComponent<IDoorDisable>().DisableInDoor(this,false);
        }


        /// <summary>
        /// Undoes DisableObjectsInDoor by calling EnableInDoor with this room on each object in the
        /// door.
        /// </summary>
        public void EnableObjectsInDoor(DoorDataAndPrefab door)
        {
            if (door == null)
                return;

            foreach (var gPe in door.gpeInDoor)
                gPe.GetComponent<IDoorDisable>().EnableInDoor(this);
        }

        /// <summary>
        /// Hides the door's wall object, then frees the door's cells in the grid, by the tile id
        /// list when useNewDoors is set and by the door's position, size and orientation otherwise.
        /// Any exception is logged and swallowed, so cells changed before it stay changed.
        /// </summary>
        public void DisableDoorWall(DoorDataAndPrefab door)
        {
            try
            {
                if (door == null)
                    return;

                door.doorObj.SetActive(false);

                if (useNewDoors)
                {
                    // Cell of the room's own transform; it is (0,0) while the transform still sits
                    // at CachedPos, so the tile ids address this room's grid directly.
                    Vector2Int doorPos = WorldToCell(CachedTrans.position);
                    Vector2Int doorCoords = Vector2Int.zero;
                    foreach (int tile in door.tileIdList)
                    {
                        doorCoords.x = tile % mapSize.x;
                        doorCoords.y = tile / mapSize.x;
                        // Only the Door flag is cleared; all other flags on the tile stay as they
                        // were.
                        TileType newTile = GetGroundTileAtCoords(doorPos.x + doorCoords.x, doorPos.y + doorCoords.y)
                            .type & ~TileType.Door;
                        SetGroundTileAtCoords(doorPos.x + doorCoords.x, doorPos.y + doorCoords.y, newTile);
                    }

                    // New-style doors skip the size-and-orientation path below.
                    return;
                }

                // Legacy doors: the cells start at localPosition, in tiles, and run size cells
                // along x for Up and Down doors and along y for Left and Right ones. Each becomes
                // None, except a cell whose type is exactly OneWay, which stays OneWay. For
                // example localPosition (4,0), size 3 and Up give cells (4,0), (5,0) and (6,0).
                TileType oldTile = TileType.None;
                // localPosition is scaled to world units and converted back, so while the
                // transform sits at CachedPos this is localPosition rounded down.
                Vector2Int doorCoord =
                    WorldToCell((Vector2) CachedTrans.position + door.doorData.localPosition * tileSize);
                for (int i = 0; i < door.doorData.size; i++)
                {
                    // Reset on each pass so a OneWay found in an earlier cell does not carry over
                    // to the next one.
                    oldTile = TileType.None;
                    Vector2Int cell = door.doorData.orientation == Door.Orientation.Up ||
                                      door.doorData.orientation == Door.Orientation.Down
                        ? new Vector2Int(doorCoord.x + i, doorCoord.y)
                        : new Vector2Int(doorCoord.x, doorCoord.y + i);
                    if (GetGroundTileAtCoords(cell.x, cell.y).type == TileType.OneWay)
                        oldTile = TileType.OneWay;

                    SetGroundTileAtCoords(cell.x, cell.y, oldTile);
                }
            }
            catch (Exception e)
            {
                MagicDebug.DebugLogError("Exception thrown when disabling door wall: " + e.Message);
            }
        }
        #endregion Doors

        #region DebugAdjacentRooms
        /// <summary>
        /// Logs, for each door, the room that holds the cell one tile beyond it in its orientation;
        /// the half-tile offset aims at that cell's centre. With the transform at (0,0), tileSize 2
        /// and an Up door at (3,9), the probe point is (3,10) * 2 + (1,1) = (7,21). An orientation
        /// outside the four throws ArgumentOutOfRangeException.
        /// </summary>
        private void FindAdjacentRooms()
        {
            foreach (DoorDataAndPrefab door in doorList)
            {
                Vector2 dest = default;
                switch (door.doorData.orientation)
                {
                    case Door.Orientation.Up:
                        dest = (Vector2) CachedTrans.position +
                               (door.doorData.localPosition + (Vector2.up)) *
                               tileSize + Vector2.one * (tileSize / 2f);
                        Debug.Log("up" + RoomHandler.GetRoomFromPosition(dest));
                        break;
                    case Door.Orientation.Down:
                        dest = (Vector2) CachedTrans.position +
                               (door.doorData.localPosition + (Vector2.down)) *
                               tileSize + Vector2.one * (tileSize / 2f);
                        Debug.Log("down" + RoomHandler.GetRoomFromPosition(dest));
                        break;
                    case Door.Orientation.Left:
                        dest = (Vector2) CachedTrans.position +
                                     (door.doorData.localPosition + (Vector2.left)) * tileSize + Vector2.one * (tileSize / 2f);
                        Debug.Log("left" + RoomHandler.GetRoomFromPosition(dest));
                        break;
                    case Door.Orientation.Right:
                        dest = (Vector2) CachedTrans.position +
                               (door.doorData.localPosition + (Vector2.right)) *
                               tileSize + Vector2.one * (tileSize / 2f);
                        Debug.Log("right" + RoomHandler.GetRoomFromPosition(dest));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        #endregion

        #region Spatial conversion

        public Vector2 CellToWorld(Vector2Int pos, TextAnchor pivot = TextAnchor.MiddleCenter, bool fromOtherThread = false)
        {
            return CellToWorld(pos.x, pos.y, pivot,fromOtherThread);
        }

        /// <summary>
        /// Returns the point of the cell picked by pivot: with CachedPos (0,0), tileSize 2 and cell
        /// (3,1), MiddleCenter gives (6,2) + (1,1) = (7,3). LowerLeft, absent from the switch, adds
        /// nothing and gives the cell's lower-left corner.
        /// </summary>
        public Vector2 CellToWorld(int x, int y, TextAnchor pivot = TextAnchor.MiddleCenter, bool fromOtherThread = false)
        {
            Vector2 data = new Vector2(x, y);
            data = CachedPos+data * tileSize;
            switch (pivot)
            {
                case TextAnchor.LowerCenter:
                    data += Vector2.right/2 * tileSize;
                    break;
                case TextAnchor.LowerRight:
                    data += Vector2.right * tileSize;
                    break;
                case TextAnchor.MiddleCenter:
                    data += (Vector2.right+Vector2.up)/2 * tileSize;
                    break;
                case TextAnchor.MiddleLeft:
                    data += Vector2.up/2 * tileSize;
                    break;
                case TextAnchor.MiddleRight:
                    data += (Vector2.right+Vector2.up/2)*tileSize;
                    break;
                case TextAnchor.UpperCenter:
                    data += (Vector2.right/2+Vector2.up)*tileSize;
                    break;
                case TextAnchor.UpperLeft:
                    data += Vector2.up * tileSize;
                    break;
                case TextAnchor.UpperRight:
                    data += (Vector2.right+Vector2.up)*tileSize;
                    break; 
            }
            return data;
        }

        /// <summary>
        /// Pivot as fractions of a tile from the cell's lower-left corner; 0.5, 0.5 is the centre
        /// and 1, 1 the upper-right corner.
        /// </summary>
        public Vector2 CellToWorld(int x, int y, float pivotX = 0.5f, float pivotY = 0.5f)
        {
            Vector2 data = new Vector2(x, y);
            data = CachedPos + data * tileSize;
            data.x += pivotX*tileSize;
            data.y += pivotY*tileSize;
            return data;
        }
        /// <summary>
        /// Rounds down, so small negative offsets give cell -1. For example, -0.5 tile maps to -1,
        /// outside the room.
        /// </summary>
        public Vector2Int WorldToCell(Vector2 pos)
        {
            // With CachedPos (10,0) and tileSize 0.5, position (11.3,0.2) gives (2.6,0.4), so cell
            // (2,0).
            Vector2 toReturn = pos - CachedPos;
            toReturn /= tileSize;
            return new Vector2Int(Mathf.FloorToInt(toReturn.x), Mathf.FloorToInt(toReturn.y));
        }

        /// <summary>
        /// Unlike the ground-tile getters, this never looks in neighbouring rooms: outside the grid
        /// it returns -1, the same value as for a missing space map.
        /// </summary>
        public float GetSpaceAtCoords(int x, int y)
        {
            if (x >= mapSize.x || x < 0 || y >= mapSize.y || y < 0)
            {
                return -1;
            }

            if (roomSpaceMap == null || roomSpaceMap.Length == 0) return -1;
            return roomSpaceMap[x + mapSize.x * y];
        }

        #endregion

        #region Grids

        public TileData GetGroundTileAtCoords(Vector2Int coords)
        {
            return GetGroundTileAtCoords(coords.x, coords.y);
        }
        /// <summary>
        /// Outside the grid this reads from neighbors, not closeRooms; the out values only
        /// overwrite the local x and y.
        /// </summary>
        public TileData GetGroundTileAtCoords(int x, int y)
        {
            if (x >= mapSize.x || x < 0 || y >= mapSize.y || y < 0)
                return CheckNeighbors(x, y, neighbors, out _, out x, out y, out _);

            return groundTileMap[x + mapSize.x * y];
        }

        /// <summary>
        /// defaultT turns true only when no neighbor covers the cell and the shared OutTile is
        /// returned.
        /// </summary>
        public TileData GetGroundTileAtCoords(int x, int y,out bool defaultT)
        {
            defaultT = false;
            if (x >= mapSize.x || x < 0 || y >= mapSize.y || y < 0)
                return CheckNeighbors(x, y, neighbors, out _, out x, out y,out defaultT);

            return groundTileMap[x + mapSize.x * y];
        }

        /// <summary>
        /// Finds the first room in checkIn whose area holds the cell, given in this room's tile
        /// units, and returns that room's tile with the cell translated into its grid. The offset
        /// divides by this room's tileSize, so results match only rooms with the same tile size.
        /// With this room at (0,0), a neighbor at (20,0), tileSize 1 and neighbor mapSize (10,10),
        /// cell (23,4) becomes (3,4) there.
        /// </summary>
        private TileData CheckNeighbors(int x, int y, List<RoomData> checkIn, out RoomData linkedRoom, out int newX,
            out int newY, out bool defaultTile)
        {
            linkedRoom = this;
            newX = x;
            newY = y;
            defaultTile = false;
            if (checkIn != null)
            {
                for (int i = 0; i < checkIn.Count; i++)
                {
                    Vector2 trans = (checkIn[i].CachedPos - CachedPos) / tileSize;


                    // Half-open test: the neighbor's first row and column are included, the row
                    // and column at its size are not.
                    if (x >= trans.x && x < trans.x + checkIn[i].mapSize.x &&
                        y >= trans.y && y < trans.y + checkIn[i].mapSize.y)
                    {
                        newX = (int) (x - trans.x);
                        newY = (int) (y - trans.y);
                        linkedRoom = checkIn[i];
                        return checkIn[i].groundTileMap[newX + checkIn[i].mapSize.x * newY];
                    }
                }
            }

            // No match: linkedRoom stays this room and the coordinates stay unchanged.
            defaultTile = true;
            return OutTile;
        }

        /// <summary>
        /// Converts a cell of from into the grid of to, using from's tileSize; with from at (0,0),
        /// to at (20,0) and tileSize 1, cell (23,4) becomes (3,4). The int cast truncates toward
        /// zero.
        /// </summary>
        public static Vector2Int TranslateCoordFromOneRoomToAnother(int x, int y, RoomData from, RoomData to)
        {
            Vector2 trans = (to.CachedPos - from.CachedPos) / from.tileSize;
            return new Vector2Int((int) (x - trans.x), (int) (y - trans.y));
        }

        /// <summary>
        /// True only for a cell outside this room that lies in a room of the chosen list;
        /// closeOrNeighbors picks closeRooms when true and neighbors when false. A cell inside this
        /// room returns false with linkedRoom left as this room.
        /// </summary>
        public bool HasCloseRoomInThisCoord(int x, int y, out RoomData linkedRoom, out int newX, out int newY,
            bool closeOrNeighbors = true)
        {
            linkedRoom = this;
            newX = x;
            newY = y;
            if (x >= mapSize.x || x < 0 || y >= mapSize.y || y < 0)
            {
                CheckNeighbors(x, y, (closeOrNeighbors ? closeRooms : neighbors), out linkedRoom, out newX, out newY, out bool isOut);
                return !isOut;
            }

            return false;
        }

        /// <summary>
        /// Same lookup as the other getters but also reports the room and coordinates that
        /// answered; the default list here is closeRooms, while the plain overloads use neighbors.
        /// </summary>
        public TileData GetGroundTileAtCoords(int x, int y, out RoomData linkedRoom, out int newX, out int newY, bool closeOrNeighbors=true)
        {
            linkedRoom = this;
            newX = x;
            newY = y;
            if (x >= mapSize.x || x < 0 || y >= mapSize.y || y < 0)
                return CheckNeighbors(x, y,(closeOrNeighbors ? closeRooms : neighbors), out linkedRoom,out newX, out newY, out _);

            return groundTileMap[x + mapSize.x * y];
        }

        /// <summary>
        /// Tests only this room's own bounds, not its neighbors.
        /// </summary>
        public bool IsOutOfRoom(int x, int y)
        {
            return (x >= mapSize.x || x < 0 || y >= mapSize.y || y < 0);
        }
        public bool IsOutOfRoom(Vector2 worldPos)
        {
            Vector2Int pos = WorldToCell(worldPos);
            return (pos.x >= mapSize.x || pos.x < 0 || pos.y >= mapSize.y || pos.y < 0);
        }

        /// <summary>
        /// These tests compare with ==, so a type that combines one of these flags with another, as
        /// the Door mask in DisableDoorWall shows TileType can, does not match.
        /// </summary>
        public bool IsGroundOrTemporaryGround(TileData tile)
        {
            return tile.type == TileType.Ground || tile.type == TileType.TemporaryGround;
        }
        
        public bool IsGroundOrTemporaryGroundOrOccuped(TileData tile)
        {
            return tile.type == TileType.Ground || tile.type == TileType.TemporaryGround||tile.type==TileType.Occuped;
        }
        public bool IsAnyGround(TileData tile)
        {
            return tile.type == TileType.Ground || tile.type == TileType.TemporaryGround||tile.type==TileType.OneWay;
        }

        /// <summary>
        /// Replaces the whole type rather than adding flags. Inside the grid it writes here,
        /// creating the TileData if the slot is null; outside, it writes to the first room in
        /// neighbors covering the cell, and if none does it logs an error and changes nothing.
        /// </summary>
        public void SetGroundTileAtCoords(int x, int y, TileType newtype)
        {
            if (x >= mapSize.x || x < 0 || y >= mapSize.y || y < 0)
            {
                if (neighbors != null)
                {
                    foreach (var item in neighbors)
                    {
                        // The offset uses both rooms' current transform positions, not CachedPos,
                        // divided by this room's tileSize.
                        Vector2 trans = (item.transform.position - CachedTrans.position) / tileSize;
                      

                        if (x >= trans.x && x < trans.x + item.mapSize.x &&
                            y >= trans.y && y < trans.y + item.mapSize.y)
                        {
                            int newX = (int) (x - trans.x);
                            int newY = (int) (y - trans.y);
                            if (item.groundTileMap[newX + item.mapSize.x * newY] == null)
                            {
                                item.groundTileMap[newX + item.mapSize.x * newY] =
                                    new TileData() {type = newtype};
                                
                            }
                            else
                                item.groundTileMap[newX + item.mapSize.x * newY].type = newtype;
                            return;
                            
                        }
                        
                    }
                }
                
                MagicDebug.DebugLogError("trying to edit invalid tile coord");
                return;
            }

            if (groundTileMap[x + mapSize.x * y] == null)
                groundTileMap[x + mapSize.x * y] = new TileData() {type = newtype};
            else
                groundTileMap[x + mapSize.x * y].type = newtype;
        }

        #endregion
    }
}
