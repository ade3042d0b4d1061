// Stand-in for Unity's static services: Time (a fixed step each frame), Random (Unity's ranges),
// Debug (writes to the console), Application, Input, GUIUtility, Resources, and the renderer's
// Graphics, GL and Gizmos, which draw nothing; Scripting's GarbageCollector only holds its mode.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		public static float unscaledTime { get; internal set; }
		/// <summary>
		/// A fixed 0.05 seconds every frame, whereas Unity measures the real time between frames.
		/// </summary>
		public static float unscaledDeltaTime => 0.05f;
	}

	public static class Random
	{
		static System.Random random = new System.Random();

		public static void InitState( int seed ) => random = new System.Random( seed );
		public static float value => (float)random.NextDouble();
		/// <summary>
		/// NextDouble stays below 1, so maxInclusive is never returned, though Unity's float Range
		/// can return it.
		/// </summary>
		public static float Range( float minInclusive, float maxInclusive ) => minInclusive + (float)random.NextDouble() * ( maxInclusive - minInclusive );
		public static int Range( int minInclusive, int maxExclusive ) => maxExclusive <= minInclusive ? minInclusive : random.Next( minInclusive, maxExclusive );
	}

	public enum LogType { Error, Log }

	public static class Debug
	{
		public static void Log( object message ) => Write( message, LogType.Log );
		public static void LogError( object message ) => Write( message, LogType.Error );

		static void Write( object message, LogType type )
		{
			var text = message?.ToString() ?? "Null";
			Console.WriteLine( type == LogType.Error ? "[error] " + text : text );
			Application.logMessageReceived?.Invoke( text, "", type );
		}
	}

	public static class Application
	{
		public delegate void LogCallback( string condition, string stackTrace, LogType type );

		public static LogCallback logMessageReceived;

		public static string persistentDataPath { get; } = Directory.CreateDirectory( Path.Combine( Path.GetTempPath(), "unity-persistent-" + Environment.ProcessId ) ).FullName;
	}

	public static class Input
	{
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		public static float GetAxis( string axisName ) => axes.TryGetValue( axisName, out var v ) ? v : 0f;
	}

	public static class GUIUtility
	{
		public static string systemCopyBuffer { get; set; } = "";
	}

	public static class Resources
	{
		/// <summary>
		/// Reports done at once and frees nothing, whereas Unity's unload runs over later frames.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() => AsyncOperation.Done();
	}

	public class AsyncOperation
	{
		public bool isDone { get; private set; }

		internal static AsyncOperation Done() => new AsyncOperation { isDone = true };

		internal void Complete() => isDone = true;
	}

	public static class Graphics
	{
		public static void Blit( Texture source, RenderTexture dest ) { }
		public static void Blit( Texture source, RenderTexture dest, Material mat ) { }
	}

	public static class GL
	{
		public static void Clear( bool clearDepth, bool clearColor, Color backgroundColor ) { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawWireSphere( Vector3 center, float radius ) { }
		public static void DrawSphere( Vector3 center, float radius ) { }
		public static void DrawLine( Vector3 from, Vector3 to ) { }
	}

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}
}

namespace UnityEngine.Scripting
{
	public static class GarbageCollector
	{
		public enum Mode { Disabled, Enabled }

		public static Mode GCMode { get; set; } = Mode.Enabled;
	}
}
