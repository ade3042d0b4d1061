// Stand-in for the engine's player loop: it keeps the live objects, calls the messages by name,
// runs coroutines one step a frame, destroys at the end of the frame and copies hierarchies for
// Instantiate. EngineHost holds the host's own calls, which are not Unity's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// The host's calls, which Unity does not have: run frames, register the code that builds a
	/// scene (as Unity would deserialize the scene file), set an input axis, and clear the world.
	/// </summary>
	public static class EngineHost
	{
		public static void Step( int frames = 1 )
		{
			for( var i = 0; i < frames; i++ )
				Engine.Frame();
		}

		public static void RegisterScene( string sceneName, Action build ) => SceneManager.builders[ sceneName ] = build;

		public static void SetAxis( string axisName, float value ) => Input.axes[ axisName ] = value;

		/// <summary>Destroys every object and scene, keeping the clock running.</summary>
		public static void Reset()
		{
			foreach( var g in Engine.gameObjects.ToList() )
				Engine.DestroyNow( g );
			Engine.gameObjects.Clear();
			Engine.coroutines.Clear();
			Engine.pendingDestroy.Clear();
			Engine.pendingOperations.Clear();
			SceneManager.builders.Clear();
			SceneManager.Reset();
			Input.axes.Clear();
		}
	}

	internal static class Engine
	{
		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static readonly List<AsyncOperation> pendingOperations = new List<AsyncOperation>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

		internal static void Register( GameObject g )
		{
			gameObjects.Add( g );
			g.sceneField = SceneManager.SceneForNewObjects;
		}

		internal static bool IsDeferred( Scene scene ) => SceneManager.loading.Contains( scene.handle );

		/// <summary>Calls a message by name, the most derived declaration first; exceptions are logged.</summary>
		internal static void Send( object target, string message )
		{
			var type = target.GetType();
			if( !messages.TryGetValue( ( type, message ), out var method ) )
			{
				for( var t = type; t != null && method == null; t = t.BaseType )
					method = t.GetMethod( message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null );
				messages[ ( type, message ) ] = method;
			}
			try
			{
				method?.Invoke( target, null );
			}
			catch( TargetInvocationException e )
			{
				Debug.LogError( e.InnerException );
			}
		}

		internal static void Wake( Component c )
		{
			if( c.destroyed || !c.gameObject.activeInHierarchy )
				return;
			if( !c.awoken )
			{
				c.awoken = true;
				Send( c, "Awake" );
			}
			if( !c.destroyed && c.gameObject.activeInHierarchy )
				Send( c, "OnEnable" );
		}

		internal static void WakeHierarchy( GameObject g )
		{
			foreach( var c in ActiveComponents( g ) )
				Wake( c );
		}

		internal static List<Component> ActiveComponents( GameObject g )
		{
			var list = new List<Component>();
			if( !g.activeInHierarchy )
				return list;
			list.AddRange( g.components.Where( c => !c.destroyed ) );
			foreach( var child in g.transform.children.ToList() )
				list.AddRange( ActiveComponents( child.gameObject ) );
			return list;
		}

		internal static void MoveToScene( GameObject g, Scene scene )
		{
			g.sceneField = scene;
			foreach( var child in g.transform.children )
				MoveToScene( child.gameObject, scene );
		}

		internal static void DestroyLater( Object o )
		{
			if( o && !pendingDestroy.Contains( o ) )
				pendingDestroy.Add( o );
		}

		internal static void DestroyNow( Object o )
		{
			if( !o )
				return;
			if( o is GameObject g )
			{
				foreach( var child in g.transform.children.ToList() )
					DestroyNow( child.gameObject );
				var wasActive = g.activeInHierarchy;
				foreach( var c in g.components.ToList() )
					DestroyComponent( c, wasActive );
				g.destroyed = true;
				g.transform.parent?.children.Remove( g.transform );
				gameObjects.Remove( g );
			}
			else if( o is Component c )
			{
				DestroyComponent( c, c.gameObject.activeInHierarchy );
				c.gameObject.components.Remove( c );
			}
			else
			{
				Send( o, "OnDestroy" );
				o.destroyed = true;
			}
		}

		static void DestroyComponent( Component c, bool active )
		{
			if( c.destroyed )
				return;
			if( c.awoken && active )
				Send( c, "OnDisable" );
			if( c.awoken )
				Send( c, "OnDestroy" );
			c.destroyed = true;
		}

		internal static int frameCount;

		internal static Coroutine StartCoroutine( MonoBehaviour owner, IEnumerator routine )
		{
			var co = new Coroutine( owner, routine ) { startFrame = frameCount };
			coroutines.Add( co );
			Advance( co );
			return co;
		}

		/// <summary>Runs the coroutine to its next yield; a yielded IEnumerator runs nested.</summary>
		static void Advance( Coroutine co )
		{
			while( co.stack.Count > 0 )
			{
				if( !co.owner || !co.owner.gameObject.activeInHierarchy )
				{
					co.done = true;
					return;
				}
				var top = co.stack.Peek();
				if( top.Current is Coroutine inner && !inner.done || top.Current is AsyncOperation op && !op.isDone )
					return;
				if( !top.MoveNext() )
				{
					co.stack.Pop();
					continue;
				}
				if( top.Current is IEnumerator nested )
				{
					co.stack.Push( nested );
					continue;
				}
				return;
			}
			co.done = true;
		}

		internal static void Frame()
		{
			frameCount++;
			// Time moves only when Frame runs and only by unscaledDeltaTime, not by wall-clock
			// time as in Unity.
			Time.unscaledTime += Time.unscaledDeltaTime;
			var live = gameObjects.Where( g => g.activeInHierarchy ).SelectMany( g => g.components ).OfType<MonoBehaviour>().ToList();
			foreach( var m in live.Where( m => m.awoken && !m.started ) )
			{
				m.started = true;
				if( m && m.gameObject.activeInHierarchy )
					Send( m, "Start" );
			}
			foreach( var m in live.Where( m => m.started ) )
				if( m && m.gameObject.activeInHierarchy )
					Send( m, "Update" );
			foreach( var co in coroutines.Where( c => c.startFrame < frameCount ).ToList() )
				Advance( co );
			coroutines.RemoveAll( c => c.done );
			foreach( var o in pendingDestroy.ToList() )
				DestroyNow( o );
			pendingDestroy.Clear();
			// Every queued AsyncOperation completes at the end of the frame that runs it. In
			// Unity, an operation such as a scene load may take many frames.
			foreach( var op in pendingOperations.ToList() )
				op.Complete();
			pendingOperations.Clear();
		}

		/// <summary>Instantiate: a deep copy whose references inside the copied hierarchy point at the copies.</summary>
		internal static T Clone<T>( T original, Transform parent, Action<GameObject> place ) where T : Object
		{
			var root = original is Component oc ? oc.gameObject : (GameObject)(Object)original;
			var map = new Dictionary<object, object>();
			var rootCopy = CloneObjects( root, map );
			foreach( var pair in map.ToList() )
				if( pair.Key is Component c && !( c is Transform ) )
					CopyFields( c, pair.Value, map );
			rootCopy.name = root.name + "(Clone)";
			rootCopy.transform.SetParent( parent, false );
			place?.Invoke( rootCopy );
			if( !IsDeferred( rootCopy.scene ) )
				WakeHierarchy( rootCopy );
			return (T)map[ original ];
		}

		static GameObject CloneObjects( GameObject g, Dictionary<object, object> map )
		{
			var types = g.transform is RectTransform ? new[] { typeof( RectTransform ) } : Type.EmptyTypes;
			var copy = new GameObject( g.name, types ) { tag = g.tag };
			if( !g.activeSelf )
				copy.SetActive( false );
			map[ g ] = copy;
			map[ g.transform ] = copy.transform;
			var t = copy.transform;
			t.localPosition = g.transform.localPosition;
			t.localRotation = g.transform.localRotation;
			t.localScale = g.transform.localScale;
			if( g.transform is RectTransform r && t is RectTransform rc )
			{
				rc.sizeDelta = r.sizeDelta;
				rc.anchorMin = r.anchorMin;
				rc.anchorMax = r.anchorMax;
				rc.anchoredPosition = r.anchoredPosition;
			}
			foreach( var c in g.components.Where( c => !( c is Transform ) && !c.destroyed ) )
			{
				var cc = (Component)Activator.CreateInstance( c.GetType(), true );
				cc.owner = copy;
				copy.components.Add( cc );
				map[ c ] = cc;
			}
			foreach( var child in g.transform.children )
				CloneObjects( child.gameObject, map ).transform.SetParent( t, false );
			return copy;
		}

		/// <summary>Copies the fields Unity serializes: public or [SerializeField], not static, readonly or delegates.</summary>
		static void CopyFields( object from, object to, Dictionary<object, object> map )
		{
			for( var t = from.GetType(); t != null && t != typeof( Object ) && t != typeof( Component ); t = t.BaseType )
			{
				foreach( var f in t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
				{
					if( f.IsInitOnly || f.IsDefined( typeof( NonSerializedAttribute ) ) || typeof( Delegate ).IsAssignableFrom( f.FieldType ) )
						continue;
					if( f.IsPublic || f.IsDefined( typeof( SerializeField ) ) )
						f.SetValue( to, CloneValue( f.GetValue( from ), map ) );
				}
			}
		}

		static object CloneValue( object v, Dictionary<object, object> map )
		{
			switch( v )
			{
				case null:
					return null;
				case Object o:
					return map.TryGetValue( o, out var mapped ) ? mapped : o;
				case string _:
					return v;
				case Array a:
					var array = Array.CreateInstance( a.GetType().GetElementType(), a.Length );
					for( var i = 0; i < a.Length; i++ )
						array.SetValue( CloneValue( a.GetValue( i ), map ), i );
					return array;
				case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof( List<> ):
					var copy = (IList)Activator.CreateInstance( v.GetType() );
					foreach( var item in list )
						copy.Add( CloneValue( item, map ) );
					return copy;
			}
			var type = v.GetType();
			// A value of a reference type not marked [Serializable] is shared by the original and
			// the copy. Unity does not serialize such a field, so its copy keeps whatever value
			// its constructor or initializer gives.
			if( type.IsValueType || !type.IsDefined( typeof( SerializableAttribute ), false ) )
				return v;
			var clone = Activator.CreateInstance( type, true );
			CopyFields( v, clone, map );
			return clone;
		}
	}
}
