// Stand-in for the Unity Standard Assets the scripts use: SmoothLookAt and the blur image effect.
using UnityEngine;

public class SmoothLookAt : MonoBehaviour
{
	public Transform target;

	void LateUpdate()
	{
		if (target != null)
			transform.LookAt(target);
	}
}

namespace UnityStandardAssets.ImageEffects
{
	// Draws nothing here; InterfaceManager only switches it on and off.
	public class Blur : MonoBehaviour
	{
	}
}
