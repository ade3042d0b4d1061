// Stand-in for Unity's UI, EventSystems, Tilemaps and Addressables packages: components that hold
// their values, the tile base class, and an empty asset reference.
using UnityEngine;

namespace UnityEngine.UI
{
	public class RawImage : Component
	{
		public Material material { get; set; }
		public Texture texture { get; set; }
		public Rect uvRect { get; set; }
	}

	public class Image : Component
	{
		public Sprite sprite { get; set; }
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; private set; }

		public GameObject currentSelectedGameObject { get; private set; }

		public void SetSelectedGameObject( GameObject selected ) => currentSelectedGameObject = selected;

		void OnEnable() => current = this;
	}
}

namespace UnityEngine.Tilemaps
{
	public class ITilemap { }

	public struct TileData
	{
		public Sprite sprite { get; set; }
	}

	public class TileBase : ScriptableObject
	{
		public virtual void GetTileData( Vector3Int position, ITilemap tilemap, ref TileData tileData ) { }
	}
}

namespace UnityEngine.AddressableAssets
{
	public class AssetReference { }
}
