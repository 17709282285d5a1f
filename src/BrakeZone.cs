using UnityEngine;

/// <summary>
/// On the finish block: the player's car crossing it ends the race as finished, and each AI car
/// crossing it counts once towards the cars ahead of the player.
/// </summary>
public class BrakeZone : MonoBehaviour
{
	public bool isFinish;

	void OnTriggerEnter (Collider other)
	{
		if (!isFinish || GameManager.instance == null || RaceManager.instance == null)
			return;

		GameObject car = other.attachedRigidbody != null ? other.attachedRigidbody.gameObject : other.gameObject;

		if (car == GameManager.instance.Player || other.gameObject == GameManager.instance.Player) {
			// playerFinished stays set until the next race resets it, and endRace is set once the
			// race has been scored, so the finish ends a race only once.
			if (!GameManager.instance.playerFinished && !RaceManager.instance.endRace) {
				GameManager.instance.playerFinished = true;
				RaceManager.instance.EndRace ();
			}
			return;
		}

		RRCCSmartAI ai = car.GetComponent<RRCCSmartAI> ();
		if (ai != null && !ai.finished) {
			ai.finished = true;
			if (RaceManager.instance.currentRaceStats != null)
				RaceManager.instance.currentRaceStats.AIFinished++;
		}
	}
}
