// Stand-in for UnityEngine.SceneManagement: a scene's content is built by the code the host
// registered for its name (as Unity would deserialize the scene file). New objects land in the
// scene being loaded, their Awake runs once the scene is built, and unloading destroys them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct LoadSceneParameters
	{
		public LoadSceneMode loadSceneMode;

		public LoadSceneParameters( LoadSceneMode mode ) => loadSceneMode = mode;
	}

	public struct Scene : IEquatable<Scene>
	{
		internal int handle;

		public string name => SceneManager.names.TryGetValue( handle, out var n ) ? n : null;
		public bool IsValid() => handle != 0;

		public GameObject[] GetRootGameObjects()
		{
			var h = handle;
			return Engine.gameObjects.Where( g => g.scene.handle == h && g.transform.parent == null ).ToArray();
		}

		public bool Equals( Scene other ) => handle == other.handle;
		public override bool Equals( object o ) => o is Scene s && Equals( s );
		public override int GetHashCode() => handle;
		public static bool operator ==( Scene a, Scene b ) => a.handle == b.handle;
		public static bool operator !=( Scene a, Scene b ) => a.handle != b.handle;
	}

	public static class SceneManager
	{
		internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		internal static readonly Dictionary<int, string> names = new Dictionary<int, string>();
		internal static readonly List<int> loaded = new List<int>();
		internal static readonly List<int> loading = new List<int>();
		static int nextHandle;
		static Scene active;

		internal static Scene SceneForNewObjects => loading.Count > 0 ? new Scene { handle = loading[ loading.Count - 1 ] } : active;

		internal static void Reset()
		{
			names.Clear();
			loaded.Clear();
			loading.Clear();
			active = NewScene( "Untitled" );
		}

		static Scene NewScene( string sceneName )
		{
			var scene = new Scene { handle = ++nextHandle };
			names[ scene.handle ] = sceneName;
			loaded.Add( scene.handle );
			return scene;
		}

		static SceneManager() => Reset();

		/// <summary>
		/// The scene is built and its objects woken before this returns, whereas Unity's LoadScene
		/// finishes loading only in the next frame.
		/// </summary>
		public static Scene LoadScene( string sceneName, LoadSceneParameters parameters )
		{
			if( !builders.TryGetValue( sceneName, out var build ) )
			{
				Debug.LogError( "Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings." );
				return default;
			}
			if( parameters.loadSceneMode == LoadSceneMode.Single )
				foreach( var h in loaded.ToList() )
				{
					foreach( var root in new Scene { handle = h }.GetRootGameObjects() )
						Engine.DestroyNow( root );
					loaded.Remove( h );
				}
			var scene = NewScene( sceneName );
			if( parameters.loadSceneMode == LoadSceneMode.Single )
				active = scene;
			loading.Add( scene.handle );
			try
			{
				build();
			}
			finally
			{
				loading.Remove( scene.handle );
			}
			foreach( var root in scene.GetRootGameObjects() )
				Engine.WakeHierarchy( root );
			return scene;
		}

		/// <summary>The scene's objects are destroyed, and the operation completes, at the end of the frame.</summary>
		public static AsyncOperation UnloadSceneAsync( Scene scene )
		{
			loaded.Remove( scene.handle );
			foreach( var root in scene.GetRootGameObjects() )
				Object.Destroy( root );
			var op = new AsyncOperation();
			Engine.pendingOperations.Add( op );
			return op;
		}
	}
}
