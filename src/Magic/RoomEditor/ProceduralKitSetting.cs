/*
 * Asset that stores tuning values for procedural room visuals: pattern prefabs and layers, fill
 * and frieze materials and colors, fill polygon parameters, polyline smoothing and door-related
 * objects. It holds no logic of its own. The ground and wall frieze looks live in separate
 * ProceduralKitSettingFrieze assets that it references by field, so one frieze asset can be shared
 * by several kits.
 */
using DefaultNamespace.Visual;
using Magic.Visual;
using UnityEngine;
using UnityEngine.Serialization;
namespace Magic.RoomEditor
{
    public class ProceduralKitSetting : ScriptableObject
    {
        public bool isEnable = true;
        public float globalZposition = 0;
        public float globalYPosition = 0;

        #region ApplyProps
        [Space]public bool enablePatterns = true;

        public GameObject patternPrefabsKit;
        public Material fillFriezeMaterial;
        public ProceduralKitSettingFrieze groundFrieze;

        /// <summary>
        /// Keeps values that were serialized under the old field name when older assets load.
        /// </summary>
        [FormerlySerializedAs("leftWallFrieze")]
        public ProceduralKitSettingFrieze wallFrieze;

        [Space]
        public EditorRoom.TileLayers layer = EditorRoom.TileLayers.Ground;
        public EditorRoom.TileLayers[] layers;

        public bool includeOutsidePattern = true;
        public GameObject colliderTemplate;
        public eTileType magicTile;
        #endregion

        #region  Frieze
        [Space]public bool enableFrieze = true;

        /// <summary>
        /// The true argument marks the gradient as HDR, so its colors can go above 1.
        /// </summary>
        [GradientUsage(true)]public Gradient friezeAmbient = new Gradient();
        #endregion

        /// <summary>
        /// Shows alpha and allows HDR intensity for this color in the inspector.
        /// </summary>
        [ColorUsage(true, true)] public Color fillColor = Color.white;
        [Tooltip("Tile pour emplacer les tile Ground des patterns de bias qui permettent de noter l'importance d'une pattern")]
        public TileType targetType=TileType.Ground;
        public TileType outsideTileType=TileType.Ground;

        #region PolygonMesh
        [Space] public float fillPosZ = -0.56f;

        public int randomSeed = 101;

        public float cornerLerpA=0;

        public float fillUVScale = 0.1f;
        public float fillBorderSize = 0.3f;
        public float fill_Offset = 0.5f;
        public float fillMinDistanceBetweenPoints = 0.01f;
        public float ranOffsetPositionPoint = 0.05f;
        public float ranKeepPoint = 0.7f;
        /// <summary>
        /// Constants are not serialized by Unity, so this value cannot be changed per asset and is
        /// the same for every kit.
        /// </summary>
        public const float expandCollider = 0;
        public bool roundedWallCorners = true;
        public float endingFriezeExtension = 0.25f;
        #endregion

        #region Frieze Settings
        [Tooltip("Required with Doors")]public bool groupVisuals = false;
        [Tooltip("True with Doors")]public bool cleanupLayerMerge = false;
        [Tooltip("True with Doors")]public GameObject secretRoomGPE;
        [Tooltip("True with Doors")]public GameObject secretRoomGPE_NoVisual;

        /// <summary>
        /// Also a constant, so it cannot be set per asset.
        /// </summary>
        public const bool patternStatistic = false;
        [Layer] public bool optimizable = true;
        #endregion
        
        
        public float blurPolyline = 0.666f;
        public float polylineDecimation = 1f;
        [Tooltip("True with Doors")] public int smoothValueFillFrieze=1;
        public bool patternRoomChangeDetector =true;

        /// <summary>
        /// Values that magicTile can take.
        /// </summary>
        public enum eTileType
        {
            None,
            MultiresGPE
        }

        /// <summary>
        /// A constant, so every asset shares this layer value.
        /// </summary>
        [Layer] public const int friezeLayer = 0;
    }
}
