using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Magic.Generator;
using Magic.Packages.MagicLoading.Runtime.Data;
using Magic.Packages.MagicLoading.Runtime.Loading;
using MagicLibrary;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DefaultNamespace.General
{
    /// <summary>
    /// Loads scenes through the SceneManager, one request a frame, a forced-synchronous one ahead of
    /// the queue, places them where they were asked for, and unloads them with a callback once they
    /// are gone.
    /// </summary>
    public class LoadScheduler : SingletonMagic<LoadScheduler>
    {
        /// <summary>
        /// A scene loaded through the scheduler, with the level and position it was loaded for.
        /// </summary>
        public class LoadedScene
        {
            public Scene scene;
            public string sceneName;
            public LevelDescriptor level;
            public Vector2 position;
        }

        private class Request
        {
            public string sceneName;
            public LevelDescriptor level;
            public Vector2 position;
            public Action<List<Scene>> onLoaded;
            public LoadSceneMode mode;
        }

        public bool ForceNextSceneLoadingSynchronous { get; set; }

        public List<LoadedScene> loadedScenes = new List<LoadedScene>();

        private readonly Queue<Request> requests = new Queue<Request>();

        /// <summary>
        /// The forced-synchronous request; as SceneManager.LoadScene, it loads at the next frame.
        /// </summary>
        private Request synchronousRequest;

        /// <summary>
        /// Where the scene being loaded goes; MoveAllRootObject uses it once.
        /// </summary>
        private Vector2? positionOfLoadingScene;

        public static void LoadScene(LevelDescriptor level, Vector2 position, Action<List<Scene>> onLoaded, LoadSceneMode mode)
        {
            if (level == null)
            {
                Debug.LogError("No level to load at " + position);
                return;
            }

            singleton.Schedule(new Request { sceneName = level.name, level = level, position = position, onLoaded = onLoaded, mode = mode });
        }

        /// <summary>
        /// Loads the level of the room; the rooms' spawners read the spawn ids from the layout.
        /// </summary>
        public static void LoadScene(RoomDescriptor roomDescriptor, Vector2 position, Action<List<Scene>> onLoaded, LoadSceneMode mode, List<int> toSpawnIDs)
        {
            LoadScene(LevelDatabase.GetDescriptor<LevelDescriptor>(roomDescriptor), position, onLoaded, mode);
        }

        public static void LoadScene(string sceneName, Action<List<Scene>> onLoaded, LoadSceneMode mode)
        {
            singleton.Schedule(new Request { sceneName = sceneName, onLoaded = onLoaded, mode = mode });
        }

        /// <summary>
        /// Loads a scene again where it was, for the same level.
        /// </summary>
        public static void LoadScene(LoadedScene loaded, Action<List<Scene>> onLoaded)
        {
            singleton.Schedule(new Request { sceneName = loaded.sceneName, level = loaded.level, position = loaded.position, onLoaded = onLoaded, mode = LoadSceneMode.Additive });
        }

        private void Schedule(Request request)
        {
            if (ForceNextSceneLoadingSynchronous)
            {
                ForceNextSceneLoadingSynchronous = false;
                synchronousRequest = request;
            }
            else
            {
                requests.Enqueue(request);
            }
        }

        private void Update()
        {
            if (synchronousRequest != null)
            {
                var request = synchronousRequest;
                synchronousRequest = null;
                Load(request);
            }
            else if (requests.Count > 0)
            {
                Load(requests.Dequeue());
            }
        }

        private void Load(Request request)
        {
            positionOfLoadingScene = request.position;
            var scene = SceneManager.LoadScene(request.sceneName, new LoadSceneParameters(request.mode));
            positionOfLoadingScene = null;
            if (!scene.IsValid())
            {
                return;
            }

            loadedScenes.Add(new LoadedScene { scene = scene, sceneName = request.sceneName, level = request.level, position = request.position });
            if (request.level != null)
            {
                ResourceManager.singleton.currentlyLoadedLevels.Add(request.level);
            }

            request.onLoaded?.Invoke(new List<Scene> { scene });
        }

        /// <summary>
        /// Moves the root objects of the scene being loaded to where it was asked to load; a scene
        /// loaded without the scheduler stays where it is.
        /// </summary>
        public void MoveAllRootObject(Scene scene)
        {
            if (positionOfLoadingScene == null)
            {
                return;
            }

            foreach (var root in scene.GetRootGameObjects())
            {
                root.transform.position += (Vector3)positionOfLoadingScene.Value;
            }

            positionOfLoadingScene = null;
        }

        /// <summary>
        /// Unloads every scene the scheduler loaded, with the pools only they used, and drops the
        /// pending loads; onUnloaded runs once they are gone.
        /// </summary>
        public static void UnloadAll(Action onUnloaded)
        {
            LoadSchedulerNotifier.NotifyUnloadStart();
            singleton.requests.Clear();
            singleton.synchronousRequest = null;
            var operations = singleton.loadedScenes.Select(l => SceneManager.UnloadSceneAsync(l.scene)).ToList();
            foreach (var loaded in singleton.loadedScenes)
            {
                PoolManager.ReleaseScene(loaded.sceneName);
            }

            singleton.loadedScenes.Clear();
            ResourceManager.singleton.currentlyLoadedLevels.Clear();
            singleton.StartCoroutine(WaitForUnload(operations, () =>
            {
                LoadSchedulerNotifier.NotifyUnloadEnd();
                onUnloaded?.Invoke();
            }));
        }

        /// <summary>
        /// Unloads one loaded scene for each level given; with unloadUnusedAssets, unused assets are
        /// freed after.
        /// </summary>
        public static void UnloadScenes(List<LevelDescriptor> levels, Action onUnloaded, bool unloadUnusedAssets)
        {
            var operations = new List<AsyncOperation>();
            foreach (var level in levels)
            {
                var loaded = singleton.loadedScenes.FirstOrDefault(l => l.level == level);
                if (loaded != null)
                {
                    singleton.loadedScenes.Remove(loaded);
                    operations.Add(SceneManager.UnloadSceneAsync(loaded.scene));
                }
            }

            singleton.StartCoroutine(WaitForUnload(operations, () =>
            {
                if (unloadUnusedAssets)
                {
                    Resources.UnloadUnusedAssets();
                }

                onUnloaded?.Invoke();
            }));
        }

        private static IEnumerator WaitForUnload(List<AsyncOperation> operations, Action then)
        {
            while (operations.Any(o => !o.isDone))
            {
                yield return null;
            }

            then();
        }

        /// <summary>
        /// The pools used by the level's scene are freed when no loaded room uses that level.
        /// </summary>
        public void UnloadPooledFromRoomIfNotInOthers(LevelDescriptor level, List<LevelDescriptor> stillLoaded)
        {
            if (level != null && !stillLoaded.Contains(level))
            {
                PoolManager.ReleaseScene(level.name);
            }
        }
    }
}
