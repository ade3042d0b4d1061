/*
 * Scene component describing a coloured light or shadow disc. In the editor it draws that disc as
 * a gizmo while selected, and ApplyOn adds the disc's radial falloff into a Vector3 light map.
 * Adding is cumulative, so several lights stack until clamped by maxValue.
 */
using System;
using UnityEngine;


namespace Magic.RoomEditor
{
	public class LightMapItem : MonoBehaviour
	{
		public Data data;


		public void Reset()
		{
			name = "Light";
		}


		public void OnDrawGizmosSelected()
		{
			Gizmos.color = new Color( data.globalColor.r, data.globalColor.g, data.globalColor.b, .5f );
			// data.position is refreshed from the transform only here, so it follows the object
			// only while the gizmo is drawn.
			data.position = transform.position;
			Gizmos.DrawSphere( data.position, data.size );
		}


		public static void ApplyOn( Data lightDescriptor, Array2D<Vector3>.PatternArray lightMap, float maxValue )
		{
			// The window is a square of 2*ceil(size) cells. With size 3 at (5.4, 2.0), the radius
			// is 3, the window is 6 wide, and topLeft is (3,-1).
			int actualRadius = Mathf.CeilToInt( lightDescriptor.size );
			int winSize      = actualRadius * 2;
			var topLeft      = new Vector2Int( Mathf.CeilToInt( lightDescriptor.position.x ) - actualRadius, Mathf.CeilToInt( lightDescriptor.position.y ) - actualRadius );
			// The int cast truncates toward zero, so negative positions produce a negative
			// fractional part.
			var realCenter   = new Vector2( lightDescriptor.position.x - ( int )lightDescriptor.position.x, lightDescriptor.position.y - ( int )lightDescriptor.position.y );

			// Distance times this is 0 at the centre and 1 at distance size.
			var percentIncr = 1 / lightDescriptor.size;

			Vector3 lightValue;
			switch( lightDescriptor.lightType )
			{
				case Data.eType.Light:
					lightValue = new Vector3( lightDescriptor.globalColor.r, lightDescriptor.globalColor.g, lightDescriptor.globalColor.b );
					break;
				case Data.eType.Shadow:
					// Shadows subtract the complementary colour: hue rotated half the wheel, then
					// negated. Pure red (1,0,0) becomes cyan, adding (0,-1,-1).
					Color.RGBToHSV( lightDescriptor.globalColor, out var hue, out var saturation, out var value );
					var oppositeColor = Color.HSVToRGB( ( hue + 0.5f ) % 1f, saturation, value );
					lightValue = new Vector3( -oppositeColor.r, -oppositeColor.g, -oppositeColor.b );
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			for( var x = 0; x < winSize; x++ )
			{
				for( var y = 0; y < winSize; y++ )
				{
					// Past the radius percent goes above 1, and Vector3.Lerp clamps, so those
					// cells keep their current value.
					var percent      = Vector2.Distance( new Vector2( topLeft.x + x + realCenter.x, topLeft.y + y + realCenter.y ), lightDescriptor.position ) * percentIncr;
					var pos          = new Vector2Int( topLeft.x + x, topLeft.y + y );
					var currentValue = lightMap.GetValueAt( pos );
					var wantedValue  = currentValue + Vector3.Lerp( lightValue, Vector3.zero, percent );
					// Only the upper bound is clamped; shadows can drive channels below zero.
					var finalValue   = new Vector3( Mathf.Min( maxValue, wantedValue.x ), Mathf.Min( maxValue, wantedValue.y ), Mathf.Min( maxValue, wantedValue.z ) );
					// Cells outside the map read outsideBoundsValue and are not written back.
					lightMap.SetValueAt( finalValue, pos );
				}
			}
		}


		[Serializable]
		public class Data
		{
			public eType   lightType;
			public Vector3 position;
			[ColorUsage( false, true )]
			public Color globalColor = Color.white;
			public float size  = 3;
			
			public enum eType
			{
				Light, Shadow
			}
		}
	}
}
