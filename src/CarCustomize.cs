using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shows the chosen wheel, spoiler and neon variation of the race car and hides the others.
/// </summary>
public class CarCustomize : MonoBehaviour
{
	public List<GameObject> Wheels = new List<GameObject> ();
	public List<GameObject> Spoilers = new List<GameObject> ();
	public List<GameObject> Neons = new List<GameObject> ();

	public void SetCar (int wheel, int spoiler, int neon)
	{
		ShowOnly (Wheels, wheel);
		ShowOnly (Spoilers, spoiler);
		ShowOnly (Neons, neon);
	}

	void ShowOnly (List<GameObject> variations, int index)
	{
		for (int i = 0; i < variations.Count; i++)
			variations [i].SetActive (i == index);
	}
}
