/*
 * Checks the room editor's grid helpers against values worked out cell by cell. Array2D<T> wraps a
 * pattern[x, y] array with a default value. Its nested PatternArray holds the same kind of data as
 * a flat row-major array with a size and an out-of-range value. Later checks cover derived maps
 * (thickness, blur, normals), colour conversions, shape tracing and light stamping. Each check
 * builds its own grids, so none depends on another.
 */
using System.Collections.Generic;
using Magic.RoomEditor;
using UnityEngine;
using Xunit;

public class GridTests
{
    /// <summary>
    /// The size comes from the array's two dimensions, so the first index is x (width) and the
    /// second is y; a {{1,2},{3,4},{5,6}} literal gives a 3 x 2 grid.
    /// </summary>
    static Array2D<int> Grid(int[,] values)
    {
        return new Array2D<int>(new Vector2Int(values.GetLength(0), values.GetLength(1))) { pattern = values };
    }

    /// <summary>
    /// The height is rowMajor.Length / width with integer division. The out-of-range value is
    /// false, which the border matching and thickness checks rely on.
    /// </summary>
    static Array2D<bool>.PatternArray Bools(int width, params bool[] rowMajor)
    {
        return new Array2D<bool>.PatternArray(rowMajor, new Vector2Int(width, rowMajor.Length / width), false);
    }

    [Fact]
    public void Array2DCopiesResetsCutsPadsAndClearsLines()
    {
        var grid = Grid(new[,] { { 1, 2 }, { 3, 4 } });
        grid.defaultValue = 9;
        // The copy must own its array: writing 7 into it leaves the source's 1 in place.
        var copy = new Array2D<int>(grid);
        copy.pattern[0, 0] = 7;
        Assert.Equal(1, grid.pattern[0, 0]);
        // The whole x = 1 column {3, 4} is refilled with 9, the defaultValue the copy took over
        // from grid.
        copy.LineXArray2D(1);
        Assert.Equal(new[,] { { 7, 2 }, { 9, 9 } }, copy.pattern);

        // The old 2 x 2 values move into a 3 x 1 grid. Cells present in both keep their values (1
        // and 3 at y = 0), the y = 1 values are dropped, and the new x = 2 cell takes the default
        // 9.
        var updated = new Array2D<int>(new Vector2Int(3, 1)) { defaultValue = 9 }.UpdateArray(grid.pattern);
        Assert.Equal(new[,] { { 1 }, { 3 }, { 9 } }, updated);

        grid.LineXArray2D(0);
        Assert.Equal(new[,] { { 9, 9 }, { 3, 4 } }, grid.pattern);
        // The y = 1 row is cleared across every x, so 4 becomes 9 while the 3 at y = 0 stays.
        grid.LineYArray2D(1);
        Assert.Equal(new[,] { { 9, 9 }, { 3, 9 } }, grid.pattern);
        grid.Reset();
        Assert.Equal(new[,] { { 9, 9 }, { 9, 9 } }, grid.pattern);
    }

    [Fact]
    public void ToPatternArrayStartsAtTheTopRowAndMirrorsX()
    {
        // pattern[x, y]: the column x = 0 holds 1 (y = 0) and 2 (y = 1).
        var grid = Grid(new[,] { { 1, 2 }, { 3, 4 }, { 5, 6 } });
        // The flat output starts from the highest y: row y = 1 reads 2, 4, 6 left to right, then
        // row y = 0 reads 1, 3, 5. With true, each row is read from x = 2 down to 0.
        Assert.Equal(new[] { 2, 4, 6, 1, 3, 5 }, grid.ToPatternArray().array);
        Assert.Equal(new[] { 6, 4, 2, 5, 3, 1 }, grid.ToPatternArray(true).array);
        // The size is (width, height) = (3, 2), taken from the pattern's dimensions rather than
        // the flat length.
        Assert.Equal(new Vector2Int(3, 2), grid.ToPatternArray().size);
    }

    [Fact]
    public void PatternArrayIndexesRowMajorWithinBounds()
    {
        var array = new Array2D<int>.PatternArray(new[] { 0, 1, 2, 3, 4, 5, 6, 7 }, new Vector2Int(4, 2), -1);
        // The flat index is x + y * width, so (2, 1) maps to 2 + 1 * 4 = 6, which holds 6.
        Assert.Equal(6, array.GetValueAt(2, 1));
        Assert.Equal(-1, array.GetValueAt(4, 0));
        Assert.Equal(-1, array.GetValueAt(new Vector2Int(0, -1)));
        // For (4, 0), which lies outside width 4, GetValidValueAt yields 0 rather than the -1 that
        // GetValueAt gives.
        Assert.Equal(0, array.GetValidValueAt(4, 0));
        Assert.Equal(new Vector2Int(2, 1), array.GetIndex2DAt(6));
        Assert.Equal(6, array.GetIndex(2, 1));
        // Out-of-range coordinates give a null index. (3, 0) shifted by Vector2Int.right is (4,
        // 0), which lies outside width 4.
        Assert.Null(array.GetIndex(-1, 0));
        Assert.Null(array.GetIndex(3, Vector2Int.right));
        // There is no bounds check here: x = 4 in row 0 is flat index 4, the first cell of row 1.
        Assert.Equal(4, array.GetUnsafeValueAt(4, 0));

        // The write to (5, 0), outside the width, leaves the array unchanged, as the full-array
        // check shows. (1, 1) is index 5 and takes 8.
        array.SetValueAt(9, 5, 0);
        array.SetValueAt(8, new Vector2Int(1, 1));
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 8, 6, 7 }, array.array);

        // A null source fills all width * height cells with the default value.
        var empty = new Array2D<int>.PatternArray(null, new Vector2Int(2, 1), 3);
        Assert.Equal(new[] { 3, 3 }, empty.array);
        var source = new[] { 1, 2 };
        // The final true makes the pattern copy its source, so the caller's array keeps its 1.
        new Array2D<int>.PatternArray(source, new Vector2Int(2, 1), 0, true).array[0] = 5;
        Assert.Equal(1, source[0]);
    }

    [Fact]
    public void PatternPositionsInsideAndOverTheBorder()
    {
        var map = Bools(3,
            true, true, false,
            false, true, true);
        var pattern = Bools(2, true, true);
        // The 2 x 1 all-true pattern is found at each top-left position where it fits wholly
        // inside the grid: x = 0 on row 0 and x = 1 on row 1.
        Assert.Equal(new List<Vector2Int> { new Vector2Int(0, 0), new Vector2Int(1, 1) }, map.GetPatternPositions(pattern));

        // Over the border the outside cells read false, so (false, true) also matches at x = -1.
        var edge = Bools(2, false, true);
        Assert.Equal(new List<Vector2Int> { new Vector2Int(0, 1) }, map.GetPatternPositions(edge));
        // With outside tiles included, a position may start off the grid. At (-1, 0) the pattern's
        // false lands outside and its true lands on (0, 0).
        Assert.Equal(new List<Vector2Int> { new Vector2Int(-1, 0), new Vector2Int(0, 1) }, map.GetPatternPositionsIncludeOutsideTiles(edge));
    }

    [Fact]
    public void FlattenedBooleansMatchEveryFlagOrASubset()
    {
        var tiles = new Array2D<PatternTiles>.PatternArray(new[]
        {
            PatternTiles.Ground | PatternTiles.Door, PatternTiles.Ground, PatternTiles.Air, PatternTiles.None
        }, new Vector2Int(4, 1), PatternTiles.None);
        var wanted = new[] { PatternTiles.Ground | PatternTiles.Door };

        // By default a tile passes only when it equals a wanted value. With true, Ground and None
        // also pass because their flags are a subset of Ground | Door, while Air does not.
        Assert.Equal(new[] { true, false, false, false }, tiles.GetFlattenedBooleanNullableArrayEqualTo(wanted).array);
        Assert.Equal(new[] { true, true, false, true }, tiles.GetFlattenedBooleanNullableArrayEqualTo(wanted, true).array);
    }

    [Fact]
    public void ThicknessBlurAndNormalMaps()
    {
        // Radius 1 samples 360 angles: 356 truncate onto the cell itself, four onto its neighbours.
        var full = Bools(3, true, true, true, true, true, true, true, true, true);
        // On a fully filled grid the centre cell scores 180 and a corner cell scores one less.
        // With a radius of 1 the centre scores 0.
        var thickness = full.GetThicknessMapOf(2);
        Assert.Equal(180f, thickness.GetValueAt(1, 1));
        Assert.Equal(179f, thickness.GetValueAt(0, 0));
        Assert.Equal(0f, full.GetThicknessMapOf(1).GetValueAt(1, 1));

        // Blurring runs in place: each cell already sees the new value of the cell before it.
        var blur = Bools(3, true, true, true).GetBlurredMapOf(1);
        Assert.Equal(new[] { 0.25f, 0.3125f, 0.078125f }, blur.array);

        var heights = new Array2D<float>.PatternArray(new[] { 0f, 1f, 2f }, new Vector2Int(3, 1), 0);
        // Along the ramp 0, 1, 2, the centre cell spans two steps and gets twice the x value of an
        // edge cell. The two edge cells have opposite signs.
        var normals = Array2D<float>.PatternArray.GetNormalMap(heights);
        Assert.Equal(new Vector2(-20, 0), normals.GetValueAt(1, 0));
        Assert.Equal(new Vector2(-10, 0), normals.GetValueAt(0, 0));
        Assert.Equal(new Vector2(10, 0), normals.GetValueAt(2, 0));
    }

    [Fact]
    public void ColourConversionsTracesAndTexture()
    {
        var floats = new Array2D<float>.PatternArray(new[] { 0f, 25f, 50f }, new Vector2Int(3, 1), 0);
        // 25 gives a channel value of 0.5, and 50 gives a full channel of 1.
        var grey = PatternArrayTools.ConvertFloatToColor(floats);
        Assert.Equal(0.5f, grey.array[1].r);
        Assert.Equal(1f, grey.array[2].b);

        var vectors = new Array2D<Vector2>.PatternArray(new[] { new Vector2(-2, 0), new Vector2(2, 1) }, new Vector2Int(2, 1), Vector2.zero);
        // An x of -2 gives red 0, a y of 0 gives green 0.5, and a y of 1 gives green 0.75.
        var coloured = PatternArrayTools.ConvertVector2ToColor(vectors);
        Assert.Equal(0f, coloured.array[0].r);
        Assert.Equal(0.5f, coloured.array[0].g);
        Assert.Equal(0.75f, coloured.array[1].g);

        // The return value counts the cells visited: 360 for radius 1 and 8 for radius 0.
        Assert.Equal(360, PatternArrayTools.TraceCircle(new Vector2Int(0, 0), 1, (x, y) => true));
        Assert.Equal(8, PatternArrayTools.TraceCircle(new Vector2Int(0, 0), 0, (x, y) => true));
        var visited = new List<Vector2Int>();
        // Radius 1 around (5, 5) visits the 2 x 2 block from (4, 4) to (5, 5), x outer and y
        // inner. The result is false when the callback accepts every cell and true once a cell
        // fails, here any cell with x = 5.
        Assert.False(PatternArrayTools.TraceQuad(5, 5, 1, (x, y) => { visited.Add(new Vector2Int(x, y)); return true; }));
        Assert.Equal(new List<Vector2Int> { new Vector2Int(4, 4), new Vector2Int(4, 5), new Vector2Int(5, 4), new Vector2Int(5, 5) }, visited);
        Assert.True(PatternArrayTools.TraceQuad(5, 5, 1, (x, y) => x != 5));

        var colours = new Array2D<Color>.PatternArray(new[] { Color.red, Color.green, Color.black, Color.white }, new Vector2Int(2, 2), Color.clear);
        // The texture takes pixel (x, y) from flat index x + y * width, so (1, 0) is green and (0,
        // 1) is black.
        var texture = Array2D<Color>.PatternArray.GetTextureFromColorArray(colours);
        Assert.Equal(Color.green, texture.GetPixel(1, 0));
        Assert.Equal(Color.black, texture.GetPixel(0, 1));
    }

    [Fact]
    public void LightMapItemAddsALightAndSubtractsAShadowUpToTheCap()
    {
        var map = new Array2D<Vector3>.PatternArray(null, new Vector2Int(4, 4), Vector3.zero);
        var light = new LightMapItem.Data { lightType = LightMapItem.Data.eType.Light, position = new Vector3(2, 2, 0), size = 1, globalColor = new Color(1, 0.5f, 0) };
        // Cell (2, 1) lies exactly one unit from the light at (2, 2), which is its size.
        map.SetValueAt(new Vector3(0.25f, 0, 0), new Vector2Int(2, 1));

        LightMapItem.ApplyOn(light, map, 1.5f);
        Assert.Equal(new Vector3(1, 0.5f, 0), map.GetValueAt(2, 2));
        // A cell at the radius keeps its value.
        Assert.Equal(new Vector3(0.25f, 0, 0), map.GetValueAt(2, 1));
        // A second application adds the colour again: green becomes 0.5 + 0.5 = 1, and red becomes
        // 1 + 1 = 2, which is held at the 1.5 cap.
        LightMapItem.ApplyOn(light, map, 1.5f);
        Assert.Equal(new Vector3(1.5f, 1f, 0), map.GetValueAt(2, 2));

        // Red's complementary hue is cyan, so a red shadow takes green and blue away.
        var shadows = new Array2D<Vector3>.PatternArray(null, new Vector2Int(4, 4), Vector3.zero);
        // A shadow subtracts instead of adding, starting from an all-zero map.
        LightMapItem.ApplyOn(new LightMapItem.Data { lightType = LightMapItem.Data.eType.Shadow, position = new Vector3(2, 2, 0), size = 1, globalColor = Color.red }, shadows, 1);
        Assert.Equal(new Vector3(0, -1, -1), shadows.GetValueAt(2, 2));
    }
}
