using UnityEngine;

/// <summary>
/// Takes back the NPCs of blocks that leave the active window: each is switched off and kept under
/// this object.
/// </summary>
public class PrefabPoolManager : MonoBehaviour
{
	public static PrefabPoolManager instance;

	public void StartPrefabPoolManager ()
	{
		instance = this;
	}

	public void DespawnNPC (NPC npc)
	{
		npc.gameObject.SetActive (false);
		npc.transform.parent = transform;
	}
}
