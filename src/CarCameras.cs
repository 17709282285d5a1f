using UnityEngine;

/// <summary>
/// Follows the target from behind and above. The yaw eases towards the target's heading plus
/// yawAngle at rotationDamping, which the takedown slow motion changes.
/// </summary>
public class CarCameras : MonoBehaviour
{
	public Transform target;
	public float distance = 10f;
	public float height = 4f;
	public float yawAngle;
	public float rotationDamping = 3f;
	public float currentYawRotationAngle;
	public float wantedYawRotationAngle;

	void LateUpdate ()
	{
		wantedYawRotationAngle = target.eulerAngles.y + yawAngle;
		currentYawRotationAngle = Mathf.LerpAngle (currentYawRotationAngle, wantedYawRotationAngle, rotationDamping * Time.deltaTime);

		Quaternion currentRotation = Quaternion.Euler (0f, currentYawRotationAngle, 0f);
		transform.position = target.position - currentRotation * Vector3.forward * distance + new Vector3 (0f, height, 0f);
		transform.LookAt (target);
	}
}
