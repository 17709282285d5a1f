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
		if (!isFinish)
			return;

		if (other.gameObject == GameManager.instance.Player) {
			// playerFinished stays set until the next race resets it, and endRace is set once the
			// race has been scored, so the finish ends a race only once.
			if (!GameManager.instance.playerFinished && !RaceManager.instance.endRace) {
				GameManager.instance.playerFinished = true;
				RaceManager.instance.EndRace ();
			}
			return;
		}

		RRCCSmartAI ai = other.GetComponent<RRCCSmartAI> ();
		if (!ai.finished) {
			ai.finished = true;
			RaceManager.instance.currentRaceStats.AIFinished++;
		}
	}
}
