/*
 * Orbits this transform with one-finger drags and spins it slowly otherwise. Drags inside the
 * screen band turn it about world up and its own x axis, with each axis of the delta clamped to
 * MaxSMoveSpeed. Whenever there is not exactly one touch, it keeps turning in the last horizontal
 * direction. Pitch is kept between 20 and 88 degrees, and nothing moves while the customize menu
 * is open.
 */
using UnityEngine;

public class TouchCameraOrbit : MonoBehaviour
{

	private float h = 0;
	private float v = 0;
	private Vector3 delta = Vector3.zero;
	private Vector3 lastPos = Vector3.zero;
	public float horizontalSpeed = 1;
	public float verticalSpeed = 1;
	public int MaxSMoveSpeed = 4;
	
	/// <summary>
	/// Starts at -1, so before any drag the automatic spin turns in the negative direction.
	/// </summary>
	float lastHorizontal = -1f;

	void Update ()
	{
		if (CustomizeMenu.instance != null && CustomizeMenu.instance.inCustomize == true)
		{
			return;
		}

		// On a 1920-pixel-high screen, touches count only between y 384 and 1746.
		float OffsetTape = Screen.height / 5f;


		if (Input.touchCount == 1)
		{
			Touch touch = Input.GetTouch(0);

			if (touch.position.y >= OffsetTape && touch.position.y <= Screen.height - (Screen.height / 11))
			{
				if (touch.phase == TouchPhase.Moved)
				{
					delta = touch.deltaPosition;
					
					// With MaxSMoveSpeed 4 and horizontalSpeed 1, a 30-pixel swipe still turns
					// only 4 degrees per frame.
					if (delta.y > MaxSMoveSpeed)
						delta.y = MaxSMoveSpeed;
					
					if (delta.y < -MaxSMoveSpeed)
						delta.y = -MaxSMoveSpeed;
					
					if (delta.x > MaxSMoveSpeed)
						delta.x = MaxSMoveSpeed;
					
					if (delta.x < -MaxSMoveSpeed)
						delta.x = -MaxSMoveSpeed;
					
					h = horizontalSpeed * delta.x;
					transform.Rotate(0, h, 0, Space.World);
					v = verticalSpeed * delta.y;
					transform.Rotate(-v, 0, 0, Space.Self);
					// The auto-spin direction follows the sign of the last horizontal drag.
					// Mathf.Sign gives 1 for zero.
					lastHorizontal = Mathf.Sign(delta.x);
				}
			}
		}
		else 
		{
			//Automovemnt
			h = horizontalSpeed * (3 * Time.deltaTime) * lastHorizontal;
			transform.Rotate(0, h, 0, Space.World);
		}

		// eulerAngles.x reads from 0 to 360, so a pitch read as 350 is not below 20 but is above
		// 88, and it snaps to 88. Both clamps also reset roll to 0.
		if (transform.eulerAngles.x < 20)
		{
			transform.eulerAngles = new Vector3(20f, transform.rotation.eulerAngles.y, 0);
		}

		if (transform.eulerAngles.x > 88)
		{
			transform.eulerAngles = new Vector3(88f, transform.rotation.eulerAngles.y, 0);
		}
	}
}
