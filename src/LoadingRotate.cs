/*
 * Spins this object about its z axis at 100 degrees per second.
 */
using UnityEngine;

public class LoadingRotate : MonoBehaviour
{
	void Update ()
	{
		transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, transform.eulerAngles.z + Time.deltaTime*100);
	}
}
