/*
 * Keeps score, multiplier and combo fields, reachable through a static instance set in Start.
 */
using UnityEngine;

public class ScoreManager : MonoBehaviour {
	public static ScoreManager instance;
	public int Score;
	public int Multiplier;

	public int ComboScore;

	float ComboCooldown = 10.0f;
	float ComboStartTime;
	bool doingCombo;

	// Use this for initialization
	void Start () {
		// Each instance overwrites this on Start, so the last one started is the one reached.
		instance = this;
	}
}
