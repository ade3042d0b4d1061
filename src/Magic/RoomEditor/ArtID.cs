/*
 * Tags a GameObject with an eArtID and removes the component in its own Start, so the tag exists
 * only until Start runs.
 */
using UnityEngine;

namespace Magic.RoomEditor
{
	public class ArtID : MonoBehaviour
	{
		public eArtID artID;

		public void Start()
		{
			DestroyImmediate(this);
		}
	}
}
