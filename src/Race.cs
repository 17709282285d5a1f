/*
 * Keeps a race's track as an ordered list of blocks and activates only a window of up to five
 * blocks around the block the player is in. SetRace starts with the first two blocks active. Each
 * later block entry calls SwitchActiveBlock, which activates the new window, deactivates the rest
 * and returns the NPCs of blocks that left the window to the pool.
 */
using UnityEngine;
using System.Collections.Generic;
public class Race : MonoBehaviour {



	[System.Serializable]
	public class Block
	{
		/// <summary>
		/// Used as a position in Race.Blocks and in surroundingBlocks, so it must equal this
		/// block's place in that list.
		/// </summary>
		public int index;
		public bool canBeStart;
		public bool cantBeFinish;
		public Transform playerSpawn;
		public Transform itemsLocation;
		public int AIWaypointsStartIndex;
		public List<Transform> floorCollision;
		public List<Transform> TrafficWaypoints = new List<Transform>();        
		public List<Transform> AIWaypoints = new List<Transform>();
		public List<Vector3> Entrances = new List<Vector3>();
		public List<BrakeZone> RoadZones = new List<BrakeZone>();
		public List<WaypointManager.Line> lines = new List<WaypointManager.Line>();
		public List<NPC> NPCs = new List<NPC>();
		public List<Transform> SpawnPoints = new List<Transform>(3);
	}



	#region NEW


	public void SetRace()
	{
		for (int i = 0; i < Blocks.Count; i++) {
			Blocks [i].gameObject.SetActive (false);
		}
		// Needs at least two blocks; with fewer, this index throws.
		Blocks[0].gameObject.SetActive(true);
		Blocks[1].gameObject.SetActive(true);
		surroundingBlocks.Clear ();
		surroundingBlocks.Add (0);
		surroundingBlocks.Add (1);
		edgeBlock = Blocks [1];
	}
	/// <summary>
	/// Example with 6 blocks: entering index 1 gives the window {1, 0, 2, 3} and edgeBlock
	/// Blocks[3]. Entering index 5 gives {5, 4, 3}, and edgeBlock keeps its last value because it
	/// moves only when index + 2 exists.
	/// </summary>
	public void SwitchActiveBlock(BlockObject center)
	{
		CurrentBlock = center;
		// Copied before clearing so the blocks that leave the window can be found below.
		var OldSurroundingBlocks = new List<int> (surroundingBlocks);
		surroundingBlocks.Clear ();
		surroundingBlocks.Add (CurrentBlock.thisBlock.index);
		if (CurrentBlock.thisBlock.index - 1 >= 0) {
			surroundingBlocks.Add (CurrentBlock.thisBlock.index - 1);
		}
		if (CurrentBlock.thisBlock.index - 2 >= 0) {
			surroundingBlocks.Add (CurrentBlock.thisBlock.index - 2);
		}
		if (CurrentBlock.thisBlock.index + 1 <= Blocks.Count -1) {
			surroundingBlocks.Add (CurrentBlock.thisBlock.index + 1);
		}
		if (CurrentBlock.thisBlock.index + 2 <= Blocks.Count - 1) {
			surroundingBlocks.Add (CurrentBlock.thisBlock.index + 2);
			edgeBlock = Blocks [CurrentBlock.thisBlock.index + 2];
		}


		for (int i = 0; i < Blocks.Count; i++) {
			if (!surroundingBlocks.Contains(i)) {
				Blocks [i].gameObject.SetActive (false);
			} else {
				Blocks [i].gameObject.SetActive (true);
			}
		}


		List<int> removeBlocks = new List<int>();
		for (int i = 0; i < OldSurroundingBlocks.Count; i++) {
			if (!surroundingBlocks.Contains (OldSurroundingBlocks [i])) {
				removeBlocks.Add (OldSurroundingBlocks[i]);
			}
		}

		// Only blocks that were in the old window and are not in the new one lose their NPCs;
		// blocks that stay in the window keep theirs.
		foreach (int i in removeBlocks) {
			foreach (NPC child in Blocks[i].thisBlock.NPCs) {
				PrefabPoolManager.instance.DespawnNPC (child);
			}
			Blocks [i].thisBlock.NPCs.Clear ();
		}
	}
		

	#endregion

	public List<Transform> Waypoints = new List<Transform>();               //waypoints to Win the race
	public List<Transform> SpawnPoints = new List<Transform>();             //traffic spawnpoints

	public Transform playerSpawn;			   	//drag Player spawn point here    
	public GameObject startBlock;				//drag the "start Block" here

	public WaypointManager waypointManager;
	public RaceManager.RaceType raceType;
	public float timeToComplete;
	public int takedownCondition;
	public float timePerTakedown;
	public GameObject FinishBlock;
	public int finishBlockIndex;
	public BlockObject startPoint;
	public List<BlockObject> Blocks = new List<BlockObject>();
	public List<int> surroundingBlocks = new List<int>();
	public Transform StartItemsTransform;
	public Transform collisionContainer;
	public BlockObject CurrentBlock;
	public BlockObject edgeBlock;
}
