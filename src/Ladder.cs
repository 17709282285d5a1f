/*
 * Holds the career ladder, a row of LadderNode entries inside a scrolling Container. SetLadder
 * must run first, because it registers the static instance that LadderNode.Select uses and sets
 * maxX, which Select reads. From the career level, SetLadder unlocks or locks each node, selects
 * the current one and passes the scroll limits to LadderDrag. Select moves the highlight and
 * slides Container to bring the chosen node into view, clamped between 0 and maxX.
 */
using UnityEngine;
using System.Collections.Generic;

public class Ladder : MonoBehaviour
{
	public static Ladder instance;
	
	public dfControl thisSprite;
	
	public LadderDrag ladderDrag;
	
	public LadderNode currentSelected;
	
	public dfSprite Container;
	public dfControl ContainerParent;
	
	public dfControl Tile;
	
	public List<LadderNode> ladderNodes = new List<LadderNode>();
	
	private float maxX;
	private float maxY;
	
	public void SetLadder (int level)
	{
		instance = this;
		maxX = -1400f;
		maxY = ContainerParent.Size.y - Tile.Size.y;
		
		for (int i = 0; i < ladderNodes.Count; i++)
		{
			// With level 3, nodes 0 and 1 are unlocked, node 2 is unlocked and selected, and the
			// rest are locked. When level is past the last node, the last node is selected
			// instead: with 3 nodes and level 5, node 2 is selected.
			if (i < level - 1)
			{
				ladderNodes[i].SetUnlocked();
				
				if (i + 1 == ladderNodes.Count)
					ladderNodes[i].Select();
			}
			else if (i == level - 1)
			{
				ladderNodes[i].SetUnlocked();
				ladderNodes[i].Select();
			}
			else
				ladderNodes[i].SetLocked();
		}

		bool isYscrollable = false;
		if (Mathf.Abs(maxY - Tile.Size.y) > ContainerParent.Size.y)
			isYscrollable = true;

		ladderDrag.SetLadderDrag(maxX, maxY, isYscrollable);
	}
	
	public void Select (LadderNode nodeToSelect)
	{
		if (currentSelected != null)
			currentSelected.Deselect();
			
		currentSelected = nodeToSelect;
		// Scroll container when the player selects a node
		
		float offset = Container.Size.x / 6.78f;
		float lowest = 0f;
		
		//calculate the position to slide to
		float x = (nodeToSelect.thisSprite.Position.x - offset) * -1;
		
		if (x >= lowest)
			Container.Position = new Vector2(0, Container.Position.y);
		else
		{
			if (x > maxX)
				Container.Position = new Vector2(x, Container.Position.y);
			else
				Container.Position = new Vector2(maxX, Container.Position.y);
		}
	}
}
