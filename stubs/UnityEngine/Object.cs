// Stand-in for Unity's object model: Object (with Unity's null), GameObject, Component,
// MonoBehaviour, Transform, RectTransform and ScriptableObject. Messages (Awake, OnEnable, Start,
// Update, OnDisable, OnDestroy) are called by name, as Unity does; Engine runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Object
	{
		string objectName = "";
		internal bool destroyed;

		public string name
		{
			get => this is Component c ? c.gameObject.name : objectName;
			set { if( this is Component c ) c.gameObject.name = value; else objectName = value; }
		}

		static bool IsNull( Object o ) => ReferenceEquals( o, null ) || o.destroyed;

		public static implicit operator bool( Object o ) => !IsNull( o );

		public static bool operator ==( Object a, Object b )
		{
			if( IsNull( a ) || IsNull( b ) )
				return IsNull( a ) && IsNull( b );
			return ReferenceEquals( a, b );
		}

		public static bool operator !=( Object a, Object b ) => !( a == b );
		public override bool Equals( object o ) => o is Object other ? this == other : o == null && IsNull( this );
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => $"{name} ({GetType().Name})";

		/// <summary>Destroyed at the end of the frame.</summary>
		public static void Destroy( Object o ) => Engine.DestroyLater( o );

		public static void DestroyImmediate( Object o ) => Engine.DestroyNow( o );

		public static T Instantiate<T>( T original, Vector3 position, Quaternion rotation ) where T : Object
		{
			return Engine.Clone( original, null, o =>
			{
				o.transform.position = position;
				o.transform.rotation = rotation;
			} );
		}

		public static T Instantiate<T>( T original, Transform parent ) where T : Object
		{
			return Engine.Clone( original, parent, null );
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return Engine.gameObjects.Where( g => g.activeInHierarchy ).SelectMany( g => g.components ).OfType<T>().FirstOrDefault( c => c );
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			var o = (T)Activator.CreateInstance( typeof( T ), true );
			Engine.Send( o, "Awake" );
			Engine.Send( o, "OnEnable" );
			return o;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Scene sceneField;
		bool active = true;

		public Transform transform { get; internal set; }
		public GameObject gameObject => this;
		/// <summary>
		/// Any string can be set as a tag in this stub, and CompareTag only compares strings; Unity
		/// throws when an undefined tag is set and logs an error when one is compared.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public Scene scene => sceneField;
		public bool activeSelf => active;
		public bool activeInHierarchy => active && !destroyed && ( transform.parent == null || transform.parent.gameObject.activeInHierarchy );

		public GameObject( string name = "New Game Object", params Type[] componentTypes )
		{
			this.name = name;
			var rect = componentTypes.Contains( typeof( RectTransform ) );
			transform = rect ? new RectTransform() : new Transform();
			transform.owner = this;
			components.Add( transform );
			Engine.Register( this );
			foreach( var t in componentTypes.Where( t => t != typeof( RectTransform ) && t != typeof( Transform ) ) )
				AddComponent( t );
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent( typeof( T ) );

		public Component AddComponent( Type type )
		{
			var c = (Component)Activator.CreateInstance( type, true );
			c.owner = this;
			components.Add( c );
			if( activeInHierarchy && !Engine.IsDeferred( sceneField ) )
				Engine.Wake( c );
			return c;
		}

		public T GetComponent<T>()
		{
			foreach( var c in components )
				if( c is T t && !c.destroyed )
					return t;
			return default;
		}

		public T[] GetComponents<T>() => components.Where( c => !c.destroyed ).OfType<T>().ToArray();

		public T GetComponentInChildren<T>()
		{
			if( !activeInHierarchy )
				return default;
			var own = GetComponent<T>();
			if( own != null )
				return own;
			foreach( var child in transform.children )
			{
				var found = child.gameObject.GetComponentInChildren<T>();
				if( found != null )
					return found;
			}
			return default;
		}

		public void SetActive( bool value )
		{
			if( active == value )
				return;
			var before = Engine.ActiveComponents( this );
			active = value;
			var after = Engine.ActiveComponents( this );
			if( value && !Engine.IsDeferred( sceneField ) )
				foreach( var c in after.Except( before ).ToList() )
					Engine.Wake( c );
			else
				foreach( var c in before.Except( after ).ToList() )
					if( c.awoken )
						Engine.Send( c, "OnDisable" );
		}
	}

	public class Component : Object
	{
		internal GameObject owner;
		internal bool awoken, started;

		public GameObject gameObject => owner;
		public Transform transform => owner.transform;

		public bool CompareTag( string t ) => owner.tag == t;
		public T GetComponent<T>() => owner.GetComponent<T>();
		public T[] GetComponents<T>() => owner.GetComponents<T>();
	}

	/// <summary>
	/// This Behaviour has no enabled flag, unlike Unity's, so a component here is on or off only
	/// with its GameObject.
	/// </summary>
	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine( IEnumerator routine ) => Engine.StartCoroutine( this, routine );
	}

	public sealed class Coroutine
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal int startFrame;

		internal Coroutine( MonoBehaviour owner, IEnumerator routine ) { this.owner = owner; stack.Push( routine ); }
	}

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentField;

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent => parentField;
		public int childCount => children.Count;
		public Transform GetChild( int index ) => children[ index ];

		public Vector3 lossyScale => parentField == null ? localScale : Vector3.Scale( parentField.lossyScale, localScale );

		public Quaternion rotation
		{
			get => parentField == null ? localRotation : parentField.rotation * localRotation;
			set => localRotation = parentField == null ? value : Quaternion.Inverse( parentField.rotation ) * value;
		}

		public Vector3 position
		{
			get => parentField == null ? localPosition : parentField.position + parentField.rotation * Vector3.Scale( parentField.lossyScale, localPosition );
			set
			{
				if( parentField == null )
				{
					localPosition = value;
					return;
				}
				var s = parentField.lossyScale;
				var local = Quaternion.Inverse( parentField.rotation ) * ( value - parentField.position );
				localPosition = new Vector3( Div( local.x, s.x ), Div( local.y, s.y ), Div( local.z, s.z ) );
			}
		}

		static float Div( float a, float b ) => b == 0 ? 0 : a / b;

		public void SetParent( Transform newParent, bool worldPositionStays )
		{
			var pos = position;
			var rot = rotation;
			var scale = lossyScale;
			parentField?.children.Remove( this );
			parentField = newParent;
			newParent?.children.Add( this );
			if( newParent != null )
				Engine.MoveToScene( gameObject, newParent.gameObject.scene );
			if( !worldPositionStays )
				return;
			position = pos;
			rotation = rot;
			var ps = newParent == null ? Vector3.one : newParent.lossyScale;
			localScale = new Vector3( Div( scale.x, ps.x ), Div( scale.y, ps.y ), Div( scale.z, ps.z ) );
		}

		public void SetAsLastSibling()
		{
			if( parentField == null )
				return;
			parentField.children.Remove( this );
			parentField.children.Add( this );
		}

		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; }
		public Vector2 anchorMin { get; set; }
		public Vector2 anchorMax { get; set; }
		public Vector2 anchoredPosition { get; set; }
		/// <summary>
		/// The rect comes from sizeDelta alone, centred as if the pivot were in the middle; Unity's
		/// rect also adds the parent's size between anchorMin and anchorMax and places it by the
		/// pivot.
		/// </summary>
		public Rect rect => new Rect( -sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y );
	}
}
