/*
 * Static helpers that turn float and Vector2 maps into Color maps for display, and that walk
 * circles and squares by calling a plot callback per cell.
 */
using System;
using UnityEngine;


namespace Magic.RoomEditor
{
	public static class PatternArrayTools
	{
		/// <summary>
		/// Grayscale with alpha 1: a value of 25 with the default maxValue 50 gives 0.5. Values
		/// above maxValue exceed 1, and negatives go below 0.
		/// </summary>
		public static Array2D<Color>.PatternArray ConvertFloatToColor( Array2D<float>.PatternArray from, float maxValue = 50 )
		{
			var        maxInverse = 1 / maxValue;
			var outColor = new Array2D<Color>.PatternArray( null, from.size, Color.black );

			for( var i = 0; i < outColor.array.Length; i++ )
				outColor.array[ i ] = new Color( from.array[ i ] * maxInverse, from.array[ i ] * maxInverse, from.array[ i ] * maxInverse, 1 );
			
			return outColor;
		}


		/// <summary>
		/// Both axes share one min and max so their relative scale is kept. When every value is
		/// equal the range is zero and every value maps to 0.
		/// </summary>
		public static Array2D<Color>.PatternArray ConvertVector2ToColor( Array2D<Vector2>.PatternArray from )
		{
			var maxValue = float.MinValue;
			var minValue = float.MaxValue;

			for( var i = 0; i < from.array.Length; i++ )
			{
				minValue = Mathf.Min( from.array[ i ].x, minValue );
				minValue = Mathf.Min( from.array[ i ].y, minValue );

				maxValue = Mathf.Max( from.array[ i ].x, maxValue );
				maxValue = Mathf.Max( from.array[ i ].y, maxValue );
			}

			// An empty map leaves min above max, so maxInverse is 0 and the loop below does
			// nothing.
			var maxInverse = maxValue > minValue ? 1 / ( maxValue - minValue ) : 0;
			var outColor   = new Array2D<Color>.PatternArray( null, from.size, Color.black );
			
			for( var i = 0; i < outColor.array.Length; i++ )
				outColor.array[ i ] = new Color( ( from.array[ i ].x - minValue ) * maxInverse, ( from.array[ i ].y - minValue ) * maxInverse, 1, 1 );
			
			return outColor;
		}



		/// <summary>
		/// Mathf.Lerp clamps its t, so radius 0 steps 50 degrees (8 samples) and any radius of 1 or
		/// more steps 1 degree (360 samples). Coordinates are truncated, so nearby angles hit the
		/// same cell. The result counts accepted samples, not distinct cells.
		/// </summary>
		public static int TraceCircle( Vector2Int center, int radius, Func<int, int, bool> plot )
		{
			float angleIncrement    = Mathf.Lerp( 50, 1, radius );
			var nbPointAccepted = 0;
			for( var angle = 0f; angle < 360; angle += angleIncrement )
			{
				var angleRadian = angle * Mathf.PI / 180f;
				var x           = ( int )( radius * Mathf.Cos( angleRadian ) ) + center.x;
				var y           = ( int )( radius * Mathf.Sin( angleRadian ) ) + center.y;
				if( plot( x, y ) )
					nbPointAccepted++;
			}

			return nbPointAccepted;

		}


		/// <summary>
		/// Visits the square [cx-middlesize, cx+middlesize) on both axes, so it is 2*middlesize
		/// wide. It returns true at the first cell plot rejects. It returns false if every cell is
		/// accepted, or if middlesize is 0 or less and nothing is visited.
		/// </summary>
		public static bool TraceQuad( int cx, int cy, int middlesize, Func<int, int, bool> plot )
		{
			var minx = cx - middlesize;
			var miny = cy - middlesize;
			var maxx = cx + middlesize;
			var maxy = cy + middlesize;

			for( var x = minx; x < maxx; x++ )
			{
				for( var y = miny; y < maxy; y++ )
				{
					if( !plot( x, y ) )
						return true;
				}
			}

			return false;
		}
	}
}
