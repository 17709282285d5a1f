// Stand-in for the RCC smart AI driver: drives from waypoint to waypoint once the race has started.
using UnityEngine;
using System.Collections.Generic;

public class RRCCSmartAI : MonoBehaviour
{
	public float maxspeed = 150f;
	public float engineTorque = 1500f;
	public int currentWaypoint;
	public bool Aggressive;
	public bool finished;
	public bool isCriminal;

	public Renderer myBody;
	public int BodyChannel;
	public List<Material> BodyVariations = new List<Material>();

	public bool takenDown;

	// A waypoint this close counts as reached.
	public float nextWaypointDistance = 10f;

	private Rigidbody rigid;

	public void GetTakeDown()
	{
		takenDown = true;
		if (rigid == null)
			rigid = GetComponent<Rigidbody>();
		if (rigid != null)
		{
			rigid.velocity = Vector3.zero;
			rigid.angularVelocity = Vector3.zero;
		}
	}

	void FixedUpdate()
	{
		if (takenDown)
		{
			// Stopped for good: anything that pushed it since is cancelled.
			if (rigid != null)
				rigid.velocity = Vector3.zero;
			return;
		}
		if (RaceManager.instance == null || !RaceManager.instance.RaceStarted || RaceManager.instance.currentRace == null)
			return;

		List<Transform> waypoints = RaceManager.instance.currentRace.Waypoints;
		if (waypoints.Count == 0)
			return;
		if (rigid == null)
			rigid = GetComponent<Rigidbody>();
		if (rigid == null)
			return;

		currentWaypoint = Mathf.Clamp(currentWaypoint, 0, waypoints.Count - 1);
		Vector3 toTarget = waypoints[currentWaypoint].position - transform.position;
		toTarget.y = 0f;

		if (toTarget.magnitude < nextWaypointDistance)
		{
			if (currentWaypoint < waypoints.Count - 1)
			{
				currentWaypoint++;
			}
			else
			{
				// Stops at the last waypoint.
				rigid.velocity = new Vector3(0f, rigid.velocity.y, 0f);
				return;
			}
			toTarget = waypoints[currentWaypoint].position - transform.position;
			toTarget.y = 0f;
		}
		if (toTarget.magnitude < 0.01f)
			return;

		// Faces the waypoint and speeds up towards maxspeed at engineTorque / mass m/s².
		transform.rotation = Quaternion.LookRotation(toTarget);
		float mass = rigid.mass > 0f ? rigid.mass : 1f;
		float speed = Vector3.Dot(rigid.velocity, transform.forward);
		speed = Mathf.Clamp(speed + engineTorque / mass * Time.fixedDeltaTime, 0f, maxspeed / 3.6f);
		Vector3 forward = transform.forward;
		rigid.velocity = new Vector3(forward.x * speed, rigid.velocity.y, forward.z * speed);
	}
}
