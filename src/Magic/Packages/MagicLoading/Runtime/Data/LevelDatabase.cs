using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Magic.Generator;
using Magic.RoomEditor;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Magic.Packages.MagicLoading.Runtime.Data
{
    /// <summary>
    /// The game's rooms, hand-made layouts and generators, found by name or guid.
    /// </summary>
    public class LevelDatabase : SingletonSerializedScriptableObject<LevelDatabase>
    {
        [Serializable]
        public class Entry
        {
            public string Name;
            public string Guid;
        }

        [Serializable]
        public class AssetEntry : Entry
        {
            public Object asset;
        }

        public List<Room> rooms = new List<Room>();
        public List<AssetEntry> layouts = new List<AssetEntry>();
        public List<Generator> generators = new List<Generator>();

        /// <summary>
        /// Coroutine that hands the layout of that name or guid to onLoaded, after a frame when
        /// async. An unknown layout is reported and nothing is handed on.
        /// </summary>
        public static IEnumerator LoadLayoutReference(string nameOrGuid, Action<Object, AssetEntry> onLoaded, bool async)
        {
            var entry = Instance.layouts.FirstOrDefault(e => e.Name == nameOrGuid || e.Guid == nameOrGuid);
            if (entry == null)
            {
                Debug.LogError("No level layout named " + nameOrGuid + " in the LevelDatabase.");
                yield break;
            }

            if (async)
            {
                yield return null;
            }

            onLoaded(entry.asset, entry);
        }

        /// <summary>
        /// The descriptor of type T of the room that holds roomDescriptor, or null.
        /// </summary>
        public static T GetDescriptor<T>(RoomDescriptor roomDescriptor) where T : Object
        {
            return GetRoom(roomDescriptor)?.GetDescriptor<T>();
        }

        /// <summary>
        /// The room that holds roomDescriptor, or null.
        /// </summary>
        public static Room GetRoom(RoomDescriptor roomDescriptor)
        {
            return Instance.rooms.FirstOrDefault(r => r.descriptors.Contains(roomDescriptor));
        }

        public static bool GetGenerator(string guid, out Generator generator)
        {
            generator = Instance.generators.FirstOrDefault(g => g.Guid == guid);
            return generator != null;
        }

        public static Room GetRoomByName(string roomName)
        {
            return Instance.rooms.FirstOrDefault(r => r.Name == roomName);
        }
    }
}
