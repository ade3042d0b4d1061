/*
 * Component listing named art groups, each with a 0 to 1 probability and its game objects; the
 * private hidden flag starts false.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Magic.Visual
{
	public class PatternArtGlobal : MonoBehaviour
	{
		public List<ArtGroup> artGroups;

		[System.Serializable]
		public class ArtGroup
		{
			public string groupName;
			[Range( 0, 1 )]
			public float probability;
			public List<GameObject> gameObjects;

			private bool isHidden = false;
		}
	}
}
