using UnityEngine;

/// <summary>
/// Scene component holding its Race.Block data. Race reads its index and NPCs.
/// </summary>
public class BlockObject : MonoBehaviour {

	public Race.Block thisBlock;

}
