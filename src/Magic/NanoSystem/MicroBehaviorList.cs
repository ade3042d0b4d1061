/*
 * Holds behaviours paired with local cell positions and picks one at random, weighted by each
 * behaviour's current weight. Flags are pushed into every behaviour's data before the weights are
 * read. The two-argument ChooseBehavior removes null entries, refreshes, then delegates to the
 * list overload. The room argument is passed along but not read here.
 */
using System.Collections.Generic;
using Magic.Generator;
using Magic.Helpers;
using Magic.RoomEditor;
using UnityEngine;


namespace Magic.NanoSystem
{
	[System.Serializable]
	public class MicroBehaviorList
	{
		[Space]
		public List<BehaviorAndCellPos> allBehaviors = new List<BehaviorAndCellPos>();

		[System.Serializable]
		public class BehaviorAndCellPos
		{
			public Vector2Int localCellPos;
			public MicroBehavior behavior;
		}


		public void Init()
		{
			for( int i = 0; i < allBehaviors.Count; i++ )
				allBehaviors[ i ].behavior.allData.DefaultDataChanged();
		}


		public void RemoveNull()
		{
			// MagicUtility.RemoveNull handles the list entries themselves. The loop then drops
			// entries whose behaviour is null; i-- re-tests the element that RemoveAt shifts into
			// slot i.
			allBehaviors = MagicUtility.RemoveNull( allBehaviors );
			for( int i = 0; i < allBehaviors.Count; i++ )
			{
				if( allBehaviors[ i ].behavior == null )
				{
					allBehaviors.RemoveAt( i );
					i--;
				}
			}
		}


		public void RefreshFlags( List<Flag> flags )
		{
			for( int i = 0; i < allBehaviors.Count; i++ )
				allBehaviors[ i ].behavior.allData.RefreshCurrentDataFromFlags( flags );
		}


		/// <summary>
		/// Weighted roulette pick. For example, with weights 1 and 3 the total is 4; a roll of 2.5
		/// passes cumulative 1, then falls under 4, so the second entry is returned. It returns
		/// null if the list is empty or every weight is zero, because a roll of 0 is not below a
		/// cumulative 0.
		/// </summary>
		public BehaviorAndCellPos ChooseBehavior( List<BehaviorAndCellPos> effectiveToTest, List<Flag> flags, RoomData room )
		{
			BehaviorAndCellPos returnBehavior = null;

			RefreshFlags( flags );

			float maxPercentage = 0;
			for( int i = 0; i < effectiveToTest.Count; i++ )
				maxPercentage += effectiveToTest[ i ].behavior.allData.CurrentData.weight;

			float percentage = UnityEngine.Random.Range( 0.0f, maxPercentage );

			float cumulativeWeight = 0;
			for( int i = 0; i < effectiveToTest.Count; i++ )
			{
				cumulativeWeight += effectiveToTest[ i ].behavior.allData.CurrentData.weight;
				if( percentage < cumulativeWeight )
				{
					returnBehavior = effectiveToTest[ i ];
					break;
				}
			}

			return returnBehavior;
		}


		public BehaviorAndCellPos ChooseBehavior( List<Flag> flags, RoomData room )
		{
			RemoveNull();

			RefreshFlags( flags );
			return ChooseBehavior( allBehaviors, flags, room );
		}
	}
}
