/*
 * A component holding one flag, partOfRace, which stays false unless set.
 */
using UnityEngine;

public class MinimapColor : MonoBehaviour
{
	public bool partOfRace;
}
