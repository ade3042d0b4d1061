using Magic.RoomEditor;
using UnityEngine;
using Xunit;

public class ComponentTests : World
{
    static VisualAnchor Anchor(float x, float y, float z = 0)
    {
        var anchor = new GameObject("Anchor").AddComponent<VisualAnchor>();
        anchor.transform.position = new Vector3(x, y, z);
        anchor.depthRange = Vector2.zero;
        return anchor;
    }

    static VisualLink Link()
    {
        var link = new GameObject("Link").AddComponent<VisualLink>();
        new GameObject("Segment").transform.SetParent(link.transform, false);
        link.UpdateOptime();
        return link;
    }

    [Fact]
    public void UpdateOptimeCachesSquaresAndCosines()
    {
        var link = Link();
        // 4, 9 and 100 are the squares of a prefab length 2, a minimum 3 and a maximum 10;
        // cosOrientation 1 matches an orientation of 0 degrees.
        Assert.Equal((4f, 9f, 100f), (link.prefabLenght_magnitude, link.minLenght_magnitude, link.maxLenght_magnitude));
        Assert.Equal(Mathf.Cos(25 * Mathf.Deg2Rad), link.cosAngleRange);
        Assert.Equal(1f, link.cosOrientation);

        var anchor = Anchor(0, 0);
        Assert.True(link.IsValidStartAnchor(anchor));
        // A minimum size of 0.6, or an occupancy of 1.1, each make the anchor unfit as a start.
        anchor.minSize = 0.6f;
        Assert.False(link.IsValidStartAnchor(anchor));
        anchor.minSize = 0;
        anchor.occupencie = 1.1f;
        Assert.False(link.IsValidStartAnchor(anchor));
    }

    [Fact]
    public void TryToInstantiateLinkStretchesACopyAndRemovesFullAnchors()
    {
        var link = Link();
        var folder = new GameObject("Folder").transform;
        var start = Anchor(0, 0);
        var end = Anchor(0, 6);
        start.occupencie = 0.5f;

        // The anchors are 6 apart, and 36 lies between 9 and 100; the copy's y scale 3 is 6 over
        // the prefab length 2, and it sits at the start anchor, under a folder at the origin.
        var instance = link.TryToInstantiateLink(start, end, folder);
        Assert.Same(folder, instance.transform.parent);
        Assert.Equal(new Vector3(1, 3, 1), instance.transform.localScale);
        Assert.Equal(Vector3.zero, instance.transform.localPosition);
        Assert.True(instance.activeSelf);
        Assert.Equal(0.5f, end.occupencie);
        // Assert.False(start) relies on the stub's bool conversion, which reports a destroyed
        // anchor as false.
        Assert.False(start);
        Assert.True(end);

        // Anchors 12 apart give 144, over the maximum 100; a target at (6, 0) is 90 degrees from
        // the link's upward direction, beyond its 25-degree range.
        Assert.Null(link.TryToInstantiateLink(Anchor(0, 0), Anchor(0, 12), folder));
        Assert.Null(link.TryToInstantiateLink(Anchor(0, 0), Anchor(6, 0), folder));
        var busy = Anchor(0, 0);
        var busyEnd = Anchor(0, 6);
        busy.occupencie = busyEnd.occupencie = 0.8f;
        Assert.Null(link.TryToInstantiateLink(busy, busyEnd, folder));
        link.endSize = 2;
        Assert.Null(link.TryToInstantiateLink(Anchor(0, 0), Anchor(0, 6), folder));
        // Only the first call added a child, so each refused link left the folder untouched.
        Assert.Equal(1, folder.childCount);
    }

    [Fact]
    public void In2DTheDepthStaysOutOfTheLink()
    {
        var link = Link();
        link.is2D = true;
        link.orientation = 90;
        link.zPosIn2D = 0.5f;
        // UpdateOptime runs again because Link() filled the cache with the earlier settings.
        link.UpdateOptime();

        // Pointing left; the anchors' depths differ but the link stays 6 long and level.
        var instance = link.TryToInstantiateLink(Anchor(0, 0, 1), Anchor(-6, 0, 4), new GameObject("Folder").transform);
        Assert.NotNull(instance);
        // z comes from zPosIn2D rather than either anchor's depth, and 90 degrees about z turns
        // the link to the left.
        Assert.Equal(new Vector3(0, 0, 0.5f), instance.transform.localPosition);
        Assert.Equal(90f, instance.transform.localRotation.eulerAngles.z, 3);
    }

    [Fact]
    public void SmallComponentsShowHideAndRemoveThemselves()
    {
        var shown = new GameObject("Shown");
        var holder = new GameObject("Holder");
        holder.SetActive(false);
        // The holder is inactive while AutoHideLA is added and given its list, so the list is set
        // before the component wakes.
        holder.AddComponent<AutoHideLA>().gameObjectsToHide = new[] { shown };
        shown.SetActive(false);
        holder.SetActive(true);
        Assert.True(shown.activeSelf);
        holder.SetActive(false);
        Assert.False(shown.activeSelf);

        var art = new GameObject("Art").AddComponent<ArtID>();
        Assert.True(art);
        // The ArtID is still alive right after it is added, and is gone only after a Step;
        // PreBuildCleanup below, by contrast, removes the randomizer with no Step.
        Step(1);
        Assert.Null(art.gameObject.GetComponent<ArtID>());

        var randomizer = new GameObject("Random").AddComponent<VisualRandomizer>();
        randomizer.PreBuildCleanup();
        Assert.False(randomizer);

        var sprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
        var tile = ScriptableObject.CreateInstance<MagicTile>();
        tile.sprite = sprite;
        var data = new UnityEngine.Tilemaps.TileData();
        tile.GetTileData(default, null, ref data);
        Assert.Same(sprite, data.sprite);
    }
}
