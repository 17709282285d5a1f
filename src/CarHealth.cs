using UnityEngine;

/// <summary>
/// Ramming an AI car that is still driving takes it down. Any other hit costs one point of health
/// and throws sparks; running out of health reports the death once.
/// </summary>
public class CarHealth : MonoBehaviour
{
	public float health;
	public GameObject Nitro;
	public ParticleSystem SparksLeft, SparksRight;

	private bool dead;

	void OnCollisionEnter (Collision collision)
	{
		if (GameManager.instance == null)
			return;

		// The hit collider may sit on a child of the AI car.
		RRCCSmartAI ai = null;
		for (Transform t = collision.gameObject.transform; t != null && ai == null; t = t.parent)
			ai = t.GetComponent<RRCCSmartAI> ();
		if (ai != null && !ai.takenDown) {
			GameManager.instance.Takedown (ai.gameObject);
			return;
		}

		health -= 1f;
		if (GameManager.instance.Crash != null)
			GameManager.instance.Crash.Play ();
		if (SparksLeft != null)
			SparksLeft.enableEmission = true;
		if (SparksRight != null)
			SparksRight.enableEmission = true;

		if (health <= 0f && !dead) {
			dead = true;
			GameManager.instance.Death ();
		}
	}
}
