/*
 * One ladder entry whose look depends on which of the Locked, Unlocked and Selected controls is
 * visible. Select goes through Ladder.instance, so Ladder.SetLadder must have run first.
 */
using UnityEngine;

public class LadderNode : MonoBehaviour
{
	public dfControl thisSprite;
	
	public dfControl Locked;
	public dfControl Unlocked;
	public dfControl Selected;
	
	public void SetLocked ()
	{
		Locked.IsVisible = true;
		Unlocked.IsVisible = false;
		Selected.IsVisible = false;
	}
	
	public void SetUnlocked ()
	{
		Locked.IsVisible = false;
		Unlocked.IsVisible = true;
		Selected.IsVisible = false;
	}
	
	public void Select ()
	{
		Ladder.instance.Select(this);
		Selected.IsVisible = true;
	}
	
	public void Deselect ()
	{
		Selected.IsVisible = false;
	}
}
