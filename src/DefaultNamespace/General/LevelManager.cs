/*
 * Loads a level layout as a set of additive room scenes, tracks which rooms are requested, loaded,
 * registered and traversed, and links the rooms to each other and to their doors. A layout reaches
 * LoadLevelLayout from a generator callback or a console command, and Init then resets all
 * tracking and loads room 0 synchronously. Every finished scene comes back through OnRoomLoaded,
 * which finds its RoomData, links close rooms and doors, and may call RegisterNewRoom; depending
 * on LoadRoomsType, that call queues the neighbouring rooms. Update follows the player each frame,
 * and in distance mode CheckFarAndCloseRooms loads nearby rooms and unloads far ones. Rooms are
 * keyed as 1000 * layoutIndex + graphIndex in loadStartedIndexes, and visited rooms and banned
 * rooms pass through the ISaved methods.
 */
using CUDLR;
using Magic.Generator;
using MagicLibrary;
using MagicLibrary.Toolbox;
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using Magic.Packages.Magicloading.Runtime.Debug;
using Magic.Packages.MagicLoading.Runtime.Data;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.RoomEditor;
using Sirenix.Serialization;
using Magic.SceneManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using static DefaultNamespace.General.LevelManager.LoadInfo;
using static UnityEngine.Debug;
using Debug = UnityEngine.Debug;

namespace DefaultNamespace.General
{
    /// <summary>
    /// Abstract singleton: subclasses supply the UI refresh, the player position and the seed. The
    /// static console commands and callbacks reach the live instance through singleton or
    /// singletonNoGet.
    /// </summary>
    public abstract class LevelManager : SingletonMagic<LevelManager>,
        IGlobalFlagRefreshable, ISaved
    {
        /// <summary>
        /// Selects how rooms after the first are loaded. LoadAllRoomsAfterFirstOne registers every
        /// loaded room, so neighbour loads chain through the whole graph.
        /// LoadConnectedRoomsOfTraversed registers only room 0 on load; any other room is
        /// registered from Update when the player enters it, so only the neighbours of visited
        /// rooms load. LoadUnloadDependingOnDistance still links neighbours in RegisterNewRoom but
        /// starts no loads there; CheckFarAndCloseRooms does the loading and unloading instead.
        /// </summary>
        public enum LoadRoomsType
        {
            LoadAllRoomsAfterFirstOne,
            LoadConnectedRoomsOfTraversed,
            LoadUnloadDependingOnDistance
        }

        /// <summary>
        /// Concrete subclass that fixes the generic flag/data pair to PostGenerationRuleDescriptor
        /// so the list below can be declared with it.
        /// </summary>
        [Serializable]
        public class DataCouple : FlagDataCouple<PostGenerationRuleDescriptor>
        {
        }

        [Serializable]
        public class FlagToData : FlagToDataList<PostGenerationRuleDescriptor, DataCouple>
        {
        }

        [Serializable]
        public class LevelManagerSaveData : ISaveCallbackReceiver
        {
            public string currentLevel;
            public List<int> visitedRoomIndexes = new List<int>();
            public List<string> save_runBannedRoomGUIDs = new List<string>();

            public void OnAfterLoad()
            {
            }

            public void OnBeforeSave()
            {
            }
        }

        /// <summary>
        /// Rooms that have passed through RegisterNewRoom. The code searches this list to find
        /// neighbours, to build closeRooms in OnRoomLoaded and to choose distance-unload
        /// candidates; rooms leave it only in RemoveFromUnloadingList or Init.
        /// </summary>
        public List<RoomData> RegisteredRooms { get; set; } = new List<RoomData>();

        /// <summary>
        /// Filtered by the current active flags in OnLevelGenerationDescriptorReferenceLoaded just
        /// before the level is generated.
        /// </summary>
        public FlagToData allData = new FlagToData();

        /// <summary>
        /// The main layout; GetLayoutIndex maps it to layout index 0, and its toSpawnIDs are passed
        /// to every room scene load.
        /// </summary>
        public LevelLayout currentLevelLayout;

        /// <summary>
        /// Loading mode read by OnRoomLoaded, Update and RegisterNewRoom.
        /// </summary>
        public LoadRoomsType loadAllRoomsAtOnce;

        public Magic.SceneManagement.SceneReference mainMenu;

        /// <summary>
        /// Compared squared against the distance between room centres, so 60 becomes 3600: two
        /// centres 50 apart (2500) count as close and centres 70 apart (4900) do not.
        /// </summary>
        public float closeDistance = 60f;
        /// <summary>
        /// The load radius is smaller than the unload radius (50 vs 80). A room whose distance from
        /// the player falls between them keeps whatever state it has, which stops a room near one
        /// edge from loading and unloading on alternate checks.
        /// </summary>
        public float distanceFromPlayerLoadRoom = 50;
        public float distanceFromPlayerUnloadRoom = 80;

        public bool showPatternDebug;

        [HideInInspector] public bool shouldDoInit = true;

        /// <summary>
        /// Raw flag list; the public CurrentActiveFlags getter returns the merged bufferActive
        /// instead.
        /// </summary>
        private List<Flag> currentActiveFlags = new List<Flag>();

        /// <summary>
        /// Rooms the player has entered, in entry order. onEnterRoom fires only for rooms not yet
        /// in this list, and FillDataToSave writes their graph indexes out.
        /// </summary>
        private List<RoomData> traversedRooms = new List<RoomData>();
        private HashSet<Vector2> loadedRoomsPositions = new HashSet<Vector2>();

        /// <summary>
        /// Keys (1000 * layoutIndex + graphIndex) of rooms whose scene load has been requested. A
        /// key is added before the load finishes so a room is never requested twice, and removed
        /// when the room unloads. For example, room 7 of the first additional layout is 1007.
        /// </summary>
        private HashSet<int> loadStartedIndexes = new HashSet<int>();
        /// <summary>
        /// Every RoomData whose scene has finished loading, across all layouts; its count decides
        /// when onAllRoomsLoaded fires.
        /// </summary>
        private List<RoomData> loadedRooms = new List<RoomData>();
        /// <summary>
        /// Entry i in this list is layout index i + 1 in GetLayoutIndex and in the room keys.
        /// </summary>
        List<LevelLayout> additionalLayouts = new List<LevelLayout>();
        /// <summary>
        /// Reset to 1 in Init and incremented each time an additional layout's first room finishes
        /// loading.
        /// </summary>
        int currentAdditionalLayoutIndex = 1;

        /// <summary>
        /// Called for each pooled object just before ReleaseAllFromRoom hands it back to
        /// PoolManager.
        /// </summary>
        public static Action<GameObject> toDoOnReleasePooledFromUnloadedRoom;
        
        /// <summary>
        /// Events: onStartLoadingLayout fires from Init, onRoomLoaded after each room is wired,
        /// onEnterRoom once per room the player first enters, onAllRoomsLoaded when loadedRooms
        /// reaches the total room count of all layouts.
        /// </summary>
        public Action<LevelLayout> onStartLoadingLayout;
        public Action<RoomData> onRoomLoaded;
        public Action<RoomData> onEnterRoom;
        public Action onStartNewRun;
        public Action onChangeLevel;
        public Action onLevelGenerationFinished;
        public Action onAllRoomsLoaded;
        public Action onGoBackMainMenu;

        /// <summary>
        /// Merged view returned by CurrentActiveFlags: local flags plus the global and manager
        /// flags, without duplicates or nulls.
        /// </summary>
        private List<Flag> bufferActive = new List<Flag>();
        /// <summary>
        /// The setter stores the raw list and rebuilds the merged one: local flags first, then any
        /// global/manager flags not already present, then null entries dropped. Reading the
        /// property never returns the raw list.
        /// </summary>
        public List<Flag> CurrentActiveFlags
        {
            get => bufferActive;
            private set
            {
                currentActiveFlags = value;
                bufferActive.Clear();
                bufferActive.AddRangeUniqueList(currentActiveFlags);
                bufferActive.AddRangeUniqueList(FlagCategoryList.FlagCatList.GlobalAndManagerFlags);
                bufferActive = bufferActive.RemoveNull();
            }
        }


        public bool IsInLevelTransition { get; set; }

        // the offset for this levelmanager, necessary if more than one levelmanager in a scene
        public Vector2 GeneralRoomsOffset { get; set; }

        /// <summary>
        /// Set by Update whenever the player is found inside a room. It keeps the last room found
        /// while the player is in none, and Init clears it.
        /// </summary>
        public RoomData CurrentPlayerRoom;
        /// <summary>
        /// Passed to GenerateLevel once and cleared right after that call, so it affects only the
        /// next generation.
        /// </summary>
        protected bool isNewRun;

        public void RefreshGlobalFlags()
        {
            // Assigning the raw list back to itself runs the setter, which merges again with the
            // current global flags. Start calls this and registers the instance for global flag
            // refreshes.
            CurrentActiveFlags = currentActiveFlags;
        }

        public abstract void UpdateUI();

        /// <summary>
        /// Returns false when there is no player position; Update then skips room tracking and
        /// distance checks for that frame.
        /// </summary>
        public abstract bool GetFirstPlayerPosition(out Vector3 pos);

        public abstract int GetCurrentLevelSeed();

        /// <summary>
        /// A missing layout or an empty or null toSpawnIDs list allows every id (true); otherwise
        /// only listed ids pass, so with {3, 8}, id 5 gives false.
        /// </summary>
        public virtual bool IsIdInSpawnersList(int id)
        {
            if (currentLevelLayout == null || currentLevelLayout.toSpawnIDs == null || currentLevelLayout.toSpawnIDs.Count == 0)
            {
                return true;
            }

            return currentLevelLayout.toSpawnIDs.Contains(id);
        }

        /// <summary>
        /// Unlike the spawner list, an empty or missing exclusion list excludes nothing (false).
        /// </summary>
        public virtual bool IsIdInDoNotSpawnList(int id)
        {
            if (currentLevelLayout == null || currentLevelLayout.doNotSpawnIDs == null || currentLevelLayout.doNotSpawnIDs.Count == 0)
            {
                return false;
            }

            return currentLevelLayout.doNotSpawnIDs.Contains(id);
        }

        /// <summary>
        /// An empty or missing list means no secret doors, so every id gives false.
        /// </summary>
        public virtual bool IsIdInSecretDoorList(int id)
        {
            if (currentLevelLayout == null || currentLevelLayout.inSecretDoorsIDs == null || currentLevelLayout.inSecretDoorsIDs.Count == 0)
            {
                return false;
            }

            return currentLevelLayout.inSecretDoorsIDs.Contains(id);
        }

        public bool LevelLayoutExists()
        {
            return currentLevelLayout != null;
        }

        /// <summary>
        /// True when there is no generation descriptor at all, or when the category index is inside
        /// spawnCategoryAmounts and marked noLimit. An index past the end gives false, e.g.
        /// category 5 with only 3 entries.
        /// </summary>
        public bool IsCategoryNoLimit(int category)
        {
            return LevelGenerator.Instance.level == null ||
                   (LevelGenerator.Instance.level.spawnCategoryAmounts.Count > category &&
                    LevelGenerator.Instance.level.spawnCategoryAmounts[category].noLimit);
        }

        #region Commands

        /// <summary>
        /// Console command: args[0] is the layout reference key. Any exception, including an empty
        /// args array, is logged instead of thrown, and the coroutine runs on the instance reached
        /// through singletonNoGet.
        /// </summary>
        [Command("LoadLevelLayout", "starts loading the specified levelLayout", true)]
        public static void LoadLevelLayout(string[] args)
        {
            try
            {
                singletonNoGet.StartCoroutine(LevelDatabase.LoadLayoutReference(args[0], OnLayoutReferenceLoaded, true));
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Callback for the layout reference load. A failed cast logs the entry's name and GUID and
        /// stops. Otherwise the layout becomes the main layout, is moved to the origin, every scene
        /// is unloaded, and only then is the layout loaded; success is judged by whether the main
        /// layout is still set when the unload ends.
        /// </summary>
        private static void OnLayoutReferenceLoaded(UnityEngine.Object asset, LevelDatabase.AssetEntry layoutDatabaseEntry)
        {
            LevelLayout layout = asset as LevelLayout;

            if (layout == null)
            {
                Debug.LogError("Invalid asset reference cast. (Name=" + layoutDatabaseEntry.Name + ", GUID=" + layoutDatabaseEntry.Guid + "), Type=LevelLayout)");
                return;
            }

            singleton.currentLevelLayout = layout;
            singleton.currentLevelLayout.position = Vector2.zero;

            LoadScheduler.UnloadAll(() => { LoadLevelLayout(singleton.currentLevelLayout != null, singleton.currentLevelLayout); });
        }

        /// <summary>
        /// Also serves as the completion callback of LevelGenerator.GenerateLevel. On success, Init
        /// starts loading rooms before the UI refresh and the generation-finished event; on
        /// failure, the generator level and seed are logged and the subclass hook runs.
        /// </summary>
        public static void LoadLevelLayout(bool success, LevelLayout layout)
        {
            if (success)
            {
                singleton.currentLevelLayout = layout;

                singleton.Init();

                singleton.UpdateUI();

                singleton.onLevelGenerationFinished?.Invoke();
            }
            else
            {
                MagicDebug.DebugLogError("level Loading failed " + LevelGenerator.Instance.level +
                    " " + LevelGenerator.Instance.runtimeSettings.seed);
                
                singleton.OnLevelLoadingFailed();
            }
        }

        /// <summary>
        /// Base version only logs an error and returns null; subclasses that have default levels
        /// override it.
        /// </summary>
        public virtual LevelDatabase.Entry[] GetDefaultLevels()
        {
            Debug.LogError("Default Levels are not implemented.");
            return null;
        }

        /// <summary>
        /// Base version logs an error and returns null.
        /// </summary>
        public virtual List<AssetReference> GetLevelsByFilters(string[] filters)
        {
            Debug.LogError("Levels Filters not implemented.");
            return null;
        }

        public virtual void OnLevelLoadingFailed()
        {
            
        }

        /// <summary>
        /// Stores the seed and marks it initialized so the generator uses it rather than picking
        /// its own.
        /// </summary>
        public static void InitializeSeedValue(int seedValue)
        {
            LevelGenerator.Instance.GetSettings.seed = seedValue;
            LevelGenerator.Instance.GetSettings.seedValueIsInitialized = true;

            Debug.Log(string.Format("Seed number : {0} has been initialized !", seedValue));
        }

        [Command("InitializeSeedValue", "Initialize seed number", true)]
        public static void InitializeSeedValue(string[] args)
        {
            if (args.Length != 0 && !string.IsNullOrEmpty(args[0]) && int.TryParse(args[0], out int targetSeedValue) && targetSeedValue > 0)
            {
                InitializeSeedValue(targetSeedValue);
                LevelGenerator.Instance.GetSettings.DebugSeed = targetSeedValue;
            }
            else
            {
                LevelGenerator.Instance.GetSettings.seedValueIsInitialized = false;
                Debug.Log("Default configuration has beed initalized !");
            }
        }

        /// <summary>
        /// Copies the seed held in the generator settings, as decimal text, to the system clipboard
        /// through GUIUtility.systemCopyBuffer.
        /// </summary>
        [Command("AddCurrentSeedToClipboard", "Add current seed to clipboard", true)]
        public static void AddCurrentSeedToClipboard(string[] args)
        {
            var seedValue = LevelGenerator.Instance.GetSettings.seed;

            GUIUtility.systemCopyBuffer = seedValue.ToString();
            Debug.Log(string.Format("Seed number : {0} added to your clipboard", seedValue));
        }

        #endregion

        
        
        /// <summary>
        /// Marks the next generation as a new run and fires onStartNewRun; coming from the splash
        /// screen also sets shouldDoInit.
        /// </summary>
        public virtual void StartNewRun(bool fromSplash = false)
        {
            if (fromSplash)
            {
                shouldDoInit = true;
            }
            
            isNewRun = true;
            onStartNewRun?.Invoke();
        }

        public void ForceIsNewRun()
        {
            isNewRun = true;
        }

        /// <summary>
        /// Adds a second layout beside the current one. It is appended before its first room loads
        /// so GetLayoutIndex returns 1 + its position, and its position is set to the offset so
        /// later room loads use offset + node position. The unscaled time t lets OnRoomLoaded drop
        /// the result if an unload happens meanwhile. A null layout is ignored.
        /// </summary>
        public static void LoadAdditionnalLevelLayout(LevelLayout layout, Vector2 positionOffset)
        {
            if (layout != null)
            {
                singleton.additionalLayouts.Add(layout);

                float t = Time.unscaledTime;
                layout.position = positionOffset;

                // The lambda looks the index up with GetLayoutIndex when the load finishes, so it
                // follows the layout's place in additionalLayouts whatever order loads finish in.
                LoadScheduler.LoadScene(LevelDatabase.GetDescriptor<LevelDescriptor>(layout.rooms[0].roomDesc), positionOffset,
                    (scenes) => { singleton.OnRoomLoaded(0, null, scenes, t, layout, singleton.GetLayoutIndex(layout), positionOffset);
                        singleton.currentAdditionalLayoutIndex++;
                    }, LoadSceneMode.Additive);
            }
        }

        /// <summary>
        /// Loads one room at an offset and hands it to OnRoomLoaded as graph index 0 of layout
        /// index 0. That pair takes OnRoomLoaded's start-room path (asset unload, GC, onEnterRoom),
        /// and RegisterNewRoom then treats it as node 0 of the main layout.
        /// </summary>
        public void LoadAdditionnalRoomDesc(RoomDescriptor roomDesc, Vector2 positionOffset)
        {
            if (roomDesc != null)
            {
                float t = Time.unscaledTime;


                LoadScheduler.LoadScene(LevelDatabase.GetDescriptor<LevelDescriptor>(roomDesc), positionOffset,
                    (scenes) => singleton.OnRoomLoaded(0, null, scenes, t, currentLevelLayout, 0, positionOffset), LoadSceneMode.Additive);
            }
        }
        
        /// <summary>
        /// Looks up the generator by GUID and loads its descriptor without unloading the current
        /// level; the offset is carried through to the generation callback. An unknown GUID logs
        /// and stops.
        /// </summary>
        public void LoadAdditionnalGraphAndGenerateWithOffset(AssetReferenceLevelGenDescriptor generatorReference, Vector3 offset)
        {
            if (!LevelDatabase.GetGenerator(generatorReference.Guid, out Generator levelGenEntry))
            {
                Debug.LogError("Couldn't find requested generator in the LevelDatabase. (Name=" + generatorReference.name + ")");
                return;
            }

            StartCoroutine(levelGenEntry.LoadReferenceAsync(OnAdditionnalLevelGenerationDescriptorReferenceLoaded, false, offset));
        }

        /// <summary>
        /// Replaces the generator's level, generates with isNewRun false at the offset, and passes
        /// the result to LoadAdditionnalLevelLayout, which does nothing when the layout is null.
        /// </summary>
        protected virtual void OnAdditionnalLevelGenerationDescriptorReferenceLoaded(UnityEngine.Object asset, LevelDatabase.AssetEntry entry, Vector2 offset)
        {
            LevelGenerator.Instance.level = asset as LevelGenerationDescriptor;

            LevelGenerator.Instance.GenerateLevel((success, layout) =>
            {
                LoadAdditionnalLevelLayout(layout, offset);
            }, false, offset);
        }

        #region Commands

        /// <summary>
        /// Console command: args[0] is a generator GUID. The next generation is marked as a new run
        /// before the lookup, then every scene is unloaded before the descriptor reference starts
        /// loading.
        /// </summary>
        [Command("LoadGraphAndGenerate", "starts loading a graph and generates a level with it", true)]
        public static void LoadGraphAndGenerate(string[] args)
        {
            singleton.isNewRun = true;

            if (!LevelDatabase.GetGenerator(args[0], out Generator levelGenEntry))
            {
                Debug.LogError("Couldn't find requested generator in the LevelDatabase. (GUID=" + args[0] + ")");
                return;
            }

            LoadScheduler.UnloadAll(() => { singleton.LoadLevelGenerationDescriptorReference(levelGenEntry); });
        }

        #endregion

        /// <summary>
        /// Starts the async descriptor load; when it ends,
        /// OnLevelGenerationDescriptorReferenceLoaded generates the level.
        /// </summary>
        private void LoadLevelGenerationDescriptorReference(Generator generatorLevelEntry)
        {
            StartCoroutine(generatorLevelEntry.LoadReferenceAsync(OnLevelGenerationDescriptorReferenceLoaded, true));
        }

        /// <summary>
        /// Same as the overload above, but resolves the generator from the reference's GUID first
        /// and logs the reference's name if it is missing.
        /// </summary>
        private void LoadLevelGenerationDescriptorReference(AssetReferenceLevelGenDescriptor generatorReference)
        {
            if (!LevelDatabase.GetGenerator(generatorReference.Guid, out Generator levelGenEntry))
            {
                Debug.LogError("Couldn't find requested generator in the LevelDatabase. (Name=" + generatorReference.name + ")");
                return;
            }

            StartCoroutine(levelGenEntry.LoadReferenceAsync(OnLevelGenerationDescriptorReferenceLoaded, true));
        }

        /// <summary>
        /// Order matters: the new descriptor is set, listeners hear onChangeLevel, the old main
        /// layout is dropped, allData is filtered by the current flags, and only then is generation
        /// started with LoadLevelLayout as its callback. Exceptions from GenerateLevel are logged,
        /// not thrown, and isNewRun is cleared either way.
        /// </summary>
        protected virtual void OnLevelGenerationDescriptorReferenceLoaded(UnityEngine.Object asset, LevelDatabase.AssetEntry entry)
        {
            LevelGenerator.Instance.level = asset as LevelGenerationDescriptor;

            onChangeLevel?.Invoke();
            singleton.currentLevelLayout = null;

            allData.GetAllDataDependingOnFlags(CurrentActiveFlags);
            try
            {
                LevelGenerator.Instance.GenerateLevel(LoadLevelLayout, isNewRun, GeneralRoomsOffset);
            }
            catch (Exception e)
            {
                MagicDebug.DebugLogException(e);
            }

            isNewRun = false;
        }

        /// <summary>
        /// Resolves the generator from the reference's GUID, logs name and GUID when missing, and
        /// otherwise unloads everything before loading the descriptor.
        /// </summary>
        public static void LoadGraphAndGenerate(AssetReferenceLevelGenDescriptor level, bool shouldChangeCurrentLevel = false)
        {
            if (!LevelDatabase.GetGenerator(level.Guid, out Generator levelGenEntry))
            {
                Debug.LogError("Couldn't find requested generator in the LevelDatabase. (Name=" + level.name + ", GUID=" + level.Guid + ")");
                return;
            }

            LoadScheduler.UnloadAll(() => { singleton.LoadLevelGenerationDescriptorReference(levelGenEntry); });
        }

        #region Commands

        /// <summary>
        /// Three cases: with a generator level set, everything is unloaded and the level generated
        /// again with isNewRun false; with only a hand-loaded layout, the generator level is
        /// cleared and the same layout loaded again after the unload; with neither, every scene is
        /// reloaded through DebugCommands.
        /// </summary>
        [Command("ReloadLevel", "reload generated", true)]
        public static void ReloadLevel()
        {
            CUDLR.Console.Log("Reloading all...", true);
            if (LevelGenerator.Instance.level != null)
            {
                singleton.currentLevelLayout = null;
                LoadScheduler.UnloadAll(() => { LevelGenerator.Instance.GenerateLevel(LoadLevelLayout, false, singleton.GeneralRoomsOffset); });
            }
            else if (singleton.currentLevelLayout != null)
            {
                LevelGenerator.Instance.level = null;
                LoadScheduler.UnloadAll(() => { LoadLevelLayout(true, singleton.currentLevelLayout); }); 
            }
            else
            {
                DebugCommands.ReloadAllScenes();
            }
        }

        #endregion

        /// <summary>
        /// Resets all per-level tracking before loading the main layout. Key 0 (room 0 of layout 0)
        /// is marked as started because that room is loaded right here. Exceptions from
        /// onStartLoadingLayout listeners are swallowed so loading still goes on, and the first
        /// scene is forced to load synchronously. Distances to the finish room are then computed
        /// for the layout.
        /// </summary>
        protected virtual void Init()
        {
            roomsLoadedCount = 0;

            RegisteredRooms.Clear();
            traversedRooms.Clear();
            loadStartedIndexes.Clear();
            loadStartedIndexes.Add(0);
            loadedRoomsPositions.Clear();
            loadedRooms.Clear();

            additionalLayouts.Clear();
            currentAdditionalLayoutIndex = 1;

            CurrentPlayerRoom = null;

            if (currentLevelLayout != null)
            {
                try
                {
                    onStartLoadingLayout?.Invoke(currentLevelLayout);
                }
                catch (Exception)
                {
                }

                float t = Time.unscaledTime;
                LoadScheduler.singleton.ForceNextSceneLoadingSynchronous = true;

                LoadScheduler.LoadScene(currentLevelLayout.rooms[0].roomDesc, GeneralRoomsOffset,
                    (scene) => OnRoomLoaded(0, null, scene, t, currentLevelLayout, 0, GeneralRoomsOffset), LoadSceneMode.Additive, currentLevelLayout.toSpawnIDs);
            }

            ComputeFinishRoomAndAllDistances();
        }

        /// <summary>
        /// Runs once: merges the flags, subscribes to global flag refreshes, and hooks Clear to the
        /// end of every unload.
        /// </summary>
        private void Start()
        {
            RefreshGlobalFlags();
            FlagCategoryList.RegisterToGlobalFlagRefresh(this);
            LoadSchedulerNotifier.OnUnloadEnd += Clear;
        }

        /// <summary>
        /// Static map from a room to the pooled objects to release when that room is unloaded by
        /// distance; ReleaseAllFromRoom reads it.
        /// </summary>
        public static Dictionary<RoomData, List<GameObject>> releasePerRoom = new Dictionary<RoomData, List<GameObject>>();
        /// <summary>
        /// Empties RoomHandler.roomList after each unload ends so position lookups cannot return
        /// rooms from unloaded scenes.
        /// </summary>
        private void Clear()
        {
            RoomHandler.roomList.Clear();
        }

        /// <summary>
        /// Runs Init again for the current layout; with no layout it does nothing.
        /// </summary>
        public void ForceLoadDebugLayout()
        {

            if (currentLevelLayout != null)
            {
                singleton.Init();
            }
        }

        /// <summary>
        /// Sets up each door of a loaded room from the layout's connection data. A door with no
        /// connection, or one that leads to or from a secret room, has its door objects disabled;
        /// for connected secret doors, the secret door objects of both rooms are linked when the
        /// room on the other side is already loaded. Any other door is a plain passage and has its
        /// wall disabled. A null layout skips all of this.
        /// </summary>
        private void SetupDoors(RoomData loadedRoomData, LevelLayout levelLayout, int roomIndex)
        {
            if (!levelLayout)
            {
                return;
            }
            foreach (RoomData.DoorDataAndPrefab door in loadedRoomData.doorList)
            {
                // The layout connection whose connecting door matches this door's data, or null
                // when the layout has no connection through it.
                var connection = levelLayout.rooms[roomIndex].connections.FirstOrDefault(c => c.connectingDoor.IsSame(door.doorData));

                if (connection == null || levelLayout.rooms[connection.otherNodeGraphIndex].isSecret || levelLayout.rooms[connection.myNodeGraphIndex].isSecret )
                {
                    // The second argument tells DisableObjectsInDoor whether the door has a
                    // connection.
                    loadedRoomData.DisableObjectsInDoor(door, connection != null);

                    if (door.secretRoomGpe == null)
                    {
                        MagicDebug.DebugLogError($"NULL_REF: a door on your secret room or the room leading to it has no secret door gpe");
                        continue;
                    }
                    
                    // An unconnected door has nothing behind it, so its secret door object is
                    // hidden as well.
                    if (connection == null)
                    {
                        door.secretRoomGpe.SetActive(false);
                        continue;
                    }
                        
                    // The room on the other side is found among loaded rooms by graph index. If it
                    // is not loaded yet, nothing is linked now; the link is made when that room
                    // loads and runs this method, since both sides are set up together below.
                    var correspondingRoom = loadedRooms.FirstOrDefault(r => r.runtimeIndexInGraph == connection.otherNodeGraphIndex);

                    if (correspondingRoom != null)
                    {
                        if (!levelLayout) continue;
                        
                        // The matching door on the other side is the other node's connection at
                        // otherRoomDoorIndex.
                        var otherDoorData = levelLayout.rooms[connection.otherNodeGraphIndex].connections[connection.otherRoomDoorIndex].connectingDoor;
                        var correspondingRoomDoor = correspondingRoom.doorList.FirstOrDefault(d => d.doorData.IsSame(otherDoorData));

                        if (correspondingRoomDoor == null)
                        {
                            MagicDebug.DebugLogError("can't find the door object on the room " + levelLayout.rooms[connection.otherNodeGraphIndex].roomDesc.name + " doorPos: "+otherDoorData.localPosition);
                            continue;
                        }
                        
                        // Each side's secret door learns its own room and door, then the opposite
                        // room and door, and only then registers its event.
                        var doorRefs = door.secretRoomGpe.GetComponent<ISetRoomRefrences>();
                        
                        doorRefs.SetRoomDataReferences(loadedRoomData, door);
                        doorRefs.SetOtherDoorReference(correspondingRoom, correspondingRoomDoor);
                        doorRefs.RegisterEvent();
                        
                        if (correspondingRoomDoor.secretRoomGpe == null)
                        {
                            MagicDebug.DebugLogError($"NULL_REF: a door on your secret room or the room leading to it has no secret door gpe");
                            continue;
                        }
                        
                        var otherDoorRefs = correspondingRoomDoor.secretRoomGpe.GetComponent<ISetRoomRefrences>();
                        
                        if (otherDoorRefs == null)
                        {
                            MagicDebug.DebugLogError("can't find the secret door gpe on the room " + levelLayout.rooms[connection.otherNodeGraphIndex].roomDesc.name + " doorPos: "+otherDoorData.localPosition);
                            continue;
                        }
                        
                        otherDoorRefs.SetRoomDataReferences(correspondingRoom, correspondingRoomDoor);
                        otherDoorRefs.SetOtherDoorReference(loadedRoomData, door);
                        otherDoorRefs.RegisterEvent();
                    }
                }
                else
                {
                    loadedRoomData.DisableDoorWall(door);
                }
            }
        }

        /// <summary>
        /// Rooms counted in by OnRoomLoaded and out by RemoveFromUnloadingList, and reset by Init;
        /// EnoughRoomsLoaded compares against it.
        /// </summary>
        private int roomsLoadedCount = 0;

        /// <summary>
        /// Completion callback for every room scene load. It finds the RoomData, records its
        /// layout, graph index and layout index, links close rooms and doors, copies the distance
        /// to the finish, handles the start room, and may register the room so its neighbours load.
        /// It fires onRoomLoaded, and fires onAllRoomsLoaded when the total is reached.
        /// </summary>
        private void OnRoomLoaded(int index, RoomData parentRoom, List<Scene> scenes, float time, LevelLayout levelLayout, int layoutIndex, Vector2 overridePos = default)
        {
            // time is when the load was requested. Results that arrive during an unload, or from a
            // request made before the last unload, belong to a discarded level and are ignored.
            if (LoadSchedulerNotifier.isUnloading || LoadSchedulerNotifier.WasBeforeLastUnload(time)) return;

            RoomData roomData = null;
            foreach (var scene in scenes)
            {
                foreach (var gameObject in scene.GetRootGameObjects())
                {
                    //we never know what other things may have been instantiated through addition loaded scenes.
                    //gather the roomdata. Luckily, that's the room script, and it's also the only one existing in the room.
                    roomData = gameObject.GetComponentInChildren<RoomData>();

                    if (roomData != null)
                    {
                        // The loaded scene's name identifies its Room in the database, which gives
                        // the room its LevelDescriptor for IsRoomLoaded and the unload lookups.
                        Room room = LevelDatabase.GetRoomByName(scene.name);
                        if (room != null)
                        {
                            roomData.LevelDescriptor = room.GetDescriptor<LevelDescriptor>();
                        }

                        break;
                    }
                }

                if (roomData != null)
                {
                    break;
                }
            }

            // Lists every searched scene in the error, e.g. "Searched scenes : A ;B ;".
            if (roomData == null)
            {
                string sceneListString = "Searched scenes : ";

                foreach (var searchedScene in scenes)
                {
                    sceneListString += searchedScene.name + " ;";
                }
                
                Debug.LogError("No room data found in the loaded scenes!" + Environment.NewLine + sceneListString);
                return;
            }

            roomData.LevelLayout = levelLayout;

            loadedRooms.Add(roomData);
            roomData.runtimeIndexInGraph = index;
            roomData.runtimeLayoutIndex = layoutIndex;

            // Fresh lists, because the neighbour and close-room links are rebuilt from the rooms
            // present at load time.
            roomData.neighbors = new List<RoomData>();
            roomData.closeRooms = new List<RoomData>();

            //add close generated rooms 
            for (int i = 0; i < RegisteredRooms.Count; i++)
            {
                if (RegisteredRooms[i] != roomData)
                {
                    // Only registered rooms are compared, and this room is not registered yet, so
                    // it cannot match itself through this list. Links are made in both directions
                    // without duplicates.
                    if (closeDistance * closeDistance >= (RegisteredRooms[i].Center - roomData.Center).sqrMagnitude)
                    {
                        roomData.closeRooms.AddUniqueList(RegisteredRooms[i]);
                        RegisteredRooms[i].closeRooms.AddUniqueList(roomData);
                    }
                }
            }

            SetupDoors(roomData, levelLayout, index);

            if (levelLayout)
            {
                // Set before OnRoomLoaded runs by ComputeFinishRoomAndAllDistances: a hop count, 0
                // for the finish room itself, or -1 when the finish cannot be reached.
                roomData.distanceToFinishRoom = levelLayout.rooms[index].distanceToFinishRoom;
            }

            // The start room of the main layout is treated as entered at once; unused assets are
            // unloaded and a GC is forced at this point.
            if (index == 0 && layoutIndex == 0)
            {
                Resources.UnloadUnusedAssets();
                GcCustomBehavior.ForceGcNowThenDisable();
                onEnterRoom?.Invoke(roomData);
                traversedRooms.Add(roomData);
            }

            // Restored visited indexes are removed once the matching main-layout room has loaded.
            if (visitedRoomsGraphID != null && visitedRoomsGraphID.Contains(index) && layoutIndex == 0)
            {
                visitedRoomsGraphID.Remove(index);
            }

            //RegisterNewRoom should only process one room after the initial room has already been processed to prevent some issue
            if (levelLayout)
            {
                // In LoadConnectedRoomsOfTraversed only room 0 registers here; other rooms wait
                // for the player to enter them in Update.
                if (index == 0 || loadAllRoomsAtOnce != LoadRoomsType.LoadConnectedRoomsOfTraversed ||
                    loadAllRoomsAtOnce == LoadRoomsType.LoadUnloadDependingOnDistance)
                {                      
                    RegisterNewRoom(roomData, levelLayout, layoutIndex, overridePos);
                }
            }
            
            roomsLoadedCount++;

            onRoomLoaded?.Invoke(roomData);

            if (currentLevelLayout)
            {
                // Fires each time the count reaches exactly the sum of rooms in the main and
                // additional layouts, e.g. 12 + 5 = 17.
                if (loadedRooms.Count ==  currentLevelLayout.rooms.Count + additionalLayouts.Sum(l => l.rooms.Count))
                {
                    onAllRoomsLoaded?.Invoke();
                }
            }
        }

        /// <summary>
        /// Each frame, unless an unload is running or there is no player position, this finds the
        /// player's room, passing lastRoom as a hint. A room seen for the first time fires
        /// onEnterRoom, and in connected mode an unregistered room is registered so its neighbours
        /// load. In distance mode the check waits one second of unscaled time; the timer is not set
        /// again afterwards, so after that second the check runs on every frame.
        /// </summary>
        private void Update()
        {
            Vector3 outputPos = Vector3.zero;

            if (!LoadSchedulerNotifier.isUnloading && GetFirstPlayerPosition(out outputPos))
            {
                lastRoom = RoomHandler.GetRoomFromPosition(outputPos, lastRoom);

                if (lastRoom != null)
                {
                    CurrentPlayerRoom = lastRoom;
                    if (!traversedRooms.Contains(lastRoom))
                    {
                        onEnterRoom?.Invoke(lastRoom);
                        traversedRooms.Add(lastRoom);
                    }

                    if (loadAllRoomsAtOnce == LoadRoomsType.LoadConnectedRoomsOfTraversed)
                    {
                        // Registers with layout index 0 and a zero offset, so the neighbours it
                        // loads are those of the main layout at its own positions.
                        if (!RegisteredRooms.Contains(lastRoom))
                            RegisterNewRoom(lastRoom, currentLevelLayout, 0);
                    }
                }

                if (loadAllRoomsAtOnce == LoadRoomsType.LoadUnloadDependingOnDistance)
                {
                    if (nextCheckLoadRoom <= 0)
                        CheckFarAndCloseRooms();
                    else
                        nextCheckLoadRoom -= Time.unscaledDeltaTime;
                }
            }
        }

        

        /// <summary>
        /// Result of the last position lookup, which may be null; it is passed back as the hint on
        /// the next frame.
        /// </summary>
        private RoomData lastRoom;

        float nextCheckLoadRoom = 1;

        /// <summary>
        /// Pooled LoadInfo objects for load candidates; each one goes back to the pool once its
        /// load has been issued or dropped.
        /// </summary>
        ClassPool<LoadInfo> loadInfosPool = new ClassPool<LoadInfo>(5, false);

        /// <summary>
        /// Load candidates collected during one CheckFarAndCloseRooms pass; cleared at the end of
        /// the pass.
        /// </summary>
        List<LoadInfo> currentLoadInfos = new List<LoadInfo>();
        List<LevelDescriptor> toUnloadLevelDesc = new List<LevelDescriptor>();

        /// <summary>
        /// Unload entries whose scene unload is still in progress; rooms listed here are neither
        /// loaded nor queued for unload again until RemoveFromUnloadingList drops them.
        /// </summary>
        List<LoadInfo> beingUnloaded = new List<LoadInfo>();

        /// <summary>
        /// One room of one layout to load or unload; roomData is set only for loaded rooms, and
        /// levelDesc only once an unload has found the room's descriptor.
        /// </summary>
        public class LoadInfo
        {
            public RoomNode roomNode;
            public LevelLayout levelLayout;
            public RoomData roomData;
            public LevelDescriptor levelDesc;

            public LoadInfo()
            {

            }

            /// <summary>
            /// Copies roomNode, levelLayout and roomData so a load callback holds its own values
            /// after the pooled instance is returned and reused.
            /// </summary>
            public LoadInfo(LoadInfo clone)
            {
                this.roomNode = clone.roomNode;
                this.levelLayout = clone.levelLayout;
                this.roomData = clone.roomData;
            }
        }

        /// <summary>
        /// Distance-mode pass. The player's current room and its direct neighbours are queued if
        /// not yet started, at any distance. Every layout is then scanned for unloaded rooms within
        /// the load radius and registered rooms beyond the unload radius. The lists are filtered,
        /// the loads are issued, and the far rooms' pooled objects are released before their scenes
        /// are unloaded.
        /// </summary>
        public void CheckFarAndCloseRooms()
        {
            if (CurrentPlayerRoom)
            {
                // Exceptions while reading the current room's node, such as an index outside the
                // layout, are swallowed so the distance scan below still runs.
                try
                {
                    RoomNode thisRoom = CurrentPlayerRoom.LevelLayout.rooms[CurrentPlayerRoom.runtimeIndexInGraph];
                    if (thisRoom != null)
                    {
                        if (!loadStartedIndexes.Contains(1000 * GetLayoutIndex(CurrentPlayerRoom.LevelLayout) + thisRoom.graphIndex))
                        {
                            LoadInfo loadInfo = loadInfosPool.GetNextAvailable();
                            loadInfo.roomNode = thisRoom;
                            loadInfo.levelLayout = CurrentPlayerRoom.LevelLayout;
                            currentLoadInfos.Add(loadInfo);
                        }

                        for (int i = 0; i < thisRoom.connections.Count; i++)
                        {
                            if (!loadStartedIndexes.Contains(1000 * GetLayoutIndex(CurrentPlayerRoom.LevelLayout) + CurrentPlayerRoom.LevelLayout.rooms[thisRoom.connections[i].otherNodeGraphIndex].graphIndex))
                            {
                                LoadInfo loadInfo = loadInfosPool.GetNextAvailable();
                                loadInfo.roomNode = CurrentPlayerRoom.LevelLayout.rooms[thisRoom.connections[i].otherNodeGraphIndex];
                                loadInfo.levelLayout = CurrentPlayerRoom.LevelLayout;
                                currentLoadInfos.Add(loadInfo);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                   
                }
                


            }
            else
            {
                return;
            }
          
            // Unload entries are new objects rather than pooled ones because they must last until
            // the async unload completes.
            List<LoadInfo> farToUnLoad = new List<LoadInfo>();

            CheckLevelLayoutFarCloseLevels(currentLevelLayout, 0, farToUnLoad);

            for (int a = 0; a < additionalLayouts.Count; a++)
            {
                CheckLevelLayoutFarCloseLevels(additionalLayouts[a], 1 + a, farToUnLoad);
            }


            // Drops unload candidates whose node is already being unloaded.
            for (int i = 0; i < farToUnLoad.Count; i++)
            {
                for (int j = 0; j < beingUnloaded.Count; j++)
                {
                    if (beingUnloaded[j].roomNode == farToUnLoad[i].roomNode)
                    {
                        farToUnLoad.RemoveAt(i);
                        i--;
                        break;
                    }
                }
            }

            // Filters load candidates: a node being unloaded, a node also marked far, or a node
            // that appears again later in this list is dropped. Removing index 0 makes i become
            // -1, so the i < 0 checks skip the rest of this pass through the loop.
            for (int i = 0; i < currentLoadInfos.Count; i++)
            {
                for (int j = 0; j < beingUnloaded.Count; j++)
                {
                    if (beingUnloaded[j].roomNode == currentLoadInfos[i].roomNode)
                    {
                        loadInfosPool.PutBackAvailable(currentLoadInfos[i]);
                        currentLoadInfos.RemoveAt(i);
                        i--;
                        break;
                    }
                }

                if (i < 0) continue;

                //if a farload info with the same room node exists, remove it
                for (int j = 0; j < farToUnLoad.Count; j++)
                {
                    if (farToUnLoad[j].roomNode == currentLoadInfos[i].roomNode)
                    {
                        loadInfosPool.PutBackAvailable(currentLoadInfos[i]);
                        currentLoadInfos.RemoveAt(i);
                        i--;
                        break;
                    }
                }

                if (i < 0) continue;

                for (int j = 0; j < currentLoadInfos.Count; j++)
                {
                    if (i != j && currentLoadInfos[j].roomNode == currentLoadInfos[i].roomNode)
                    {
                        loadInfosPool.PutBackAvailable(currentLoadInfos[i]);
                        currentLoadInfos.RemoveAt(i);
                        i--;
                        break;
                    }
                }
            }

            // Each remaining candidate is marked started, copied for its callback, and loaded at
            // layout position + node position, and the pooled entry goes back right away. The
            // layout position is passed as the offset, so neighbours registered later line up with
            // this layout.
            for (int i = 0; i < currentLoadInfos.Count; i++)
            {

                float t = Time.unscaledTime;
                Vector2 offsetedPos = currentLoadInfos[i].levelLayout.position + currentLoadInfos[i].roomNode.position;
                loadStartedIndexes.Add(1000 * GetLayoutIndex(currentLoadInfos[i].levelLayout) + currentLoadInfos[i].roomNode.graphIndex);

                LoadInfo currentLoadInfo = new LoadInfo(currentLoadInfos[i]);


                LoadScheduler.LoadScene(currentLoadInfo.roomNode.roomDesc, offsetedPos,
                        scene => OnRoomLoaded(currentLoadInfo.roomNode.graphIndex, null, scene, t, currentLoadInfo.levelLayout, GetLayoutIndex(currentLoadInfo.levelLayout), currentLoadInfo.levelLayout.position)
                    , LoadSceneMode.Additive, currentLevelLayout.toSpawnIDs);

                loadInfosPool.PutBackAvailable(currentLoadInfos[i]);
            }

            currentLoadInfos.Clear();
            toUnloadLevelDesc.Clear();
            // All far rooms are marked as being unloaded before their unload starts, so the next
            // pass does not queue them again.
            for (int i = 0; i < farToUnLoad.Count; i++)
            {
                beingUnloaded.Add(farToUnLoad[i]);
            }

            // The room's scene name is turned into its level name to find its LevelDescriptor,
            // which is removed from ResourceManager's loaded set and stored on the entry. A room
            // that throws or is not found is skipped here but still goes through the bookkeeping
            // in the callback.
            for (int i = 0; i < farToUnLoad.Count; i++)
            {
                try
                {
                    string convertedLevelName = ConvertRoomNameToLevelName(farToUnLoad[i].roomNode.roomDesc.name);

                    if (!string.IsNullOrEmpty(convertedLevelName))
                    {
                        Room room = LevelDatabase.GetRoomByName(convertedLevelName);
                        if (room != null)
                        {
                            LevelDescriptor levelDescriptor = room.GetDescriptor<LevelDescriptor>();

                            toUnloadLevelDesc.Add(levelDescriptor);

                            ResourceManager.singleton.currentlyLoadedLevels.Remove(levelDescriptor);
                            farToUnLoad[i].levelDesc = levelDescriptor;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // Nothing is released or unloaded unless at least one descriptor was found. The
            // callback gets a copy of farToUnLoad and clears the bookkeeping only after the scenes
            // are gone.
            if (toUnloadLevelDesc.Count > 0)
            {
                for (int i = 0; i < farToUnLoad.Count; i++)
                {
                    ReleaseAllFromRoom(farToUnLoad[i].roomData);
                }

                LoadScheduler.UnloadScenes(new List<LevelDescriptor>(toUnloadLevelDesc), () =>
                {
                    RemoveFromUnloadingList(new List<LoadInfo>(farToUnLoad));
                }, true);

            }
        }
        
        public static void ReleaseAllFromRoom(RoomData roomFrom)
        {
            if (releasePerRoom.TryGetValue(roomFrom, out List<GameObject> objToRelease) && objToRelease != null)
            {
                for (int i = 0; i < objToRelease.Count; i++)
                {
                    if (toDoOnReleasePooledFromUnloadedRoom != null)
                    {
                        toDoOnReleasePooledFromUnloadedRoom(objToRelease[i]);
                    }
                    PoolManager.Release(objToRelease[i], false);
                }
            }
        }

        /// <summary>
        /// Loads a single room outside the distance pass, using the same key rule; e.g. graph index
        /// 4 of the main layout is key 4, and if that key is already started the call does nothing.
        /// </summary>
        public void LoadFromLoadInfo(LoadInfo loadInfo)
        {
            int roomIndex = 1000 * GetLayoutIndex(loadInfo.levelLayout) + loadInfo.roomNode.graphIndex;
            if (loadStartedIndexes.Contains(roomIndex))
            {
                return;
            }

            float time = Time.unscaledTime;
            var offsetedPos = loadInfo.levelLayout.position + loadInfo.roomNode.position;
            loadStartedIndexes.Add(roomIndex);

            LoadInfo currentLoadInfo = new LoadInfo(loadInfo);

            LoadScheduler.LoadScene(currentLoadInfo.roomNode.roomDesc, offsetedPos, scene => 
                OnRoomLoaded(currentLoadInfo.roomNode.graphIndex, null, scene, time, currentLoadInfo.levelLayout, GetLayoutIndex(currentLoadInfo.levelLayout), currentLoadInfo.levelLayout.position)
                , LoadSceneMode.Additive, currentLevelLayout.toSpawnIDs);
        }

        /// <summary>
        /// Linear search of loaded rooms by LevelDescriptor reference.
        /// </summary>
        public bool IsRoomLoaded(LevelDescriptor desc)
        {
            for (int i = 0; i < loadedRooms.Count; i++)
            {
                if (loadedRooms[i].LevelDescriptor == desc)
                {
                    return true;
                }
            }


            return false;
        }

        /// <summary>
        /// Trims the name at the first "_room", then at "_Room", then at ".ld", matching case, so a
        /// name like "Cave_room03.ld" gives "Cave" and "Forest.ld" gives "Forest".
        /// </summary>
        private string ConvertRoomNameToLevelName(string toConvert)
        {
            if (toConvert.Contains("_room"))
            {
                toConvert = toConvert.Substring(0, toConvert.IndexOf("_room"));
            }
            if (toConvert.Contains("_Room"))
            {
                toConvert = toConvert.Substring(0, toConvert.IndexOf("_Room"));
            }
            if (toConvert.Contains(".ld"))
            {
                toConvert = toConvert.Substring(0, toConvert.IndexOf(".ld"));
            }

            return toConvert;
        }


        /// <summary>
        /// Undoes the tracking for unloaded rooms: the key is freed so the room can load again, the
        /// room leaves loadedRooms and RegisteredRooms, the count drops, and its beingUnloaded
        /// entry goes. Then pooled assets of each unloaded level are unloaded unless a still-loaded
        /// room uses the same level; the list is built after the removals, so it holds only the
        /// remaining rooms.
        /// </summary>
        private void RemoveFromUnloadingList(List<LoadInfo> farToUnLoad)
        {
            for (int i = 0; i < farToUnLoad.Count; i++)
            {
                loadStartedIndexes.Remove(1000 * GetLayoutIndex(farToUnLoad[i].levelLayout) + farToUnLoad[i].roomNode.graphIndex);
                loadedRooms.Remove(farToUnLoad[i].roomData);
                RegisteredRooms.Remove(farToUnLoad[i].roomData);
                roomsLoadedCount--;
                for (int j = 0; j < beingUnloaded.Count; j++)
                {
                    if (beingUnloaded[j].roomNode == farToUnLoad[i].roomNode)
                    {
                        beingUnloaded.RemoveAt(j);
                        break;
                    }
                }
            }

            var loadedLevels = GetCurrentlyLoadedRooms();
            for (int i = 0; i < farToUnLoad.Count; i++)
            {
                LoadScheduler.singleton.UnloadPooledFromRoomIfNotInOthers(farToUnLoad[i].levelDesc, loadedLevels);
            }
        }

        /// <summary>
        /// Shared buffer: each GetCurrentlyLoadedRooms call clears and refills it, so the returned
        /// list changes on the next call.
        /// </summary>
        List<LevelDescriptor> loadedLevelsBuffer = new List<LevelDescriptor>();
        /// <summary>
        /// Maps every loaded room to its LevelDescriptor through its node's name in the layout.
        /// Rooms whose lookup throws or finds nothing are left out.
        /// </summary>
        private List<LevelDescriptor> GetCurrentlyLoadedRooms()
        {
            loadedLevelsBuffer.Clear();
            for (int i = 0; i < loadedRooms.Count; i++)
            {
                try
                {
                    string convertedLevelName = ConvertRoomNameToLevelName(loadedRooms[i].LevelLayout.rooms[loadedRooms[i].runtimeIndexInGraph].roomDesc.name);
                    if (!string.IsNullOrEmpty(convertedLevelName))
                    {
                        Room room = LevelDatabase.GetRoomByName(convertedLevelName);
                        if (room != null)
                        {
                            LevelDescriptor levelDescriptor = room.GetDescriptor<LevelDescriptor>();

                            if (levelDescriptor)
                                loadedLevelsBuffer.Add(levelDescriptor);
                        }
                    }
                }
                catch (Exception)
                {
                   
                }

            }

            return loadedLevelsBuffer;
        }

        /// <summary>
        /// 0 for the main layout, i + 1 for additionalLayouts[i], and -1 for a layout this manager
        /// does not hold.
        /// </summary>
        int GetLayoutIndex(LevelLayout levelLayout)
        {
            if (levelLayout == currentLevelLayout)
            {
                return 0;
            }

            for (int i = 0; i < additionalLayouts.Count; i++)
            {
                if (additionalLayouts[i] == levelLayout)
                {
                    return i + 1;
                }
            }

            return -1;
        }


        /// <summary>
        /// The player position comes from the subclass; its z is dropped when it is compared as a
        /// Vector2. A registered room that may be unloaded by distance is queued for unload when
        /// its CachedPos is farther than the unload radius, and a registered room is never queued
        /// for load. A room not yet started is queued for load when its world position (layout
        /// position + node position) is within the load radius.
        /// </summary>
        private void CheckLevelLayoutFarCloseLevels(LevelLayout levelL, int layoutIndex, List<LoadInfo> farToUnLoad)
        {
            GetFirstPlayerPosition(out Vector3 playerPos);

            for (int i = 0; i < levelL.rooms.Count; i++)
            {
                var alreadyLoadedRoom = RegisteredRooms.FirstOrDefault(r => r.runtimeIndexInGraph == levelL.rooms[i].graphIndex && r.runtimeLayoutIndex == layoutIndex);

                if (alreadyLoadedRoom != null && RegisteredRooms.Contains(alreadyLoadedRoom) && alreadyLoadedRoom.canBeUnloadedWithDistance)
                {
                    if (Vector2.Distance(alreadyLoadedRoom.CachedPos,  playerPos) > distanceFromPlayerUnloadRoom)
                    {
                        LoadInfo loadInfo = new LoadInfo();

                        loadInfo.roomNode = levelL.rooms[i];
                        loadInfo.levelLayout = levelL;
                        loadInfo.roomData = alreadyLoadedRoom;
                        farToUnLoad.Add(loadInfo);

                    }

                    continue;
                }

                //Not loaded room, check if we can load them
                if (!loadStartedIndexes.Contains(1000 * layoutIndex + levelL.rooms[i].graphIndex))
                {
                    if (Vector2.Distance(levelL.rooms[i].position + levelL.position, playerPos) < distanceFromPlayerLoadRoom)
                    {

                        LoadInfo currentLoadInfo = loadInfosPool.GetNextAvailable();

                        currentLoadInfo.roomNode = levelL.rooms[i];
                        currentLoadInfo.levelLayout = levelL;

                        currentLoadInfos.Add(currentLoadInfo);
                    }
                }

            }
        }

        /// <summary>
        /// Does nothing during an unload. Registers the room and copies its node's category. Each
        /// neighbour already registered in the same layout is linked both ways as neighbour and
        /// close room. Outside distance mode, a neighbour not yet started is marked started and
        /// loaded at overridePos + its node position once the indexes pass the range check. The
        /// callback passes the same layout, layout index and offset on, so the chain stays in one
        /// layout.
        /// </summary>
        private void RegisterNewRoom(RoomData currentRoom, LevelLayout levelLayout, int layoutIndex, Vector2 overridePos = default)
        {
            if (LoadSchedulerNotifier.isUnloading)
            {
                return;
            }
            RegisteredRooms.AddUniqueList(currentRoom);

            RoomNode rNode = levelLayout.rooms[currentRoom.runtimeIndexInGraph];
            currentRoom.roomCategory = rNode.roomCategory;

            //Go around the roomNode to find neighbors
            for (int i = 0; i < rNode.connections.Count; i++)
            {
                var connection = rNode.connections[i];

                RoomNode otherRoomNode = levelLayout.rooms[connection.otherNodeGraphIndex];
                var otherRoomDoorData = otherRoomNode.connections[connection.otherRoomDoorIndex].connectingDoor;

                RoomData neighborsIfExists = RegisteredRooms.FirstOrDefault(r => r.runtimeIndexInGraph == connection.otherNodeGraphIndex && r.runtimeLayoutIndex == layoutIndex);

                if (neighborsIfExists != null)
                {
                    currentRoom.neighbors.Add(neighborsIfExists);
                    neighborsIfExists.neighbors.Add(currentRoom);

                    currentRoom.closeRooms.AddUniqueList(neighborsIfExists);
                    neighborsIfExists.closeRooms.AddUniqueList(currentRoom);

                    continue;
                }            
                if (loadAllRoomsAtOnce != LoadRoomsType.LoadUnloadDependingOnDistance && !loadStartedIndexes.Contains(1000 * layoutIndex + otherRoomNode.graphIndex))
                {
                    if (connection.otherNodeGraphIndex >= 0 && connection.otherNodeGraphIndex < levelLayout.rooms.Count && otherRoomNode != null &&
                        connection.otherRoomDoorIndex >= 0 && connection.otherRoomDoorIndex < levelLayout.rooms.Count && otherRoomDoorData != null )
                    {
                        var targetPos = overridePos + otherRoomNode.position;
                        float t = Time.unscaledTime;

                        loadStartedIndexes.Add(1000 * layoutIndex + otherRoomNode.graphIndex);

                        LoadScheduler.LoadScene(otherRoomNode.roomDesc, targetPos,
                            scene => OnRoomLoaded(otherRoomNode.graphIndex, currentRoom, scene, t, levelLayout, layoutIndex, overridePos), LoadSceneMode.Additive, currentLevelLayout.toSpawnIDs);
                    }
                }
            }
        }

        /// <summary>
        /// Use to get a target position to spawn a room depending on another room and skip the conversion from localPos to worldPos by default
        /// <para> otherRoom : is the position of the other room </para>
        /// <para> myDoor : is the position of the door you want to connect in local offset</para>
        /// <para> otherRoomDoor : is the position of the other room door in local offset</para>
        /// </summary>
        public Vector2 GetPositionToSpawnOn(Vector2 otherRoom, DoorData myDoor, DoorData otherRoomDoor)
        {
            Vector2 decal = new Vector2(0, 0);
            Vector2 decalOfOldRoom = new Vector2(0, 0);

            // The extra unit offset depends on the other door's orientation, so the new room lies
            // beyond that door: Up and Right add 1 on the other side; Down and Left subtract 1. For
            // example, other room at (10,0), other door local (3,5) facing UP, my door local (3,0)
            // gives (13,6) − (3,0) = (10,6).
            switch (otherRoomDoor.orientation)
            {
                case Door.Orientation.Up:
                    decal.y = 1;
                    break;
                case Door.Orientation.Right:
                    decal.x = 1;
                    break;
                case Door.Orientation.Down:
                    decalOfOldRoom.y = 1;
                    break;
                case Door.Orientation.Left:
                    decalOfOldRoom.x = 1;
                    break;
            }
            return (otherRoom + otherRoomDoor.localPosition + decal - (myDoor.localPosition + decalOfOldRoom));
        }

        /// <summary>
        /// Finds the first finish room, then runs a fresh depth-first search from every node and
        /// stores its hop count: 0 for the finish room itself, -1 if it cannot be reached. With no
        /// finish room, the stored distances are left as they were. startToEndCount then takes the
        /// first start room's distance, or stays 0 when there is no start room.
        /// </summary>
        public void ComputeFinishRoomAndAllDistances()
        {
            currentLevelLayout.finishNode = null;
            for (int i = 0; i < currentLevelLayout.rooms.Count; i++)
            {
                if (currentLevelLayout.rooms[i].isFinishRoom)
                {
                    currentLevelLayout.finishNode = currentLevelLayout.rooms[i];
                    break;
                }
            }

            List<RoomNode> linkAlreadyVisited = new List<RoomNode>();

            if (currentLevelLayout.finishNode != null)
            {

                for (int i = 0; i < currentLevelLayout.rooms.Count; i++)
                {
                    linkAlreadyVisited.Clear();
                    int dist = 0;

                    dist = ComputeDistanceRecursive(currentLevelLayout.rooms[i], currentLevelLayout, dist, linkAlreadyVisited, currentLevelLayout.finishNode);
                    currentLevelLayout.rooms[i].distanceToFinishRoom = dist;
                }
            }

            currentLevelLayout.startToEndCount = 0;
            RoomNode startNode = null;

            for (int i = 0; i < currentLevelLayout.rooms.Count; i++)
            {
                if (currentLevelLayout.rooms[i].isStartRoom)
                {
                    startNode = currentLevelLayout.rooms[i];
                    break;
                }
            }

            if (startNode != null)
            {
                currentLevelLayout.startToEndCount = startNode.distanceToFinishRoom;
            }
        }

        /// <summary>
        /// Depth-first search for the hop count from rn to target, returning -1 when target is
        /// unreachable. linkAlreadyVisited holds only the current path, as each branch is taken off
        /// it once searched, so every route is tried and the result is the shortest.
        /// </summary>
        private int ComputeDistanceRecursive(RoomNode rn, LevelLayout l, int currentDist, List<RoomNode> linkAlreadyVisited, RoomNode target)
        {
            linkAlreadyVisited.AddUniqueList(rn);

            if (rn == target)
            {
                return currentDist;
            }


            // Children are one hop farther: with A–B–C and target C, A starts at 0, B is searched
            // with 1 and C returns 2.
            currentDist++;

            // int.MaxValue marks that no branch has reached the target yet; it turns into -1
            // below.
            int dist = int.MaxValue;

            for (int i = 0; i < rn.connections.Count; i++)
            {
                var c = l.rooms[rn.connections[i].otherNodeGraphIndex];

                if (!linkAlreadyVisited.ContainsCustom(c))
                {


                    int tmpdist = ComputeDistanceRecursive(c, l, currentDist, linkAlreadyVisited, target);
                    // Taking the child off the path after its search lets other branches pass
                    // through it.
                    linkAlreadyVisited.Remove(c);
                    if (tmpdist != -1)
                    {
                        if (dist > tmpdist)
                        {
                            dist = tmpdist;
                        }
                    }
                }
            }

            if (dist != int.MaxValue)
            {
                return dist;
            }

            return -1;
        }

        /// <summary>
        /// True once enough rooms have loaded. With forceTrueWhenBadLayout it is also true when
        /// there is no layout or the layout has fewer rooms than requested, e.g. 10 wanted from a
        /// 6-room layout, so a caller waiting on this cannot wait forever.
        /// </summary>
        public bool EnoughRoomsLoaded(int desiredRoomCount, bool forceTrueWhenBadLayout)
        {
            return (roomsLoadedCount >= desiredRoomCount || (forceTrueWhenBadLayout && ((currentLevelLayout == null || currentLevelLayout.rooms.Count < desiredRoomCount))));
        }

        
        /// <summary>
        /// Everything is unloaded first; only after that does the callback fire onGoBackMainMenu
        /// and load the main menu scene additively.
        /// </summary>
        public virtual void GoBackToMainMenu(Action<List<Scene>> callBack)
        {
            LoadScheduler.UnloadAll(() =>
            {
                UnloadToGoMainMenuCallback(callBack);
            });
        }

        protected virtual void UnloadToGoMainMenuCallback(Action<List<Scene>> callBack)
        {
            onGoBackMainMenu?.Invoke();
            LoadScheduler.LoadScene(mainMenu.SceneGuid, callBack, LoadSceneMode.Additive);
        }

        /// <summary>
        /// Replaces the slot's LevelManager data each save. Only graph indexes are stored, in entry
        /// order, with no layout index.
        /// </summary>
        public void FillDataToSave()
        {
            var savedData = ((MultiSlotSavedData)SaveManager.GetAllSavedData()).GetCurrentSlotData<BasicRoomEditorSlotData>();

            savedData.levelManagerSaveData = new LevelManagerSaveData();
            savedData.levelManagerSaveData.visitedRoomIndexes = new List<int>();
            foreach (var room in traversedRooms)
            {
                savedData.levelManagerSaveData.visitedRoomIndexes.Add(room.runtimeIndexInGraph);
            }

            // With no generation descriptor set, as with a hand-loaded layout, no level is saved.
            savedData.levelManagerSaveData.currentLevel = LevelGenerator.Instance.level ? LevelGenerator.Instance.level.name : null;

            savedData.levelManagerSaveData.save_runBannedRoomGUIDs =
                LevelGenerator.Instance.GetRunBannedRooms();
        }

        /// <summary>
        /// Restored visited indexes; OnRoomLoaded removes each one when the matching main-layout
        /// room loads.
        /// </summary>
        List<int> visitedRoomsGraphID;

        /// <summary>
        /// Does nothing when the slot has no LevelManager data. The visited list is kept as the
        /// same list object the save data holds, so later removals change it too. A missing banned
        /// list is replaced with an empty one before it is passed to the generator.
        /// </summary>
        public void ApplyLoadedData()
        {
            var savedData = ((MultiSlotSavedData)SaveManager.GetAllSavedData()).GetCurrentSlotData<BasicRoomEditorSlotData>();

            if (savedData.levelManagerSaveData == null)
            {
                return;
            }
            visitedRoomsGraphID = savedData.levelManagerSaveData.visitedRoomIndexes;

            if (savedData.levelManagerSaveData.save_runBannedRoomGUIDs == null)
                savedData.levelManagerSaveData.save_runBannedRoomGUIDs = new List<string>();

            LevelGenerator.Instance.SetRunBannedRooms(savedData.levelManagerSaveData.save_runBannedRoomGUIDs);
        }
    }
}
