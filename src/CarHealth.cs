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
		RRCCSmartAI ai = collision.gameObject.GetComponent<RRCCSmartAI> ();
		if (ai != null && !ai.takenDown) {
			GameManager.instance.Takedown (ai.gameObject);
			return;
		}

		health -= 1f;
		GameManager.instance.Crash.Play ();
		SparksLeft.enableEmission = true;
		SparksRight.enableEmission = true;

		if (health <= 0f && !dead) {
			dead = true;
			GameManager.instance.Death ();
		}
	}
}
