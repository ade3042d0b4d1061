/*
 * Draws a fog-of-war map of the current level layout into a UI hierarchy and switches it between
 * minimap, full map, teleport map and hidden modes. When a layout starts loading, MakeMiniMap
 * sizes a point-filtered texture to the layout's bounding box and clears a half-resolution mask
 * render texture. Each loaded room then writes its tile colours into that texture. Every frame,
 * Update reads player data from the subclass, moves and zooms the map, and paints the player's
 * position into the mask. Icons for MapIconOwner objects are pooled instances kept in iconsList,
 * which the mode switches resize and the unload handler releases. EffectiveInitMiniMap must run
 * once, before the level events fire, and mapInitDone gates Update until a layout has been built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DefaultNamespace.General;
using Magic;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using MagicLoading.Runtime.Utility;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Magic.RoomEditor
{
    public abstract class MiniMap : SingletonNoEdit<MiniMap>, IDeepReferencer
    {
        /// <summary>
        /// Shader property ids are cached once so the per-frame material calls do not look the
        /// strings up again.
        /// </summary>
        private static readonly int MainTexId = Shader.PropertyToID("_MainTex");
        private static readonly int CenterXId = Shader.PropertyToID("_centerX");
        private static readonly int CenterYId = Shader.PropertyToID("_centerY");
        private static readonly int BrushSizeX = Shader.PropertyToID("_BrushSizeX");
        private static readonly int BrushSizeY = Shader.PropertyToID("_BrushSizeY");
        private static readonly int RatioId = Shader.PropertyToID("_Ratio");
        private static readonly int RadiusId = Shader.PropertyToID("_Radius");
        private static readonly int WallColorId = Shader.PropertyToID("_WallColor");
        private static readonly int BorderColorId = Shader.PropertyToID("_BorderColor");
        private static readonly int SecondBorderColorId = Shader.PropertyToID("_Border2Color");
        private static readonly int WallNoiseColorId = Shader.PropertyToID("_WallNoiseColor");
        private static readonly int FadeSizeId = Shader.PropertyToID("_FadeSize");
        private static readonly int BorderThickness = Shader.PropertyToID("_OutlineThickness");
        private static readonly int SecondBorderThickness = Shader.PropertyToID("_Outline2Thickness");
        private static readonly int RoomAlphaId = Shader.PropertyToID("_RoomAlpha");
        private static readonly int NoiseTexelSizeId = Shader.PropertyToID("_NoisePrecision");
        private static readonly int NoiseRatioId = Shader.PropertyToID("_NoiseThreshold");

        public Transform playerMarker;
        public Transform minimapHolder;
        public RectTransform fullMapHolder;
        public Transform mapParent;
        public GameObject mapBackground;
        public GameObject mapImage;
        public GameObject mapMask;
        public CanvasGroup fullMapGroup;
        public CanvasGroup miniMapGroup;
        public CanvasGroup mainGroup;
        [FormerlySerializedAs("wallTile")] public Color32 wallColor;
        public Color32 wallNoiseColor;
        [FormerlySerializedAs("borderTile")] public Color32 borderColor;
        public Color32 secondBorderColor;
        [FormerlySerializedAs("oneWayTile")] public Color32 oneWayColor;

        public float maxZoom = 20f;
        public float minZoom = 1f;
        public float roomAlpha;
        public float borderTexelSize;
        public float secondBorderTexelSize;
        public float noiseTexelSize;
        public float noiseRatio;
        public float fullMapZoom;
        public float miniMapZoom;
        public float mapMoveSpeed = 50f;
        public float mapZoomSpeed = 10f;
        public Vector2 miniMapiconSize = new Vector2(20f, 20f);
        public Vector2 fullMapiconSize = new Vector2(50f, 50f);
        public bool invertInput = true;
        public Vector2 fogRectSize;
        public float fogEdgeFadeSize;
        public float fogRadius;
        public float XOffsetOnRoomRevelation = 5f;
        public float YOffsetOnRoomRevelation = 5f;
        public Shader maskBrushShader;
        public Shader mapImageShader;
        public Shader maskShader;

        protected enum MapMode
        {
            Minimap,
            FullMap,
            TeleportMap,
            NoMap
        }

        protected struct MapPlayerData
        {
            public Vector2 playerPosition;
            public float zoomInput;
            public float moveXInput;
            public float moveYInput;
        }

        protected MapMode mapMode;
        protected float zoom;
        protected Vector2 mapPositionOffset = Vector2.zero;
        protected Vector2 mapMoveOffset = Vector2.zero;
        protected Vector2Int miniMapSize;
        protected MapPlayerData mapData;
        /// <summary>
        /// Each map icon maps to its instantiated GameObject and the pool handle that RemoveItem
        /// and ClearAllItems pass back to PoolManager.Release.
        /// </summary>
        protected Dictionary<MapIcon, (GameObject, PooledObject)> iconsList = new();

        /// <summary>
        /// Cleared by MapZoomUpdate whenever the zoom changes in a frame, so the map snaps to its
        /// target instead of lagging behind the new scale.
        /// </summary>
        protected bool lerpMapPosition = true;
        private float mapLerpSpeed = 10f;
        /// <summary>
        /// Smoothed copy of mapPositionOffset that is actually applied to mapParent each frame.
        /// </summary>
        private Vector2 mapPosOffsetLerp = Vector2.zero;

        protected bool isInit;

        private Texture2D tex;
        private RenderTexture rendTex;
        private Material maskMaterial;
        private Material mapImageMaterial;

        /// <summary>
        /// Player position in 0..1 texture space, reused by Update and PaintOnNewRoom as the brush
        /// centre.
        /// </summary>
        private Vector2 playerPosUv;
        /// <summary>
        /// Lower-left corner of the layout's bounding box in layout units, set by MakeMiniMap; both
        /// values are 0 or negative because the search starts at 0.
        /// </summary>
        private int xMin;
        private int yMin;

        /// <summary>
        /// False until MakeMiniMap finishes and again after OnUnloadStart, so Update does nothing
        /// while no layout texture exists.
        /// </summary>
        private bool mapInitDone;

        /// <summary>
        /// Returns false to skip the whole Update for that frame; otherwise fills the player
        /// position and the zoom and move inputs.
        /// </summary>
        protected abstract bool GetRequiredData(out MapPlayerData data);

        public abstract void SetTeleporterPlayer(MapIconOwner _icon);

        /// <summary>
        /// This property and the three after it look their component up once and cache it in the
        /// private field declared below.
        /// </summary>
        protected RectTransform MapMaskTransform
        {
            get
            {
                if (mapMaskTransform == null)
                    mapMaskTransform = mapMask.GetComponent<RectTransform>();
                return mapMaskTransform;
            }
        }

        protected RectTransform MapImageTransform
        {
            get
            {
                if (mapImageTransform == null)
                    mapImageTransform = mapImage.GetComponent<RectTransform>();
                return mapImageTransform;
            }
        }

        protected RectTransform MapBackgroundTransform
        {
            get
            {
                if (mapBackgroundTransform == null)
                    mapBackgroundTransform = mapBackground.GetComponent<RectTransform>();
                return mapBackgroundTransform;
            }
        }

        protected RawImage MapBackgroundImage
        {
            get
            {
                if (mapBackgroundImage == null)
                    mapBackgroundImage = mapBackground.GetComponent<RawImage>();
                return mapBackgroundImage;
            }
        }

        private bool canShowMinimap = true;

        private RectTransform mapMaskTransform;
        private RectTransform mapImageTransform;
        private RectTransform mapBackgroundTransform;
        private RawImage mapBackgroundImage;

        protected virtual void Start()
        {
            InitMiniMap();
        }

        /// <summary>
        /// isInit keeps the event subscriptions in EffectiveInitMiniMap from being added twice when
        /// both Start and an outside caller run this.
        /// </summary>
        public void InitMiniMap()
        {
            if (!isInit)
            {
                EffectiveInitMiniMap();
            }
        }

        protected virtual void EffectiveInitMiniMap()
        {
            // The mask's display material is created only in this branch, so without a brush
            // shader the mask image keeps its current material.
            if (maskBrushShader)
            {
                maskMaterial = new Material(maskBrushShader);
                mapMask.GetComponent<RawImage>().material = new Material(maskShader);
                maskMaterial.SetFloat(CenterXId, 100f);
                maskMaterial.SetFloat(CenterYId, 100f);
            }

            if (mapImageShader)
            {
                mapImageMaterial = new Material(mapImageShader);
                mapImage.GetComponent<RawImage>().material = mapImageMaterial;
                mapImageMaterial.SetColor(WallColorId, wallColor);
                mapImageMaterial.SetColor(BorderColorId, borderColor);
                mapImageMaterial.SetColor(SecondBorderColorId, secondBorderColor);
                mapImageMaterial.SetColor(WallNoiseColorId, wallNoiseColor);
                mapImageMaterial.SetFloat(BorderThickness, borderTexelSize);
                mapImageMaterial.SetFloat(SecondBorderThickness, secondBorderTexelSize);
                mapImageMaterial.SetFloat(RoomAlphaId, roomAlpha);
                mapImageMaterial.SetFloat(NoiseTexelSizeId, noiseTexelSize);
                mapImageMaterial.SetFloat(NoiseRatioId, noiseRatio);
            }

            // After these subscriptions, MakeMiniMap runs when a layout starts loading,
            // MakeRoomMinimapOnLoad runs for each room, and OnUnloadStart clears the map.
            LoadSchedulerNotifier.OnUnloadStart += OnUnloadStart;
            LevelManager.singleton.onStartLoadingLayout += MakeMiniMap;
            LevelManager.singleton.onRoomLoaded += MakeRoomMinimapOnLoad;
            isInit = true;
        }

        protected virtual void Update()
        {
            // Both the subclass data and a built layout are required; the mode switch below reads
            // mapData and the UV maths reads miniMapSize.
            if (mapParent == null || !mapInitDone || !GetRequiredData(out mapData))
            {
                return;
            }

            switch (mapMode)
            {
                case MapMode.Minimap:
                    // Negating the scaled player position keeps the player at the holder's origin,
                    // so the minimap follows the player.
                    mapPositionOffset = zoom * -mapData.playerPosition;
                    MapZoomUpdate(0f);
                    break;

                case MapMode.FullMap:
                    // Full map takes zoom and pan input; the pan offset becomes the target
                    // position directly.
                    MapZoomUpdate(mapData.zoomInput);
                    MapMoveInputUpdate(mapData.moveXInput, mapData.moveYInput);
                    mapPositionOffset = mapMoveOffset;
                    break;

                case MapMode.TeleportMap:
                    // When nothing is selected and the player pushes any direction, the first
                    // teleporter icon gets focus so keyboard or pad navigation has a starting
                    // point.
                    if (EventSystem.current.currentSelectedGameObject == null
                        && (mapData.moveXInput != 0 || mapData.moveYInput != 0))
                        SelectAnyTeleporter();
                    break;
                case MapMode.NoMap:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Eases toward the target while it is more than one unit away and no zoom happened
            // this frame; otherwise it snaps so the lerp never creeps forever.
            if ((mapPositionOffset - mapPosOffsetLerp).sqrMagnitude > 1f && lerpMapPosition)
            {
                mapPosOffsetLerp = Vector2.Lerp(mapPosOffsetLerp, mapPositionOffset, Time.unscaledDeltaTime * mapLerpSpeed);
            }

            else
            {
                mapPosOffsetLerp = mapPositionOffset;
            }

            mapParent.localPosition = mapPosOffsetLerp;
            // The marker is placed on the same zoomed grid as the map and shifted by the same
            // offset.
            playerMarker.localPosition = mapData.playerPosition * zoom + mapPosOffsetLerp;

            // Example: xMin -10, miniMapSize.x 100, player x 40 gives (40 + 10) / 100 = 0.5, the
            // horizontal middle of the mask.
            playerPosUv.x = (mapData.playerPosition.x - xMin) / miniMapSize.x;
            playerPosUv.y = (mapData.playerPosition.y - yMin) / miniMapSize.y;

            // Reveals the fog at the player's position every frame that reaches this point.
            PaintOnUV(playerPosUv);
        }

        /// <summary>
        /// Reveals a whole room at once: the brush is centred on the room's middle and sized to the
        /// room plus the configured margins, in UV units.
        /// </summary>
        public void PaintOnNewRoom(RoomData rd)
        {
            playerPosUv.x = (rd.CachedPos.x + rd.mapSize.x / 2 - xMin) / miniMapSize.x;
            playerPosUv.y = (rd.CachedPos.y + rd.mapSize.y / 2 - yMin) / miniMapSize.y;

            fogRectSize.x = rd.mapSize.x + XOffsetOnRoomRevelation;
            fogRectSize.y = rd.mapSize.y + YOffsetOnRoomRevelation;

            // The brush size stays on the material, so later paints from Update use the same
            // rectangle until this method sets it again.
            maskMaterial.SetFloat(BrushSizeX, fogRectSize.x / miniMapSize.x);
            maskMaterial.SetFloat(BrushSizeY, fogRectSize.y / miniMapSize.y);

            PaintOnUV(playerPosUv);
        }

        private void OnDestroy()
        {
            if (rendTex != null)
            {
                rendTex.Release();
            }
            LoadSchedulerNotifier.OnUnloadStart -= OnUnloadStart;
        }

        public void MapZoomUpdate(float zoomInput)
        {
            // Example: zoom 2, input 1, mapZoomSpeed 10, unscaled delta 0.02 gives 2.2, then
            // clamped between minZoom and maxZoom.
            float targetZoom = Mathf.Clamp(zoom + zoomInput * mapZoomSpeed * Time.unscaledDeltaTime, minZoom, maxZoom);
            // True only when the clamped zoom did not change this frame.
            lerpMapPosition = !(Mathf.Abs(zoom - targetZoom) > Mathf.Epsilon);
            zoom = targetZoom;
            UpdateMapSize();
        }

        /// <summary>
        /// Keeps the mask, image and background rects the same size, each centred on the layout's
        /// bounding box in zoomed units.
        /// </summary>
        protected void UpdateMapSize()
        {
            var currSize = fullMapHolder.sizeDelta;
            var prevSize = MapMaskTransform.sizeDelta;

            MapMaskTransform.sizeDelta = (Vector2)miniMapSize * zoom;
            // Centre of the bounds: the lower-left corner times zoom plus half the zoomed size,
            // e.g. xMin -10, width 100, zoom 2 gives -20 + 100 = 80.
            MapMaskTransform.localPosition = new Vector2(xMin * zoom + miniMapSize.x * zoom / 2f,
                yMin * zoom + miniMapSize.y * zoom / 2f);
            MapImageTransform.sizeDelta = (Vector2)miniMapSize * zoom;
            MapImageTransform.localPosition = new Vector2(xMin * zoom + miniMapSize.x * zoom / 2f,
                yMin * zoom + miniMapSize.y * zoom / 2f);
            MapBackgroundTransform.sizeDelta = (Vector2)miniMapSize * zoom;
            MapBackgroundTransform.localPosition = new Vector2(xMin * zoom + miniMapSize.x * zoom / 2f,
                yMin * zoom + miniMapSize.y * zoom / 2f);

            // Scales the pan offset by the ratio of new to old width, so the point being viewed
            // stays in place as the map grows or shrinks.
            mapMoveOffset *= (MapMaskTransform.sizeDelta.x / prevSize.x);
        }

        /// <summary>
        /// Pan speed is multiplied by zoom, so movement across the map content stays the same at
        /// any zoom; invertInput negates both axes first.
        /// </summary>
        protected void MapMoveInputUpdate(float moveXInput, float moveYInput)
        {
            if (invertInput)
            {
                moveXInput *= -1;
                moveYInput *= -1;
            }

            mapMoveOffset.x += moveXInput * mapMoveSpeed * zoom * Time.unscaledDeltaTime;
            mapMoveOffset.y += moveYInput * mapMoveSpeed * zoom * Time.unscaledDeltaTime;
        }

        public void OnUnloadStart()
        {
            // Stops Update from painting into or positioning a map whose layout is being unloaded,
            // until MakeMiniMap runs again.
            mapInitDone = false;
            fullMapGroup.alpha = 0;
            fullMapGroup.interactable = false;
            miniMapGroup.alpha = 0;
            ClearAllItems();
        }

        public bool useDAMapSystem;

        /// <summary>
        /// Hides the map first and then blocks the minimap, so later SetDisplayToMiniMap calls fall
        /// through to the hidden mode.
        /// </summary>
        public static void RemoveMiniMap()
        {
            singleton.SetDisplayToNoMap();
            singleton.canShowMinimap = false;
        }

        public static void ReAddMiniMap()
        {
            // The flag is restored before switching because SetDisplayToMiniMap checks it.
            singleton.canShowMinimap = true;
            singleton.SetDisplayToMiniMap();
        }

        public virtual void SetDisplayToNoMap()
        {
            mapMode = MapMode.NoMap;
            mapMoveOffset = Vector2.zero;
            miniMapGroup.alpha = 0;
            fullMapGroup.alpha = 0;
            fullMapGroup.interactable = false;
            // The map stays under the minimap holder at minimap zoom while hidden, so showing it
            // again needs only the alpha and mode change.
            mapParent.SetParent(minimapHolder, false);
            playerMarker.SetParent(minimapHolder, false);
            playerMarker.SetAsLastSibling();
            zoom = miniMapZoom;
            UpdateMapSize();
            // Clears UI focus so a hidden map icon does not stay selected.
            EventSystem.current.SetSelectedGameObject(null);
        }

        public virtual void SetDisplayToFullMap()
        {
            mapMode = MapMode.FullMap;
            miniMapGroup.alpha = 0;
            fullMapGroup.alpha = 1;
            fullMapGroup.interactable = true;
            mapParent.SetParent(fullMapHolder, false);
            mapParent.SetAsLastSibling();
            playerMarker.SetParent(fullMapHolder, false);
            playerMarker.SetAsLastSibling();
            zoom = fullMapZoom;
            UpdateMapSize();

            // Sets the target, pan, smoothed offsets and the live position to centre the player,
            // so opening the full map starts on the player with no lerp slide.
            mapParent.localPosition = mapPositionOffset = mapMoveOffset = mapPosOffsetLerp = -mapData.playerPosition * zoom;

            foreach (var tuple in iconsList)
            {
                var go = tuple.Value.Item1;
                // Teleporter icons are resized through their first child, other icons through
                // their own rect.
                if (go.transform.CompareTag("TPIcon"))
                {
                    (go.transform.GetChild(0) as RectTransform).sizeDelta = fullMapiconSize;
                }
                else
                {
                    (go.transform as RectTransform).sizeDelta = fullMapiconSize;
                }
            }

            // With this flag on, the player data is fetched again and the pan offset is set from
            // it.
            if (useDAMapSystem)
            {
                GetRequiredData(out mapData);
                SetMapViewToPlayer();
            }
        }

        /// <summary>
        /// Centres the pan offset on the last player position read into mapData, at the current
        /// zoom.
        /// </summary>
        public void SetMapViewToPlayer()
        {
            mapMoveOffset.x = -mapData.playerPosition.x * zoom;
            mapMoveOffset.y = -mapData.playerPosition.y * zoom;
        }

        /// <summary>
        /// Unlike the full map, the current offsets are kept, and Update in this mode only handles
        /// teleporter selection, not pan or zoom.
        /// </summary>
        public virtual void SetDisplayToTeleportMap()
        {
            mapMode = MapMode.TeleportMap;
            miniMapGroup.alpha = 0;
            fullMapGroup.alpha = 1;
            fullMapGroup.interactable = true;
            mapParent.SetParent(fullMapHolder, false);
            mapParent.SetAsLastSibling();
            playerMarker.SetParent(fullMapHolder, false);
            playerMarker.SetAsLastSibling();
            zoom = fullMapZoom;
            UpdateMapSize();

            foreach (var tuple in iconsList)
            {
                var go = tuple.Value.Item1;
                if (go.transform.CompareTag("TPIcon"))
                {
                    (go.transform.GetChild(0) as RectTransform).sizeDelta = fullMapiconSize;
                }
                else
                {
                    (go.transform as RectTransform).sizeDelta = fullMapiconSize;
                }
            }
        }

        public virtual void SetDisplayToMiniMap()
        {
            // When the minimap was removed through RemoveMiniMap, this falls back to the hidden
            // mode instead.
            if (canShowMinimap)
            {
                // Pan offset is reset because minimap mode recomputes the target from the player
                // position each frame.
                mapMoveOffset = Vector2.zero;
                mapMode = MapMode.Minimap;
                miniMapGroup.alpha = 1;
                fullMapGroup.alpha = 0;
                fullMapGroup.interactable = false;
                mapParent.SetParent(minimapHolder, false);
                playerMarker.SetParent(minimapHolder, false);
                playerMarker.SetAsLastSibling();
                zoom = miniMapZoom;
                UpdateMapSize();
                EventSystem.current.SetSelectedGameObject(null);

                foreach (var tuple in iconsList)
                {
                    var go = tuple.Value.Item1;
                    if (go.transform.CompareTag("TPIcon"))
                    {
                        (go.transform.GetChild(0) as RectTransform).sizeDelta = miniMapiconSize;
                    }
                    else
                    {
                        (go.transform as RectTransform).sizeDelta = miniMapiconSize;
                    }
                }
            }

            else
            {
                SetDisplayToNoMap();
            }
        }

        /// <summary>
        /// Sets only the target offset; minimap and full map modes overwrite it in the next Update,
        /// so it lasts only in teleport or hidden mode.
        /// </summary>
        public void SetMapPositionToIcon(MapIcon icon)
        {
            mapPositionOffset = -(icon.transform.localPosition + mapImage.transform.localPosition);
        }

        /// <summary>
        /// Spawns a pooled icon for the owner, anchors it inside the map image at the owner's world
        /// position, and registers it in iconsList; the owner must not already be registered
        /// because Dictionary.Add throws on a duplicate key.
        /// </summary>
        public void DisplayItem(MapIconOwner mapIconOwnerRef, bool startDisabled = false)
        {
            var item = PoolManager.Instantiate(mapIconOwnerRef.mapIcon, mapParent);

            var currentHolder = item.Item1.GetComponent<RectTransform>();
            var mapImg = item.Item1.GetComponentInChildren<Image>();
            var mapIcon = item.Item1.GetComponentInChildren<MapIcon>();

            if (mapImg != null)
                mapImg.sprite = mapIconOwnerRef.icon;

            // World position times zoom puts the icon on the zoomed grid before it is moved under
            // the map image with its world position kept.
            currentHolder.localPosition = mapIconOwnerRef.transform.position * zoom;
            item.Item1.transform.SetParent(mapImage.transform, true);
            item.Item1.transform.localScale = Vector3.one;
            currentHolder.SetAsLastSibling();

            // Turns the local position into a 0..1 fraction of the map image rect. Example:
            // miniMapSize (100, 60), zoom 2, local (0, 0) gives (100, 60) / (200, 120) = (0.5,
            // 0.5); the half size uses integer division.
            var pivot = ((Vector2)currentHolder.localPosition + (Vector2)(miniMapSize / 2) * zoom) / (zoom * (Vector2)miniMapSize);
            // Anchoring to that fraction with a zero anchored position keeps the icon at the same
            // map spot when UpdateMapSize resizes the image.
            currentHolder.anchorMax = currentHolder.anchorMin = pivot;
            currentHolder.anchoredPosition = Vector2.zero;
            if (currentHolder.CompareTag("TPIcon"))
            {
                (currentHolder.GetChild(0) as RectTransform).sizeDelta = miniMapiconSize;
            }
            else
            {
                currentHolder.sizeDelta = miniMapiconSize;
            }

            mapIcon.AssociatedObject = mapIconOwnerRef;
            mapIcon.Position = mapIconOwnerRef.transform.position;
            // Load info starts empty and is filled from the room that contains the owner, if one
            // is found.
            mapIcon.loadInfo = new LevelManager.LoadInfo();

            RoomData room = RoomHandler.GetRoomFromPosition(mapIconOwnerRef.transform.position, null);
            if (room)
            {
                // RunWhenTrue is given an action that copies the room's layout, graph node and
                // descriptor into the icon and a condition that the room's LevelLayout is not
                // null.
                MagicLibCoroutineHandler.singleton.StartCoroutine(MagicUtility.RunWhenTrue(() =>
                        {
                            mapIcon.loadInfo.roomData = room;
                            mapIcon.loadInfo.levelLayout = room.LevelLayout;
                            mapIcon.loadInfo.roomNode = room.LevelLayout.rooms[room.runtimeIndexInGraph];
                            mapIcon.loadInfo.levelDesc = room.LevelDescriptor;
                        }
                        , () => room.LevelLayout != null));
            }

            // The owner keeps a reference to its icon so the enable, disable, select and remove
            // calls can find its entry in iconsList.
            mapIconOwnerRef.MyMapIcon = mapIcon;
            iconsList.Add(mapIcon, item);

            if (startDisabled)
            {
                item.Item1.SetActive(false);
            }
        }

        public void EnableItem(MapIconOwner owner)
        {
            // Owners with no icon, or whose icon is no longer registered, are ignored here and in
            // the methods below.
            if (owner.MyMapIcon && iconsList.TryGetValue(owner.MyMapIcon, out var g))
            {
                g.Item1.SetActive(true);
            }
        }

        public void DisableItem(MapIconOwner owner)
        {
            if (owner.MyMapIcon && iconsList.TryGetValue(owner.MyMapIcon, out var g))
            {
                g.Item1.SetActive(false);
            }
        }

        public void RemoveItem(MapIconOwner mapIconOwnerRef)
        {
            if (iconsList == null)
                return;

            // The entry is removed before the pooled object is released, so the dictionary never
            // holds a released handle.
            if (mapIconOwnerRef.MyMapIcon && iconsList.TryGetValue(mapIconOwnerRef.MyMapIcon, out var g))
            {
                iconsList.Remove(mapIconOwnerRef.MyMapIcon);
                PoolManager.Release(g.Item2, false, true);
            }
        }

        /// <summary>
        /// Releases every pooled icon and then empties the list; called on unload so icons from one
        /// layout never show on the next.
        /// </summary>
        public void ClearAllItems()
        {
            foreach (var icon in iconsList)
            {
                PoolManager.Release(icon.Value.Item2, false, true);
            }
            iconsList.Clear();
        }

        public void SelectIcon(MapIconOwner owner)
        {
            if (owner.MyMapIcon && iconsList.TryGetValue(owner.MyMapIcon, out var g))
            {
                EventSystem.current.SetSelectedGameObject(g.Item1);
            }
        }

        public void SelectAnyTeleporter()
        {
            // FirstOrDefault on a tuple yields (null, null) when no icon is tagged TPIcon, which
            // the null check below catches.
            var handle = iconsList.Values.FirstOrDefault(iconOwner => iconOwner.Item1.tag == "TPIcon");
            if (handle.Item1 != null)
            {
                EventSystem.current.SetSelectedGameObject(handle.Item1);
            }
        }

        public Object Holder => this;

        /// <summary>
        /// Builds a blank map for a new layout: computes the bounding box of all rooms, resizes and
        /// clears the texture, lays out the map rects, resets the fog mask and shows the minimap.
        /// </summary>
        public void MakeMiniMap(LevelLayout layout)
        {
            // Both maxima and minima start at 0, so the box always contains the origin. Example:
            // rooms at (-10, 0) size (20, 10) and (15, 5) size (30, 20) give x -10..45 and y
            // 0..25, size (55, 25).
            int maxX = 0;
            xMin = yMin = 0;
            int maxY = 0;

            foreach (var roomNode in layout.rooms)
            {
                if (roomNode.position.x + roomNode.roomDesc.roomSize.x > maxX)
                {
                    maxX = (int)roomNode.position.x + roomNode.roomDesc.roomSize.x;
                }

                if (roomNode.position.x < xMin)
                {
                    xMin = (int)roomNode.position.x;
                }

                if (roomNode.position.y + roomNode.roomDesc.roomSize.y > maxY)
                {
                    maxY = (int)roomNode.position.y + roomNode.roomDesc.roomSize.y;
                }

                if (roomNode.position.y < yMin)
                {
                    yMin = (int)roomNode.position.y;
                }
            }

            miniMapSize = new Vector2Int(maxX - xMin, maxY - yMin);

            mapParent.localPosition = Vector2.zero;

            // Leftover children other than the three map layers, such as icons parented here, are
            // destroyed; Unity performs the destruction at the end of the frame.
            foreach (Transform child in mapParent)
            {
                if (child.name == "MapMask" || child.name == "MapImage" || child.name == "MapBackground") continue;
                Destroy(child.gameObject);
            }

            // The texture is created once and resized on later layouts; if resizing fails the
            // method stops and mapInitDone keeps its previous value.
            if (tex == null)
            {
                tex = new Texture2D(miniMapSize.x, miniMapSize.y);
            }

            else if (tex.Reinitialize(miniMapSize.x, miniMapSize.y))
            {
                tex.Apply();
            }

            else
            {
                Debug.LogError("resize minimap texture failed");
                return;
            }

            tex.filterMode = FilterMode.Point;
            mapImage.GetComponent<RawImage>().texture = tex;

            zoom = miniMapZoom;

            MapMaskTransform.sizeDelta = (Vector2)miniMapSize * zoom;
            MapMaskTransform.localPosition = new Vector2(xMin * zoom + miniMapSize.x * zoom / 2f,
                yMin * zoom + miniMapSize.y * zoom / 2f);
            MapImageTransform.sizeDelta = (Vector2)miniMapSize * zoom;
            MapImageTransform.localPosition = new Vector2(xMin * zoom + miniMapSize.x * zoom / 2f,
                yMin * zoom + miniMapSize.y * zoom / 2f);
            MapBackgroundTransform.sizeDelta = (Vector2)miniMapSize * zoom;
            MapBackgroundTransform.localPosition = new Vector2(xMin * zoom + miniMapSize.x * zoom / 2f,
                yMin * zoom + miniMapSize.y * zoom / 2f);
            // The background's horizontal UV span equals the map's width-to-height ratio, e.g. 55
            // / 25 = 2.2 for the example above.
            MapBackgroundImage.uvRect = new Rect(0, 0, (float)miniMapSize.x / miniMapSize.y, 1);

            // Every pixel starts transparent, so only rooms written by MakeRoomMinimapOnLoad
            // become visible.
            var pixels = new Color32[miniMapSize.x * miniMapSize.y];
            for (int i = 0; i < miniMapSize.x * miniMapSize.y; i++)
            {
                pixels[i] = Color.clear;
            }

            tex.SetPixels32(pixels);
            tex.Apply();
            // Must run after miniMapSize is set, because the mask size and brush parameters are
            // derived from it.
            ResetMapMask();

            playerMarker.SetAsLastSibling();
            mainGroup.alpha = 1;
            // The minimap is shown first and the flag is set to true afterwards, so a map removed
            // earlier stays hidden for this call but can show again later.
            SetDisplayToMiniMap();
            canShowMinimap = true;

            mapInitDone = true;
        }

        /// <summary>
        /// Recreates the fog mask at half the layout size in a 16-bit format and clears it to
        /// transparent, so everything starts hidden until painted.
        /// </summary>
        public void ResetMapMask()
        {
            if (rendTex != null)
            {
                rendTex.Release();
                Destroy(rendTex);
            }

            // Radius and fade are divided by the map width to turn layout units into UV units, and
            // the ratio lets the shader correct for a non-square map.
            maskMaterial.SetFloat(RatioId, (float)miniMapSize.x / miniMapSize.y);
            maskMaterial.SetFloat(RadiusId, fogRadius / miniMapSize.x);
            maskMaterial.SetFloat(FadeSizeId, fogEdgeFadeSize / miniMapSize.x);
            maskMaterial.SetFloat(CenterXId, 100f);
            maskMaterial.SetFloat(CenterYId, 100f);

            rendTex = new RenderTexture(miniMapSize.x / 2, miniMapSize.y / 2, 0, RenderTextureFormat.ARGB4444);
            rendTex.Create();
            // The previously active render texture is restored after the clear so other rendering
            // is not left drawing into the mask.
            var previousActive = RenderTexture.active;
            RenderTexture.active = rendTex;
            GL.Clear(true, true, Color.clear);
            RenderTexture.active = previousActive;
            mapMask.GetComponent<RawImage>().texture = rendTex;
        }

        /// <summary>
        /// Stamps the brush at a 0..1 position into the mask; it does nothing until ResetMapMask
        /// has created the mask.
        /// </summary>
        private void PaintOnUV(Vector2 uv)
        {
            if (rendTex == null)
            {
                return;
            }

            var tempRend = RenderTexture.GetTemporary(rendTex.width, rendTex.height);
            maskMaterial.SetFloat(CenterXId, uv.x);
            maskMaterial.SetFloat(CenterYId, uv.y);

            var previousActive = RenderTexture.active;

            // The mask is copied to a temporary texture and then drawn back through the brush
            // material, because a blit cannot read and write the same texture at once.
            Graphics.Blit(rendTex, tempRend);
            Graphics.Blit(tempRend, rendTex, maskMaterial);

            RenderTexture.ReleaseTemporary(tempRend);
            RenderTexture.active = previousActive;
        }

        /// <summary>
        /// Writes a loaded room's tiles into the map texture at the room's position relative to the
        /// layout's lower-left corner; rooms with a runtime layout index above 0 are skipped.
        /// </summary>
        public void MakeRoomMinimapOnLoad(RoomData data)
        {
            if (tex == null || data.runtimeLayoutIndex > 0)
            {
                return;
            }
            // SetPixels32 with a block needs the colour array length to equal mapSize.x times
            // mapSize.y, so groundTileMap must hold exactly one entry per map cell.
            tex.SetPixels32((int)data.transform.position.x - xMin,
                (int)data.transform.position.y - yMin,
                data.mapSize.x,
                data.mapSize.y,
                TileDataToSpecificColor32(data.groundTileMap, data.roomCategory));
            tex.Apply();
            // With this flag on, each loaded room also switches the display to the hidden mode.
            if (useDAMapSystem)
            {
                SetDisplayToNoMap();
            }
        }

        /// <summary>
        /// Maps each tile to a colour: ground is transparent, one-way tiles use oneWayColor, and
        /// all other tiles get the room category colour at full alpha.
        /// </summary>
        private Color32[] TileDataToSpecificColor32(TileData[] data, int roomCategory)
        {
            Color roomCategoryColor = RoomCategories.Instance.GetRoomCategoryColor(roomCategory);
            // Channels in 0..1 are scaled to bytes and truncated, e.g. 0.5 becomes 127.
            Color32 roomColor = new Color32((byte)(roomCategoryColor.r * 255), (byte)(roomCategoryColor.g * 255), (byte)(roomCategoryColor.b * 255), 255);
            Color32 emptyColor = new Color32(0, 0, 0, 0);
            var result = new Color32[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // Ground is tested first, so a tile flagged both Ground and OneWay comes out
                // transparent.
                if ((data[i].type & TileType.Ground) != 0)
                {
                    result[i] = emptyColor;
                }

                else if ((data[i].type & TileType.OneWay) != 0)
                {
                    result[i] = oneWayColor;
                }

                else
                {
                    result[i] = roomColor;
                }
            }

            return result;
        }
    }
}
