/*
 * An empty component whose only member is the empty serializable class Line.
 */
using UnityEngine;

public class WaypointManager : MonoBehaviour
{
	[System.Serializable]
	public class Line
	{
	}
}
