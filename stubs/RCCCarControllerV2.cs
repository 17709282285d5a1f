// Stand-in for the RCC physics car controller: a plain drive along the car's heading.
using UnityEngine;

public class RCCCarControllerV2 : MonoBehaviour
{
	public float maxspeed = 180f;
	public float engineTorque = 1500f;
	public float brake = 2500f;

	public float motorInput;
	public float steerInput;

	public bool changingGear;
	public bool mobileHandbrake;

	private Rigidbody rigid;

	// Forward speed in km/h.
	public float Speed
	{
		get
		{
			if (rigid == null)
				rigid = GetComponent<Rigidbody>();
			if (rigid == null)
				return 0f;
			return rigid.velocity.magnitude * 3.6f;
		}
	}

	public void KeyboardControlling()
	{
		motorInput = 0f;
		if (Input.GetKey(KeyCode.UpArrow))
			motorInput += 1f;
		if (Input.GetKey(KeyCode.DownArrow))
			motorInput -= 1f;

		steerInput = 0f;
		if (Input.GetKey(KeyCode.RightArrow))
			steerInput += 1f;
		if (Input.GetKey(KeyCode.LeftArrow))
			steerInput -= 1f;
	}

	// InterfaceManager has already set motorInput and steerInput; FixedUpdate applies them.
	public void MobileSteeringInputs()
	{
	}

	void FixedUpdate()
	{
		if (rigid == null)
			rigid = GetComponent<Rigidbody>();
		if (rigid == null)
			return;

		float dt = Time.fixedDeltaTime;
		float mass = rigid.mass > 0f ? rigid.mass : 1f;
		float speed = Vector3.Dot(rigid.velocity, transform.forward);
		float topSpeed = maxspeed / 3.6f;

		if (motorInput > 0f && !mobileHandbrake)
		{
			// Accelerates by engineTorque / mass m/s² at full throttle, up to maxspeed.
			if (speed < topSpeed)
				speed = Mathf.Clamp(speed + motorInput * engineTorque / mass * dt, speed, topSpeed);
		}
		// Past maxspeed (a nitro push) the air holds it back: at most half as fast again, and
		// slowing back towards maxspeed.
		if (speed > topSpeed)
			speed = Mathf.Min(topSpeed * 1.5f, speed - 10f * dt);
		else if (motorInput < 0f || mobileHandbrake)
		{
			// Brakes towards a stop; it never reverses.
			float amount = mobileHandbrake ? 1f : -motorInput;
			float decel = amount * brake / mass * dt;
			speed = speed > 0f ? Mathf.Clamp(speed - decel, 0f, speed) : Mathf.Clamp(speed + decel, speed, 0f);
		}

		// Turns about y at up to 60 degrees per second at full lock, reached from 50 km/h; a car
		// standing still does not turn.
		float turnFactor = Mathf.Clamp(Mathf.Abs(speed) * 3.6f / 50f, 0f, 1f);
		float turn = 60f * Mathf.Clamp(steerInput, -1f, 1f) * turnFactor * dt;
		if (turn != 0f)
			transform.rotation = Quaternion.Euler(0f, turn, 0f) * transform.rotation;

		// The velocity follows the heading; the vertical part is kept.
		Vector3 forward = transform.forward;
		rigid.velocity = new Vector3(forward.x * speed, rigid.velocity.y, forward.z * speed);
	}
}
