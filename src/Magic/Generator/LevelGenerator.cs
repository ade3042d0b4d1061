/*
 * Generates a level as a chain of rooms taken from a descriptor's room list. GenerateLevel resets
 * or keeps the run's banned guids and fixes a seed. It then passes one seeded System.Random
 * through BuildLayout, which shuffles the pool and calls PlaceNextRoom until the room count is
 * reached. Each new room links to the room before it through a pair of connections whose indices
 * point at each other. Only a successful layout adds its rooms' database guids to the banned list,
 * which later calls in the same run read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DefaultNamespace.General;
using Magic.Packages.MagicLoading.Runtime.Data;
using UnityEngine;

namespace Magic.Generator
{
    /// <summary>
    /// Builds a chain of rooms from a generation descriptor: each next room is placed so that one of
    /// its doors meets a free door of the previous room, without overlapping a placed room.
    /// </summary>
    public class LevelGenerator
    {
        [Serializable]
        public class Settings
        {
            public int seed;
            public bool seedValueIsInitialized;
            public int DebugSeed;
        }

        public static LevelGenerator Instance { get; set; } = new LevelGenerator();

        public LevelGenerationDescriptor level;
        public Settings runtimeSettings = new Settings();

        public Settings GetSettings => runtimeSettings;

        /// <summary>
        /// Guids of the level database's rooms used so far in this run; they are not chosen again
        /// until a new run.
        /// </summary>
        private List<string> runBannedRooms = new List<string>();

        /// <summary>
        /// Returns the live list, so a caller's changes affect later generations.
        /// </summary>
        public List<string> GetRunBannedRooms()
        {
            return runBannedRooms;
        }

        /// <summary>
        /// Keeps the given list itself, not a copy; GenerateLevel replaces it on a new run and
        /// appends to it after each success.
        /// </summary>
        public void SetRunBannedRooms(List<string> bannedRooms)
        {
            runBannedRooms = bannedRooms;
        }

        /// <summary>
        /// Uses the initialized seed, or else a fresh one that becomes the current seed. Calls back
        /// (false, null) when the descriptor's rooms can't make a level.
        /// </summary>
        public void GenerateLevel(Action<bool, LevelLayout> onGenerated, bool isNewRun, Vector2 offset)
        {
            // Cleared before the pool is built, so a new run may use every descriptor room again.
            if (isNewRun)
            {
                runBannedRooms = new List<string>();
            }

            // The fresh seed is stored so the layout just made can be read back; the flag is not
            // set here, so the next call without it draws another seed.
            if (!runtimeSettings.seedValueIsInitialized)
            {
                runtimeSettings.seed = new System.Random().Next(1, int.MaxValue);
            }

            // Every shuffle and door choice comes from this one generator, so the same seed,
            // banned list and descriptor give the same choices.
            var layout = BuildLayout(new System.Random(runtimeSettings.seed));
            if (layout == null)
            {
                onGenerated(false, null);
                return;
            }

            layout.position = offset;
            // A failed attempt returns before this, leaving the banned list unchanged.
            runBannedRooms.AddRange(layout.rooms.Select(r => LevelDatabase.GetRoom(r.roomDesc)?.Guid));
            onGenerated(true, layout);
        }

        private LevelLayout BuildLayout(System.Random random)
        {
            // The pool is the descriptor's rooms minus the banned guids, shuffled by sorting on
            // random keys. With roomCount 3 and only 2 rooms left, null is returned at once.
            var pool = level.rooms.Where(r => !runBannedRooms.Contains(LevelDatabase.GetRoom(r)?.Guid)).OrderBy(r => random.Next()).ToList();
            if (level.roomCount < 1 || pool.Count < level.roomCount)
            {
                return null;
            }

            var layout = ScriptableObject.CreateInstance<LevelLayout>();
            layout.name = level.name;
            // The first shuffled room is the start, left at the default position and graph index
            // 0.
            layout.rooms.Add(new RoomNode { roomDesc = pool[0], isStartRoom = true });
            pool.RemoveAt(0);

            // If any room cannot be placed, the whole layout fails; earlier rooms are never
            // replaced.
            while (layout.rooms.Count < level.roomCount)
            {
                if (!PlaceNextRoom(layout, pool, random))
                {
                    return null;
                }
            }

            // With roomCount 1 the start room is also the finish room.
            layout.rooms[layout.rooms.Count - 1].isFinishRoom = true;
            return layout;
        }

        private bool PlaceNextRoom(LevelLayout layout, List<RoomDescriptor> pool, System.Random random)
        {
            // Only the last placed room is extended, so each room joins just the one before it.
            var previous = layout.rooms[layout.rooms.Count - 1];
            // A door counts as free when none of the room's connections holds a door with the same
            // position, orientation and size.
            var freeDoors = previous.roomDesc.doors.Where(d => !previous.connections.Any(c => c.connectingDoor.IsSame(d)))
                .OrderBy(d => random.Next()).ToList();

            foreach (var room in pool)
            {
                foreach (var previousDoor in freeDoors)
                {
                    // Pool rooms are tried in shuffled order, then the free doors, then each
                    // candidate door facing the opposite way; for example, an Up door of the
                    // previous room pairs only with Down doors.
                    foreach (var door in room.doors.Where(d => d.orientation == Opposite(previousDoor.orientation)))
                    {
                        var position = LevelManager.singleton.GetPositionToSpawnOn(previous.position, door, previousDoor);
                        // The check includes the previous room, so a candidate cannot overlap the
                        // room it attaches to.
                        if (layout.rooms.Any(r => Overlaps(r.position, r.roomDesc.roomSize, position, room.roomSize)))
                        {
                            continue;
                        }

                        var node = new RoomNode { roomDesc = room, position = position, graphIndex = layout.rooms.Count };
                        // Index 0 holds because the new node has no connections yet, and the next
                        // add becomes its first.
                        previous.connections.Add(new RoomNode.RoomConnection
                        {
                            connectingDoor = previousDoor, myNodeGraphIndex = previous.graphIndex,
                            otherNodeGraphIndex = node.graphIndex, otherRoomDoorIndex = 0
                        });
                        // Points back at the connection just added to previous, the last in its
                        // list.
                        node.connections.Add(new RoomNode.RoomConnection
                        {
                            connectingDoor = door, myNodeGraphIndex = node.graphIndex,
                            otherNodeGraphIndex = previous.graphIndex, otherRoomDoorIndex = previous.connections.Count - 1
                        });
                        layout.rooms.Add(node);
                        // Removing during the foreach works only because the method returns at
                        // once.
                        pool.Remove(room);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Right falls to the default case and maps to Left.
        /// </summary>
        private static Door.Orientation Opposite(Door.Orientation orientation)
        {
            switch (orientation)
            {
                case Door.Orientation.Up:
                    return Door.Orientation.Down;
                case Door.Orientation.Down:
                    return Door.Orientation.Up;
                case Door.Orientation.Left:
                    return Door.Orientation.Right;
                default:
                    return Door.Orientation.Left;
            }
        }

        /// <summary>
        /// Rooms span from position to position plus size. The comparisons are strict, so rooms
        /// that only share an edge do not overlap: with A at x 0, width 10 and B at x 10, the test
        /// 10 &lt; 10 fails.
        /// </summary>
        private static bool Overlaps(Vector2 positionA, Vector2Int sizeA, Vector2 positionB, Vector2Int sizeB)
        {
            return positionA.x < positionB.x + sizeB.x && positionB.x < positionA.x + sizeA.x &&
                   positionA.y < positionB.y + sizeB.y && positionB.y < positionA.y + sizeA.y;
        }
    }
}
