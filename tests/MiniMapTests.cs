/*
 * Checks the MiniMap component once the castle is loaded. The checks cover the texture painted
 * from the loaded rooms, the values pushed to the fog mask material, the display modes, full-map
 * panning and zooming, and the icons tied to MapIconOwner objects. MiniMap's private state
 * (mapMode, zoom, iconsList, maskMaterial, mapMoveOffset) is read through reflection without
 * changing the class.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using DefaultNamespace.General;
using Magic.Generator;
using Magic.Packages.MagicLoading.Runtime.Data;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.RoomEditor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class MiniMapTests : World
{
    MiniMap Map => content.miniMap;

    /// <summary>
    /// If no field has this name, GetField returns null and the GetValue call throws.
    /// </summary>
    T Field<T>(string name)
    {
        return (T)typeof(MiniMap).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Map);
    }

    float Mask(string property)
    {
        // The mask values are read from the material by shader property ID.
        return Field<Material>("maskMaterial").GetFloat(Shader.PropertyToID(property));
    }

    /// <summary>
    /// The private mode value is compared through its ToString name.
    /// </summary>
    string Mode => Field<object>("mapMode").ToString();
    float Zoom => Field<float>("zoom");
    int IconCount => Field<IDictionary>("iconsList").Count;

    Texture2D Texture => (Texture2D)Map.mapImage.GetComponent<RawImage>().texture;

    /// <summary>
    /// Converting to Color32 turns float channels into 0..255 bytes, so the pixel checks compare
    /// exact byte values.
    /// </summary>
    static Color32 Pixel(Texture2D texture, int x, int y)
    {
        return texture.GetPixel(x, y);
    }

    MapIconOwner Teleporter(string room)
    {
        return LoadedRoom(room).gameObject.GetComponentInChildren<MapIconOwner>();
    }

    [Fact]
    public void ALayoutGetsATextureWithItsLoadedRoomsPainted()
    {
        Run("LoadLevelLayout Castle");
        // Castle spans x -20..40 and y 0..24.
        Assert.Equal((60, 24), (Texture.width, Texture.height));
        Assert.Equal(new Color32(89, 114, 153, 255), Pixel(Texture, 25, 5));
        Assert.Equal(new Color32(0, 0, 0, 0), Pixel(Texture, 20, 0));
        Assert.Equal(new Color32(200, 200, 255, 255), Pixel(Texture, 26, 3));
        Assert.Equal(new Color32(204, 76, 63, 255), Pixel(Texture, 25, 17));

        // Rooms of additional layouts are not painted, even inside the map.
        var extra = ScriptableObject.CreateInstance<LevelLayout>();
        GameContent.AddNode(extra, LevelDatabase.GetRoomByName("CaveA").GetDescriptor<RoomDescriptor>(), 0, 0, 1);
        LevelManager.LoadAdditionnalLevelLayout(extra, new Vector2(-20, 12));
        Step();
        Assert.NotNull(LoadedRoom("CaveA"));
        // A room from an additional layout stays unpainted; pixel (5, 17) remains transparent.
        Assert.Equal(new Color32(0, 0, 0, 0), Pixel(Texture, 5, 17));

        Run("LoadGraphAndGenerate caves-gen");
        var layout = content.levelManager.currentLevelLayout;
        // The expected width runs from the leftmost room's x, or 0 if that is further left, to the
        // right edge of the rightmost room, with each room taken as 16 wide.
        var width = (int)layout.rooms.Max(r => r.position.x + 16) - (int)Mathf.Min(0, layout.rooms.Min(r => r.position.x));
        Assert.Equal(width, Texture.width);
    }

    [Fact]
    public void TheFogMaskFollowsThePlayerAndUncoversNewRooms()
    {
        Run("LoadLevelLayout Castle");
        // Ratio is width over height. Radius and fade are fractions of the 60 width, and the
        // centre is the player's (25, 3) divided by 60 and 24.
        Assert.Equal(60f / 24f, Mask("_Ratio"));
        Assert.Equal(6f / 60f, Mask("_Radius"));
        Assert.Equal(2f / 60f, Mask("_FadeSize"));
        Assert.Equal(25f / 60f, Mask("_centerX"), 5);
        Assert.Equal(3f / 24f, Mask("_centerY"), 5);

        // Painting a new room moves the centre and sets the brush to fractions of the map. The
        // mask texture is half the map size: 30 x 12.
        Map.PaintOnNewRoom(LoadedRoom("Tower"));
        Assert.Equal(0.5f, Mask("_centerX"));
        Assert.Equal(0.75f, Mask("_centerY"));
        Assert.Equal(25f / 60f, Mask("_BrushSizeX"));
        Assert.Equal(17f / 24f, Mask("_BrushSizeY"));
        Assert.Equal((30, 12), (Map.mapMask.GetComponent<RawImage>().texture.width, Map.mapMask.GetComponent<RawImage>().texture.height));
    }

    [Fact]
    public void MapModesSetAlphasParentsZoomAndIconSizes()
    {
        Run("LoadLevelLayout Castle");
        var icon = (RectTransform)Teleporter("Hall").MyMapIcon.transform.GetChild(0);

        Map.SetDisplayToFullMap();
        Assert.Equal(("FullMap", 0f, 1f, true, 4f), (Mode, Map.miniMapGroup.alpha, Map.fullMapGroup.alpha, Map.fullMapGroup.interactable, Zoom));
        Assert.Same(Map.fullMapHolder, Map.mapParent.parent);
        Assert.Equal(Map.fullMapiconSize, icon.sizeDelta);
        // The map image size is the 60 x 24 texture times zoom 4.
        Assert.Equal(new Vector2(240, 96), ((RectTransform)Map.mapImage.transform).sizeDelta);

        Map.SetDisplayToTeleportMap();
        // The teleport map shows the full map group at zoom 4.
        Assert.Equal(("TeleportMap", 1f, 4f), (Mode, Map.fullMapGroup.alpha, Zoom));

        Map.SetDisplayToMiniMap();
        Assert.Equal(("Minimap", 1f, 0f, false, 2f), (Mode, Map.miniMapGroup.alpha, Map.fullMapGroup.alpha, Map.fullMapGroup.interactable, Zoom));
        Assert.Same(Map.minimapHolder, Map.mapParent.parent);
        Assert.Equal(Map.miniMapiconSize, icon.sizeDelta);

        MiniMap.RemoveMiniMap();
        Assert.Equal(("NoMap", 0f), (Mode, Map.miniMapGroup.alpha));
        // While the minimap is removed, asking for the minimap leaves the mode at NoMap until
        // ReAddMiniMap.
        Map.SetDisplayToMiniMap();
        Assert.Equal("NoMap", Mode);
        MiniMap.ReAddMiniMap();
        Assert.Equal(("Minimap", 1f), (Mode, Map.miniMapGroup.alpha));

        LoadScheduler.UnloadAll(null);
        // A full unload hides both groups, empties the icon list and deactivates the existing
        // icons.
        Assert.Equal((0f, 0f, 0), (Map.miniMapGroup.alpha, Map.fullMapGroup.alpha, IconCount));
        Assert.False(icon.gameObject.activeInHierarchy);
    }

    [Fact]
    public void FullMapZoomIsClampedAndPanScalesWithZoom()
    {
        Run("LoadLevelLayout Castle");
        Map.SetDisplayToFullMap();
        Assert.Equal(new Vector2(-20, -12), Field<Vector2>("mapMoveOffset"));

        EngineHost.SetAxis("Horizontal", 1);
        Step(1);
        // One frame of Horizontal input moves the offset 10 the other way. With invertInput off,
        // the next frame moves it 10 back to -20.
        Assert.Equal(new Vector2(-30, -12), Field<Vector2>("mapMoveOffset"));
        Map.invertInput = false;
        Step(1);
        Assert.Equal(new Vector2(-20, -12), Field<Vector2>("mapMoveOffset"));

        // Zooming from 4 to 4.5 scales the pan offset by the same ratio.
        EngineHost.SetAxis("Horizontal", 0);
        EngineHost.SetAxis("Zoom", 1);
        Step(1);
        Assert.Equal(4.5f, Zoom);
        // The offset scales by 4.5 / 4: -20 becomes -22.5, and -12 becomes -13.5.
        Assert.Equal(new Vector2(-22.5f, -13.5f), Field<Vector2>("mapMoveOffset"));
        // Fifty more frames of zoom input reach maxZoom and stay there, and the reverse input
        // reaches minZoom.
        Step(50);
        Assert.Equal(Map.maxZoom, Zoom);
        EngineHost.SetAxis("Zoom", -1);
        Step(50);
        Assert.Equal(Map.minZoom, Zoom);
    }

    [Fact]
    public void IconsShowOnceFollowTheirOwnerAndTeleport()
    {
        Run("LoadLevelLayout Castle");
        // The castle holds two teleporters with icons.
        Assert.Equal(2, IconCount);
        var owner = Teleporter("Hall");
        var icon = owner.MyMapIcon;
        var holder = (RectTransform)icon.transform;
        Assert.Same(Map.mapImage.transform, holder.parent);
        // The icon at (32, 2) is anchored relative to the map's left edge at x = -20: (32 + 20) /
        // 60 across and 2 / 24 up.
        Assert.Equal(52f / 60f, holder.anchorMin.x, 4);
        Assert.Equal(2f / 24f, holder.anchorMax.y, 4);
        Assert.Equal(new Vector2(32, 2), icon.Position);
        Assert.Same(owner, icon.AssociatedObject);
        Assert.Equal((LoadedRoom("Hall"), content.castle, content.castle.rooms[1]), (icon.loadInfo.roomData, icon.loadInfo.levelLayout, icon.loadInfo.roomNode));
        Assert.Same(LevelDatabase.GetRoomByName("Hall").GetDescriptor<LevelDescriptor>(), icon.loadInfo.levelDesc);

        // The icon follows its owner's active state.
        owner.gameObject.SetActive(false);
        Assert.False(icon.gameObject.activeSelf);
        owner.gameObject.SetActive(true);
        Assert.True(icon.gameObject.activeSelf);

        Map.SelectIcon(owner);
        Assert.Same(icon.gameObject, EventSystem.current.currentSelectedGameObject);
        EventSystem.current.SetSelectedGameObject(null);
        Map.SelectAnyTeleporter();
        // SelectAnyTeleporter selects an object tagged TPIcon.
        Assert.Equal("TPIcon", EventSystem.current.currentSelectedGameObject.tag);

        Map.SetDisplayToTeleportMap();
        ((BasicMapIcon)icon).TeleportPlayerToOwner();
        // Teleporting puts the player on the icon's position and sets the display back to the
        // minimap.
        Assert.Equal(new Vector3(32, 2, 0), content.player.position);
        Assert.Equal("Minimap", Mode);

        Object.Destroy(owner.gameObject);
        Step(1);
        // One frame after its owner is destroyed, the icon is dropped from the list and hidden.
        Assert.Equal(1, IconCount);
        Assert.False(icon.gameObject.activeSelf);
        var other = Teleporter("Tower");
        Map.RemoveItem(other);
        // Removing the same owner twice removes it only once, leaving no icons.
        Map.RemoveItem(other);
        Assert.Equal(0, IconCount);

        // An owner shown after another was destroyed still gets its icon; one never shown is not
        // removed, and without a minimap disabling and enabling an owner does nothing.
        PoolManager.Instantiate(content.teleporter, LoadedRoom("Hall").transform);
        Step(1);
        Assert.Equal(1, IconCount);
        Map.RemoveItem(new GameObject("Lamp").AddComponent<MapIconOwner>());
        Object.DestroyImmediate(Map.gameObject);
        other.gameObject.SetActive(false);
        other.gameObject.SetActive(true);
        // Every step after the map was destroyed ran without logging an error.
        Assert.Empty(errors);
    }
}
