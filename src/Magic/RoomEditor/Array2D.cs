/*
 * Stores a grid of T in a two-dimensional array indexed [x, y], with a size and a default value
 * used to clear, resize and pad it. ToPatternArray flattens the grid into a PatternArray, a
 * row-major one-dimensional array that answers out-of-range reads with a fixed value. PatternArray
 * carries the working operations: checked and unchecked access, index conversion, sliding pattern
 * matching, and image-style passes. Those passes build boolean masks, thickness, blur and normal
 * maps and textures, each into a newly allocated PatternArray.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;


namespace Magic.RoomEditor
{
	public class Array2D<T>
	{
		public Vector2Int size;
		public T          defaultValue;


		public T[,] pattern;


		/// <summary>
		/// Leaves size at zero and pattern null, so size must be set before Reset or any access.
		/// </summary>
		public Array2D() {}


		/// <summary>
		/// The new array holds default(T), not defaultValue; call Reset to fill it with
		/// defaultValue.
		/// </summary>
		public Array2D( Vector2Int size )
		{
			this.size = size;
			pattern   = new T[ size.x, size.y ];
		}


		/// <summary>
		/// Copies element by element into a fresh array, so the two grids do not share storage. For
		/// reference types, both grids still point at the same objects. toCopy.pattern must be at
		/// least toCopy.size in both dimensions.
		/// </summary>
		public Array2D( Array2D<T> toCopy )
		{
			size    = toCopy.size;
			pattern = new T[ size.x, size.y ];
			defaultValue = toCopy.defaultValue;
			for( var x = 0; x < size.x; x++ )
			{
				for( var y = 0; y < size.y; y++ )
					pattern[ x, y ] = toCopy.pattern[ x, y ];
			}
		}


		public void Reset()
		{
			pattern = ResetArray2D();
		}


		/// <summary>
		/// Clears column lineX to defaultValue. There is no bounds check, so an index outside
		/// 0..size.x-1 throws IndexOutOfRangeException.
		/// </summary>
		public void LineXArray2D( int lineX )
		{
			for( var y = 0; y < size.y; y++ )
				pattern[ lineX, y ] = defaultValue;
		}


		/// <summary>
		/// Clears row lineY to defaultValue, with the same unchecked indexing as LineXArray2D.
		/// </summary>
		public void LineYArray2D( int lineY )
		{
			for( var x = 0; x < size.x; x++ )
				pattern[ x, lineY ] = defaultValue;
		}


		/// <summary>
		/// Builds a new array filled with defaultValue without touching pattern; Reset is what
		/// assigns it.
		/// </summary>
		public T[,] ResetArray2D()
		{
			var array = new T[ this.size.x, this.size.y ];
			for( var x = 0; x < this.size.x; x++ )
			{
				for( var y = 0; y < this.size.y; y++ )
					array[ x, y ] = this.defaultValue;
			}

			return array;
		}


		/// <summary>
		/// Resizes the given array to this.size. The overlapping region is copied and the rest is
		/// padded with defaultValue. For example, a 2x2 input with size 3x1 copies (0,0) and (1,0)
		/// and pads (2,0).
		/// </summary>
		public T[,] UpdateArray( T[,] array )
		{
			var out2DArray = new T[ size.x, size.y ];

			var xArrayLength = array.GetLength( 0 );
			var yArrayLength = array.GetLength( 1 );
			for( var x = 0; x < size.x; x++ )
			{
				for( var y = 0; y < size.y; y++ )
				{
					if( xArrayLength > x && yArrayLength > y )
						out2DArray[ x, y ] = array[ x, y ];
					else
						out2DArray[ x, y ] = this.defaultValue;
				}
			}

			return out2DArray;
		}



		/// <summary>
		/// Rows are emitted from the highest y down, so the top row of pattern becomes row 0 of the
		/// flat array. Mirroring reverses x inside each row. For a 2x2 grid a(0,0) b(1,0) c(0,1)
		/// d(1,1), the result is [c,d,a,b], or [d,c,b,a] when mirrored. The size is taken from the
		/// array's real dimensions, not the size field.
		/// </summary>
		public PatternArray ToPatternArray( bool isMirroredX = false )
		{
			var          array1DSize = new Vector2Int( pattern.GetLength( 0 ), pattern.GetLength( 1 ) );
			var          array1D     = new T[ array1DSize.x * array1DSize.y ];
			var          index1D     = 0;
			for( var y = array1DSize.y - 1; y >= 0; y-- )
			{
				if( isMirroredX )
				{
					for( var x = array1DSize.x - 1; x >= 0; x-- )
					{
						array1D[ index1D ] = pattern[ x, y ];
						index1D++;
					}
				}
				else
				{
					for( var x = 0; x < pattern.GetLength( 0 ); x++ )
					{
						array1D[ index1D ] = pattern[ x, y ];
						index1D++;
					}
				}
			}

			return new PatternArray( array1D, array1DSize, defaultValue );
		}



		//T cannot be nullable and must be of the same type as T of the pattern array that made the match
		[Serializable]
		public class PatternArray
		{
			//Attributes
			public Vector2Int size;
			/// <summary>
			/// Row-major storage: cell (x, y) lives at y * size.x + x. The reference is readonly
			/// but the elements are freely written.
			/// </summary>
			public readonly T[] array;
			/// <summary>
			/// Returned by the bounds-checked getters for any coordinate outside size.
			/// </summary>
			private readonly T outsideBoundsValue;


			/// <summary>
			/// A null array gets a new one filled with outsideBoundsValue. isDeepCopy copies the
			/// first size.x * size.y elements. Otherwise the caller's array is shared, so writes
			/// show up on both sides. The size is not checked against the array's length.
			/// </summary>
			public PatternArray( T[] array, Vector2Int size, T outsideBoundsValue, bool isDeepCopy = false )
			{
				if( array == null ) // If the given array is null, initialize a empty 1DArray with outside bounds value
				{
					this.array = new T[ size.x * size.y ];
					for( var i = 0; i < this.array.Length; i++ )
						this.array[ i ] = outsideBoundsValue;
				}
				else
				{
					if( isDeepCopy )
					{
						this.array = new T[ size.x * size.y ];
						for( int i = 0; i < this.array.Length; i++ )
							this.array[ i ] = array[ i ];
					}
					else
						this.array = array;
				}

				this.size               = size;
				this.outsideBoundsValue = outsideBoundsValue;
			}


			/// <summary>
			/// The Enum.ToObject cast and the HasFlag calls need T to be the same enum as
			/// PatternTiles, or they throw. By default a cell is true when it contains all bits of
			/// any entry. A zero entry matches every cell. With checkAllType, a cell is true when
			/// any entry contains all of the cell's bits. An empty list gives an all-false mask.
			/// </summary>
			public Array2D<bool>.PatternArray GetFlattenedBooleanNullableArrayEqualTo( IReadOnlyList<PatternTiles> trueValues, bool checkAllType = false )
			{
				var boolMap = new Array2D<bool>.PatternArray( null, this.size, false );

				var type = typeof( T );

				for( int i = 0; i < this.array.Length; i++ )
				{
					bool foundValue = false;

					for( int j = 0; j < trueValues.Count; j++ )
					{
						var thisValueFromMap = (Enum)Enum.ToObject( type, array[ i ] );
						if( checkAllType )
						{
							if( trueValues[ j ].HasFlag( thisValueFromMap ) )
							{
								foundValue = true;
								break;
							}
						}
						else
						{
							if( thisValueFromMap.HasFlag( trueValues[ j ] ) )
							{
								foundValue = true;
								break;
							}
						}
					}

					boolMap.array[ i ] = foundValue;
				}

				return boolMap;
			}

			public T GetValueAt( int x, int y )
			{
				if( x >= 0 && y >= 0 && x < this.size.x && y < this.size.y )
					return this.array[ y * this.size.x + x ];

				return this.outsideBoundsValue;
			}

			
			/// <summary>
			/// Unlike GetValueAt, this returns default(T) outside the bounds, which is zero or
			/// false for value types, and null for references.
			/// </summary>
			[CanBeNull]
			public T GetValidValueAt( int x, int y )
			{
				if( x >= 0 && y >= 0 && x < this.size.x && y < this.size.y )
					return this.array[ y * this.size.x + x ];

				return default;
			}


			public T GetValueAt( Vector2Int pos )
			{
				if( pos.x >= 0 && pos.y >= 0 && pos.x < this.size.x && pos.y < this.size.y )
					return this.array[ pos.y * this.size.x + pos.x ];

				return this.outsideBoundsValue;
			}


			/// <summary>
			/// Unchecked. An x past the row end wraps into the next row instead of throwing; with
			/// size.x 4, (4,0) reads (0,1). Only an index outside the whole array throws.
			/// </summary>
			public T GetUnsafeValueAt( int x, int y )
			{
				return this.array[ y * this.size.x + x ];
			}


			/// <summary>
			/// Writes outside the bounds are silently ignored.
			/// </summary>
			public void SetValueAt( T value, int x, int y )
			{
				if( x >= 0 && y >= 0 && x < this.size.x && y < this.size.y )
					this.array[ y * this.size.x + x ] = value;
			}


			public void SetUnsafeValueAt( T value, int x, int y )
			{
				this.array[ y * this.size.x + x ] = value;
			}


			public void SetValueAt( T value, Vector2Int position )
			{
				if( position.x >= 0 && position.y >= 0 && position.x < this.size.x && position.y < this.size.y )
					this.array[ position.y * this.size.x + position.x ] = value;
			}


			/// <summary>
			/// Inverse of the row-major index. With size.x 3, index 7 gives y 7/3 = 2 and x 7-6 =
			/// 1.
			/// </summary>
			public Vector2Int GetIndex2DAt( int index )
			{
				var yIndex = index / this.size.x;
				return new Vector2Int( index - yIndex * this.size.x, yIndex );
			}


			public int? GetIndex( int x, int y )
			{
				if( x >= 0 && y >= 0 && x < this.size.x && y < this.size.y )
					return y * this.size.x + x;

				return null;
			}


			public int? GetIndex( Vector2Int position )
			{
				if( position.x >= 0 && position.y >= 0 && position.x < this.size.x && position.y < this.size.y )
					return position.y * this.size.x + position.x;

				return null;
			}


			public int GetUnsafeIndex( Vector2Int position )
			{
				return position.y * this.size.x + position.x;
			}


			/// <summary>
			/// Converting to 2D before adding the offset means a step past an edge yields null
			/// instead of wrapping. With size.x 3, index 2 is (2,0), and a step right gives (3,0),
			/// which is null.
			/// </summary>
			public int? GetIndex( int index, Vector2Int offset )
			{
				return GetIndex( GetIndex2DAt( index ) + offset );
			}


			/// <summary>
			/// norm sets how many rings GetThicknessAt samples per cell.
			/// </summary>
			public Array2D<float>.PatternArray GetThicknessMapOf( int norm )
			{
				var thicknessMap = new Array2D<float>.PatternArray( null, this.size, 0 );

				for( int x = 0; x < size.x; x++ )
				{
					for( int y = 0; y < size.y; y++ )
					{
						var thickness = GetThicknessAt( x, y, norm );

						thicknessMap.SetUnsafeValueAt( thickness, x, y );
					}
				}

				return thicknessMap;
			}


			/// <summary>
			/// Seeds 1 where a cell equals true and 0 elsewhere, so it is meaningful for boolean
			/// maps. Each pass overwrites blurMap in place, x outer and y inner. Cells already
			/// updated in a pass feed the cells read after them.
			/// </summary>
			public Array2D<float>.PatternArray GetBlurredMapOf( int iteration )
			{
				var blurMap = new Array2D<float>.PatternArray( null, this.size, 0 );

				for( var i = 0; i < blurMap.array.Length; i++ )
					blurMap.array[ i ] = array[ i ].Equals( true ) ? 1 : 0;


				for( var i = 0; i < iteration; i++ )
				{
					for( var x = 0; x < size.x; x++ )
					{
						for( var y = 0; y < size.y; y++ )
						{
							var blurriness = GetBlurIterationAt( x, y, blurMap );
							blurMap.SetUnsafeValueAt( blurriness, x, y );
						}
					}
				}

				return blurMap;
			}


			/// <summary>
			/// Computes the per-cell height gradient from GetNormAt, multiplied by intensity (10 by
			/// default).
			/// </summary>
			public static Array2D<Vector2>.PatternArray GetNormalMap( Array2D<float>.PatternArray array, float intensity = 10 )
			{
				var normalMap = new Array2D<Vector2>.PatternArray( null, array.size, Vector2.zero );

				for( var x = 0; x < array.size.x; x++ )
				{
					for( var y = 0; y < array.size.y; y++ )
					{
						var norm = GetNormAt( x, y, array ) * intensity;
						normalMap.SetUnsafeValueAt( norm, x, y );
					}
				}

				return normalMap;
			}

			/// <summary>
			/// The result is (left neighbour - right neighbour, lower neighbour - upper neighbour).
			/// Outside cells count as 0.
			/// </summary>
			private static Vector2 GetNormAt( int x, int y, Array2D<float>.PatternArray heightMap )
			{
				var index = heightMap.GetUnsafeIndex( new Vector2Int( x, y ) );

				var rightIndex = heightMap.GetIndex( index, Vector2Int.right );
				var right      = !rightIndex.HasValue ? 0 : heightMap.array[ rightIndex.Value ];

				var leftIndex = heightMap.GetIndex( index, Vector2Int.left );
				var left      = !leftIndex.HasValue ? 0 : heightMap.array[ leftIndex.Value ];

				var upIndex = heightMap.GetIndex( index, Vector2Int.up );
				var up      = !upIndex.HasValue ? 0 : heightMap.array[ upIndex.Value ];

				var downIndex = heightMap.GetIndex( index, Vector2Int.down );
				var down      = !downIndex.HasValue ? 0 : heightMap.array[ downIndex.Value ];

				var norm = new Vector2( left - right, down - up );
				return norm;
			}


			/// <summary>
			/// Averages the four edge neighbours, excluding the cell itself, and always divides by
			/// 4. Missing neighbours therefore act as 0: on a map of all 1, an edge cell becomes
			/// 0.75 and a corner 0.5.
			/// </summary>
			private static float GetBlurIterationAt( int x, int y, Array2D<float>.PatternArray map )
			{
				var index = map.GetUnsafeIndex( new Vector2Int( x, y ) );

				var offsets = new Vector2Int[]
				{
					new Vector2Int( 1, 0 ), new Vector2Int( 0, 1 ), new Vector2Int( -1, 0 ), new Vector2Int( 0, -1 ),
				};

				var averageValue = 0f;
				for( var i = 0; i < offsets.Length; i++ )
				{
					var neighborIndex = map.GetIndex( index, offsets[ i ] );
					if( !neighborIndex.HasValue )
						continue;

					averageValue += map.array[ neighborIndex.Value ];
				}

				var averageFinal = averageValue / offsets.Length;
				return averageFinal;
			}


			/// <summary>
			/// Samples rings of radius 1 to norm-1 and weights each ring's accepted point count by
			/// 1 - i/norm. With norm 4, the weights are 0.75, 0.5 and 0.25. A norm of 1 or less
			/// skips the loop and gives 0. Points off the map read outsideBoundsValue.
			/// </summary>
			private float GetThicknessAt( int x, int y, int norm )
			{
				var thickness = 0f;
				var radius    = 1f / norm;
				for( int i = 1; i < norm; i++ )
				{
					var iradius   = i * radius * -1 + 1;
					var percentPt = PatternArrayTools.TraceCircle( new Vector2Int( x, y ), i, ( plotx, ploty ) =>
					{
						var value = GetValueAt( plotx, ploty );
						if( value == null || value.Equals( false ) )
							return false;

						return true;
					} );

					thickness += percentPt * iradius;
				}

				return thickness;
			}



			/// <summary>
			/// Places pattern's (0,0) at position with no bounds checks. The caller must keep the
			/// whole pattern inside the map, as GetPatternPositions does; otherwise rows wrap or
			/// the read throws.
			/// </summary>
			public bool UnsafePatternMatching( Vector2Int position, PatternArray pattern, Func<T, T, bool> condition )
			{
				for( int y = 0; y < pattern.size.y; y++ )
				{
					for( int x = 0; x < pattern.size.x; x++ )
					{
						var mapValue = GetUnsafeValueAt( position.x + x, position.y + y );
						var patValue = pattern.GetUnsafeValueAt( x, y );
						if( !condition( mapValue, patValue ) )
							return false;
					}
				}

				return true;
			}


			/// <summary>
			/// Checked variant: cells past the map edge compare as outsideBoundsValue.
			/// </summary>
			private bool PatternMatching( Vector2Int position, PatternArray pattern, Func<T, T, bool> condition )
			{
				for( int y = 0; y < pattern.size.y; y++ )
				{
					for( int x = 0; x < pattern.size.x; x++ )
					{
						var mapValue  = GetValueAt( position.x + x, position.y + y );
						var patValue = pattern.GetValueAt( x, y );
						if( !condition( mapValue, patValue ) )
							return false;
					}
				}

				return true;
			}


			/// <summary>
			/// Tests every position where the pattern fits entirely; a 5x4 map with a 2x2 pattern
			/// tests x 0..3 and y 0..2, which is 12 positions. A pattern larger than the map yields
			/// none. Each match is kept only if a random draw falls under probability, and all
			/// matches are kept at 1.
			/// </summary>
			public List<Vector2Int> GetPatternPositions( PatternArray pattern, Func<T, T, bool> condition = null, float probability = 1 )
			{
				if( condition == null )
					condition = ( map, pat ) => map.Equals( pat );

				var matches = new List<Vector2Int>();
				for( int y = 0; y <= this.size.y - pattern.size.y; y++ )
				{
					for( int x = 0; x <= this.size.x - pattern.size.x; x++ )
					{
						var position = new Vector2Int( x, y );
						if( UnsafePatternMatching( position, pattern, condition ) )
						{
							if( probability == 1 || UnityEngine.Random.value < probability )
								matches.Add( position );
						}
					}
				}

				return matches;
			}


			/// <summary>
			/// Positions run from -1 to size inclusive on both axes, so the pattern may hang off
			/// any edge. A 3x3 map tests 25 positions, and overhanging cells compare against
			/// outsideBoundsValue.
			/// </summary>
			public List<Vector2Int> GetPatternPositionsIncludeOutsideTiles( PatternArray pattern, Func<T, T, bool> condition = null, float probability = 1 )
			{
				if( condition == null )
					condition = ( map, pat ) => map.Equals( pat );

				var matches = new List<Vector2Int>();
				for( int y = -1; y <= this.size.y; y++ )
				{
					for( int x = -1; x <= this.size.x; x++ )
					{
						var position = new Vector2Int( x, y );
						if( PatternMatching( position, pattern, condition ) )
						{
							if( probability == 1 || UnityEngine.Random.value < probability )
								matches.Add( position );
						}
					}
				}

				return matches;
			}


			/// <summary>
			/// Unity's SetPixels fills rows from the bottom row up, so array index y * size.x + x
			/// lands on texel (x, y). Apply uploads the pixels to the GPU.
			/// </summary>
			public static Texture2D GetTextureFromColorArray( Array2D<Color>.PatternArray colorMap )
			{
				var         texture  = new Texture2D( colorMap.size.x, colorMap.size.y, TextureFormat.RGBAFloat, false );
				Color[] colorArray = colorMap.array;

				texture.SetPixels( colorArray );
				texture.Apply();
				return texture;
			}
		}
	}
}
