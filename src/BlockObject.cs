using UnityEngine;

/// <summary>
/// Scene component holding its Race.Block data. Race reads its index and NPCs.
/// </summary>
public class BlockObject : MonoBehaviour {

	public Race.Block thisBlock;

	// The race's window of active blocks follows the player's car into each block.
	void OnTriggerEnter(Collider other) {
		if (other.gameObject == GameManager.instance.Player)
			RaceManager.instance.currentRace.SwitchActiveBlock(this);
	}

}
