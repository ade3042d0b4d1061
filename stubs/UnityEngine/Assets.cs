// Stand-in for Unity's assets and UI components: textures keep their pixels, materials keep the
// values set on them, shaders are names; CanvasGroup, RawImage and Image hold their values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode { Point, Bilinear }
	public enum TextureFormat { RGBA32, RGBAFloat }
	public enum RenderTextureFormat { ARGB32, ARGB4444 }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public FilterMode filterMode { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D( int width, int height ) => Reinitialize( width, height );
		public Texture2D( int width, int height, TextureFormat format, bool mipChain ) : this( width, height ) { }

		public bool Reinitialize( int width, int height )
		{
			this.width = width;
			this.height = height;
			pixels = new Color[ width * height ];
			return true;
		}

		public void SetPixels( Color[] colors ) => Array.Copy( colors, pixels, pixels.Length );

		public void SetPixels32( Color32[] colors ) => SetPixels32( 0, 0, width, height, colors );

		public void SetPixels32( int x, int y, int blockWidth, int blockHeight, Color32[] colors )
		{
			if( x < 0 || y < 0 || x + blockWidth > width || y + blockHeight > height || colors.Length < blockWidth * blockHeight )
				throw new ArgumentException( "Texture rectangle is out of bounds" );
			for( var j = 0; j < blockHeight; j++ )
				for( var i = 0; i < blockWidth; i++ )
					pixels[ ( y + j ) * width + x + i ] = colors[ j * blockWidth + i ];
		}

		public Color GetPixel( int x, int y ) => pixels[ y * width + x ];
		/// <summary>
		/// Apply does nothing here, while in Unity it uploads the pixel changes to the GPU.
		/// </summary>
		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public RenderTexture( int width, int height, int depth, RenderTextureFormat format )
		{
			this.width = width;
			this.height = height;
		}

		public bool Create() => true;
		public void Release() { }
		public static RenderTexture GetTemporary( int width, int height ) => new RenderTexture( width, height, 0, RenderTextureFormat.ARGB32 );
		public static void ReleaseTemporary( RenderTexture temp ) { }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

		public static int PropertyToID( string property )
		{
			if( !ids.TryGetValue( property, out var id ) )
				ids[ property ] = id = ids.Count + 1;
			return id;
		}

		/// <summary>
		/// Unity returns null when no shader has this name, but here a new Shader is always
		/// returned.
		/// </summary>
		public static Shader Find( string shaderName ) => new Shader { name = shaderName };
	}

	public class Material : Object
	{
		readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

		public Material( Shader shader ) { }

		public void SetFloat( int nameID, float value ) => floats[ nameID ] = value;
		public float GetFloat( int nameID ) => floats.TryGetValue( nameID, out var v ) ? v : 0f;
		public void SetColor( int nameID, Color value ) => colors[ nameID ] = value;
		public Color GetColor( int nameID ) => colors.TryGetValue( nameID, out var v ) ? v : Color.clear;
	}

	public class Sprite : Object
	{
		/// <summary>
		/// The new sprite ignores its texture, rect and pivot, unlike Unity's sprite, whose texture
		/// and rect properties give them back.
		/// </summary>
		public static Sprite Create( Texture2D texture, Rect rect, Vector2 pivot ) => new Sprite();
	}

	public class Mesh : Object { }
	public class MeshRenderer : Component { }
	public class Gradient { }
	public class AnimationCurve { }

	public class CanvasGroup : Component
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
	}
}
