// Stand-in for Unity's physics, plainly: rigidbodies moved each fixed step, box colliders, and the
// trigger and collision messages on the first overlap of two colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public float mass = 1f;
		public Vector3 velocity;
		public Vector3 angularVelocity;
		internal Vector3 force;

		public void AddForce(Vector3 f) { force += f; }
	}

	public class Collider : Component
	{
		public bool isTrigger;
		public bool enabled = true;

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null)
						return rb;
				}
				return null;
			}
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal void Bounds(out Vector3 min, out Vector3 max)
		{
			Quaternion r = transform.rotation;
			Vector3 c = transform.TransformPoint(center);
			Vector3 ex = r * new Vector3(size.x / 2, 0, 0);
			Vector3 ey = r * new Vector3(0, size.y / 2, 0);
			Vector3 ez = r * new Vector3(0, 0, size.z / 2);
			Vector3 half = new Vector3(
				Math.Abs(ex.x) + Math.Abs(ey.x) + Math.Abs(ez.x),
				Math.Abs(ex.y) + Math.Abs(ey.y) + Math.Abs(ez.y),
				Math.Abs(ex.z) + Math.Abs(ey.z) + Math.Abs(ez.z));
			min = c - half;
			max = c + half;
		}
	}

	public class Collision
	{
		public GameObject gameObject { get; internal set; }
	}

	public static class Physics
	{
		internal static HashSet<Tuple<BoxCollider, BoxCollider>> contacts = new HashSet<Tuple<BoxCollider, BoxCollider>>();

		/// <summary>
		/// Unlike Unity, no gravity is applied here, and overlapping colliders are not pushed
		/// apart; only velocity, added force and angular velocity move a body.
		/// </summary>
		internal static void Step(float dt)
		{
			List<BoxCollider> colliders = new List<BoxCollider>();
			foreach (GameObject go in EngineHost.objects.ToArray())
			{
				if (!go.activeInHierarchy)
					continue;
				Rigidbody rb = go.GetComponent<Rigidbody>();
				if (rb != null)
				{
					rb.velocity += rb.force / rb.mass * dt;
					rb.force = Vector3.zero;
					go.transform.position += rb.velocity * dt;
					Vector3 w = rb.angularVelocity * (dt * Mathf.Rad2Deg);
					if (w != Vector3.zero)
						go.transform.rotation = Quaternion.Euler(w) * go.transform.rotation;
				}
				BoxCollider box = go.GetComponent<BoxCollider>();
				if (box != null && box.enabled)
					colliders.Add(box);
			}

			// A pair with a collider that is off now starts over when it is back.
			contacts.RemoveWhere(p => !colliders.Contains(p.Item1) || !colliders.Contains(p.Item2));
			for (int i = 0; i < colliders.Count; i++)
				for (int j = i + 1; j < colliders.Count; j++)
				{
					BoxCollider a = colliders[i], b = colliders[j];
					Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					if ((ra == null && rb == null) || ra == rb)
						continue;
					Tuple<BoxCollider, BoxCollider> pair = Tuple.Create(a, b);
					if (!Overlap(a, b))
					{
						contacts.Remove(pair);
						continue;
					}
					// Only the first step of an overlap sends a message; unlike Unity, there is no
					// OnTriggerStay, OnTriggerExit, OnCollisionStay or OnCollisionExit.
					if (!contacts.Add(pair))
						continue;
					if (a.isTrigger || b.isTrigger)
					{
						Send(a, ra, "OnTriggerEnter", b);
						Send(b, rb, "OnTriggerEnter", a);
					}
					else
					{
						Send(a, ra, "OnCollisionEnter", new Collision { gameObject = b.gameObject });
						Send(b, rb, "OnCollisionEnter", new Collision { gameObject = a.gameObject });
					}
				}
		}

		static bool Overlap(BoxCollider a, BoxCollider b)
		{
			Vector3 amin, amax, bmin, bmax;
			a.Bounds(out amin, out amax);
			b.Bounds(out bmin, out bmax);
			return amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;
		}

		// To the collider's own object, and to its rigidbody's object when that is another one.
		static void Send(Collider to, Rigidbody body, string message, object argument)
		{
			List<GameObject> targets = new List<GameObject> { to.gameObject };
			if (body != null && body.gameObject != to.gameObject)
				targets.Add(body.gameObject);
			foreach (GameObject go in targets)
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour && ((MonoBehaviour)c).isActiveAndEnabled)
						Messages.Send((MonoBehaviour)c, message, argument);
		}
	}
}
