// Stand-in for Unity's math structs (Vector2/3, Vector2Int, Vector3Int, Quaternion, Mathf, Color,
// Color32, Rect): real math with Unity's operators and implicit conversions.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Mathf has only these members here, while Unity's also has Round, Sqrt, Pow, Approximately
	/// and more.
	/// </summary>
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		public static readonly float Epsilon = float.Epsilon;

		public static float Sin( float f ) => (float)Math.Sin( f );
		public static float Cos( float f ) => (float)Math.Cos( f );
		public static float Abs( float f ) => Math.Abs( f );
		public static float Min( float a, float b ) => a < b ? a : b;
		public static float Max( float a, float b ) => a > b ? a : b;
		public static float Clamp( float v, float min, float max ) => v < min ? min : v > max ? max : v;
		public static float Clamp01( float v ) => Clamp( v, 0f, 1f );
		public static float Lerp( float a, float b, float t ) => a + ( b - a ) * Clamp01( t );
		public static int CeilToInt( float f ) => (int)Math.Ceiling( f );
		public static int FloorToInt( float f ) => (int)Math.Floor( f );
	}

	public struct Vector2 : IEquatable<Vector2>
	{
		public float x, y;

		public Vector2( float x, float y ) { this.x = x; this.y = y; }

		public static Vector2 zero => new Vector2( 0, 0 );
		public static Vector2 one => new Vector2( 1, 1 );
		public static Vector2 up => new Vector2( 0, 1 );
		public static Vector2 down => new Vector2( 0, -1 );
		public static Vector2 left => new Vector2( -1, 0 );
		public static Vector2 right => new Vector2( 1, 0 );

		public float sqrMagnitude => x * x + y * y;
		public float magnitude => (float)Math.Sqrt( sqrMagnitude );

		public static float Distance( Vector2 a, Vector2 b ) => ( a - b ).magnitude;
		public static Vector2 Lerp( Vector2 a, Vector2 b, float t ) { t = Mathf.Clamp01( t ); return a + ( b - a ) * t; }

		public static Vector2 operator +( Vector2 a, Vector2 b ) => new Vector2( a.x + b.x, a.y + b.y );
		public static Vector2 operator -( Vector2 a, Vector2 b ) => new Vector2( a.x - b.x, a.y - b.y );
		public static Vector2 operator -( Vector2 a ) => new Vector2( -a.x, -a.y );
		public static Vector2 operator *( Vector2 a, float d ) => new Vector2( a.x * d, a.y * d );
		public static Vector2 operator *( float d, Vector2 a ) => new Vector2( a.x * d, a.y * d );
		public static Vector2 operator /( Vector2 a, float d ) => new Vector2( a.x / d, a.y / d );
		public static Vector2 operator /( Vector2 a, Vector2 b ) => new Vector2( a.x / b.x, a.y / b.y );
		public static bool operator ==( Vector2 a, Vector2 b ) => ( a - b ).sqrMagnitude < 1e-10f;
		public static bool operator !=( Vector2 a, Vector2 b ) => !( a == b );
		public static implicit operator Vector3( Vector2 v ) => new Vector3( v.x, v.y, 0 );
		public static implicit operator Vector2( Vector3 v ) => new Vector2( v.x, v.y );

		public bool Equals( Vector2 o ) => x.Equals( o.x ) && y.Equals( o.y );
		public override bool Equals( object o ) => o is Vector2 v && Equals( v );
		public override int GetHashCode() => HashCode.Combine( x, y );
		public override string ToString() => $"({x:F2}, {y:F2})";
	}

	public struct Vector3 : IEquatable<Vector3>
	{
		public float x, y, z;

		public Vector3( float x, float y, float z ) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero => new Vector3( 0, 0, 0 );
		public static Vector3 one => new Vector3( 1, 1, 1 );
		public static Vector3 up => new Vector3( 0, 1, 0 );

		public float sqrMagnitude => x * x + y * y + z * z;
		public float magnitude => (float)Math.Sqrt( sqrMagnitude );
		public Vector3 normalized { get { var m = magnitude; return m > 1e-5f ? this / m : zero; } }

		public static float SqrMagnitude( Vector3 v ) => v.sqrMagnitude;
		public static float Dot( Vector3 a, Vector3 b ) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 Cross( Vector3 a, Vector3 b ) => new Vector3( a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x );
		public static float Distance( Vector3 a, Vector3 b ) => ( a - b ).magnitude;
		public static Vector3 Lerp( Vector3 a, Vector3 b, float t ) { t = Mathf.Clamp01( t ); return a + ( b - a ) * t; }
		public static Vector3 Scale( Vector3 a, Vector3 b ) => new Vector3( a.x * b.x, a.y * b.y, a.z * b.z );

		public static Vector3 operator +( Vector3 a, Vector3 b ) => new Vector3( a.x + b.x, a.y + b.y, a.z + b.z );
		public static Vector3 operator -( Vector3 a, Vector3 b ) => new Vector3( a.x - b.x, a.y - b.y, a.z - b.z );
		public static Vector3 operator -( Vector3 a ) => new Vector3( -a.x, -a.y, -a.z );
		public static Vector3 operator *( Vector3 a, float d ) => new Vector3( a.x * d, a.y * d, a.z * d );
		public static Vector3 operator *( float d, Vector3 a ) => a * d;
		public static Vector3 operator /( Vector3 a, float d ) => new Vector3( a.x / d, a.y / d, a.z / d );
		public static bool operator ==( Vector3 a, Vector3 b ) => ( a - b ).sqrMagnitude < 1e-10f;
		public static bool operator !=( Vector3 a, Vector3 b ) => !( a == b );

		public bool Equals( Vector3 o ) => x.Equals( o.x ) && y.Equals( o.y ) && z.Equals( o.z );
		public override bool Equals( object o ) => o is Vector3 v && Equals( v );
		public override int GetHashCode() => HashCode.Combine( x, y, z );
		public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
	}

	public struct Vector2Int : IEquatable<Vector2Int>
	{
		public int x, y;

		public Vector2Int( int x, int y ) { this.x = x; this.y = y; }

		public static Vector2Int zero => new Vector2Int( 0, 0 );
		public static Vector2Int up => new Vector2Int( 0, 1 );
		public static Vector2Int down => new Vector2Int( 0, -1 );
		public static Vector2Int left => new Vector2Int( -1, 0 );
		public static Vector2Int right => new Vector2Int( 1, 0 );

		public static Vector2Int operator +( Vector2Int a, Vector2Int b ) => new Vector2Int( a.x + b.x, a.y + b.y );
		public static Vector2Int operator /( Vector2Int a, int d ) => new Vector2Int( a.x / d, a.y / d );
		public static bool operator ==( Vector2Int a, Vector2Int b ) => a.x == b.x && a.y == b.y;
		public static bool operator !=( Vector2Int a, Vector2Int b ) => !( a == b );
		public static implicit operator Vector2( Vector2Int v ) => new Vector2( v.x, v.y );

		public bool Equals( Vector2Int o ) => this == o;
		public override bool Equals( object o ) => o is Vector2Int v && this == v;
		public override int GetHashCode() => HashCode.Combine( x, y );
		public override string ToString() => $"({x}, {y})";
	}

	/// <summary>
	/// Unlike Unity's Vector3Int, this one has no operators, constants or equality members, so ==
	/// between two of them does not compile.
	/// </summary>
	public struct Vector3Int
	{
		public int x, y, z;

		public Vector3Int( int x, int y, int z ) { this.x = x; this.y = y; this.z = z; }
	}

	/// <summary>
	/// Unlike Unity's Quaternion, this one has no == or != (which Unity decides by dot product),
	/// and no Angle, Slerp or LookRotation.
	/// </summary>
	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion( float x, float y, float z, float w ) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity => new Quaternion( 0, 0, 0, 1 );

		/// <summary>Unity's order: z first, then x, then y.</summary>
		public static Quaternion Euler( float x, float y, float z )
		{
			return Axis( 0, 1, 0, y ) * Axis( 1, 0, 0, x ) * Axis( 0, 0, 1, z );
		}

		static Quaternion Axis( float ax, float ay, float az, float degrees )
		{
			var half = degrees * Mathf.Deg2Rad * 0.5f;
			var s = Mathf.Sin( half );
			return new Quaternion( ax * s, ay * s, az * s, Mathf.Cos( half ) );
		}

		public static Quaternion FromToRotation( Vector3 from, Vector3 to )
		{
			from = from.normalized;
			to = to.normalized;
			var d = Vector3.Dot( from, to );
			if( d >= 1f - 1e-6f )
				return identity;
			if( d <= -1f + 1e-6f )
			{
				var axis = Vector3.Cross( new Vector3( 1, 0, 0 ), from );
				if( axis.sqrMagnitude < 1e-6f )
					axis = Vector3.Cross( new Vector3( 0, 1, 0 ), from );
				axis = axis.normalized;
				return new Quaternion( axis.x, axis.y, axis.z, 0 );
			}
			var c = Vector3.Cross( from, to );
			var s = (float)Math.Sqrt( ( 1 + d ) * 2 );
			return new Quaternion( c.x / s, c.y / s, c.z / s, s * 0.5f );
		}

		public static Quaternion Inverse( Quaternion q ) => new Quaternion( -q.x, -q.y, -q.z, q.w );

		public Vector3 eulerAngles
		{
			get
			{
				var ex = (float)Math.Asin( Mathf.Clamp( 2f * ( w * x - y * z ), -1f, 1f ) );
				var ey = (float)Math.Atan2( 2f * ( w * y + x * z ), 1 - 2f * ( x * x + y * y ) );
				var ez = (float)Math.Atan2( 2f * ( w * z + x * y ), 1 - 2f * ( x * x + z * z ) );
				return new Vector3( Wrap( ex ), Wrap( ey ), Wrap( ez ) );
			}
		}

		static float Wrap( float radians )
		{
			var deg = radians * Mathf.Rad2Deg % 360f;
			return deg < 0 ? deg + 360f : deg;
		}

		public static Quaternion operator *( Quaternion a, Quaternion b )
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z );
		}

		public static Vector3 operator *( Quaternion q, Vector3 v )
		{
			var u = new Vector3( q.x, q.y, q.z );
			var t = 2f * Vector3.Cross( u, v );
			return v + q.w * t + Vector3.Cross( u, t );
		}
	}

	/// <summary>
	/// This Color has no arithmetic or equality operators and no Lerp, all of which Unity's Color
	/// has.
	/// </summary>
	public struct Color
	{
		public float r, g, b, a;

		public Color( float r, float g, float b, float a = 1f ) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static Color white => new Color( 1, 1, 1, 1 );
		public static Color black => new Color( 0, 0, 0, 1 );
		public static Color clear => new Color( 0, 0, 0, 0 );
		public static Color green => new Color( 0, 1, 0, 1 );
		public static Color red => new Color( 1, 0, 0, 1 );
		public static Color cyan => new Color( 0, 1, 1, 1 );
		public static Color yellow => new Color( 1, 0.92156863f, 0.015686275f, 1 );

		public static void RGBToHSV( Color c, out float h, out float s, out float v )
		{
			var max = Math.Max( c.r, Math.Max( c.g, c.b ) );
			var min = Math.Min( c.r, Math.Min( c.g, c.b ) );
			var delta = max - min;
			v = max;
			s = max > 0 ? delta / max : 0;
			if( delta <= 0 ) { h = 0; return; }
			if( max == c.r ) h = ( c.g - c.b ) / delta;
			else if( max == c.g ) h = 2 + ( c.b - c.r ) / delta;
			else h = 4 + ( c.r - c.g ) / delta;
			h /= 6f;
			if( h < 0 ) h += 1f;
		}

		public static Color HSVToRGB( float h, float s, float v )
		{
			var h6 = ( h - (float)Math.Floor( h ) ) * 6f;
			var i = (int)h6 % 6;
			var f = h6 - (float)Math.Floor( h6 );
			float p = v * ( 1 - s ), q = v * ( 1 - s * f ), t = v * ( 1 - s * ( 1 - f ) );
			switch( i )
			{
				case 0: return new Color( v, t, p );
				case 1: return new Color( q, v, p );
				case 2: return new Color( p, v, t );
				case 3: return new Color( p, q, v );
				case 4: return new Color( t, p, v );
				default: return new Color( v, p, q );
			}
		}

		public static implicit operator Color32( Color c ) => new Color32( To8( c.r ), To8( c.g ), To8( c.b ), To8( c.a ) );
		static byte To8( float f ) => (byte)Math.Round( Mathf.Clamp01( f ) * 255f );

		public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
	}

	public struct Color32
	{
		public byte r, g, b, a;

		public Color32( byte r, byte g, byte b, byte a ) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static implicit operator Color( Color32 c ) => new Color( c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f );

		public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
	}

	/// <summary>
	/// Rect keeps only its four fields. Unity's Rect also has properties such as xMin, center and
	/// size, and methods such as Contains.
	/// </summary>
	public struct Rect
	{
		public float x, y, width, height;

		public Rect( float x, float y, float width, float height ) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}
}
