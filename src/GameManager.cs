/*
 * Runs a single race scene. On Start it freezes time, starts the account, interface, tutorial,
 * race and prefab-pool managers in that order, spawns the chosen car with its upgrades, then
 * unfreezes time and launches the race. Each frame it refills nitro, counts down the race clock
 * and keeps the camera on a takedown target. Each physics step it refreshes the speed readout.
 * Other scripts reach it through the static instance to start, stop or extend the timer, report
 * takedowns and deaths, and quit or retry. The nitro and takedown coroutines share
 * CurrentCar.Nitro, Time.timeScale and the camera's damping and yaw.
 */
using UnityEngine;
using System.Collections;
using UnityStandardAssets.ImageEffects;
using System.Collections.Generic;
using System;
public class GameManager : MonoBehaviour
{
	public static GameManager instance;
	public GameObject Player;
	public RCCCarControllerV2 playerController;
	public Rigidbody playerRigidbody;
	public MinimapCamera minimapCamera;
	public CarHealth carHealth;
	public GameObject Lightsource;
	public Account.Car CurrentCar;
	public Transform spawnPosition;

	//Flipped car
	private bool startFlippedTimer;
	private float flippedTimer;

	//Nitro
	[System.NonSerialized]
	public float origRotationDamping = 3.0f;
	/// <summary>
	/// Nitro capacity from the car's upgrade level, doubled when the first one-time purchase was
	/// bought; Update refills CurrentCar.Nitro up to this value.
	/// </summary>
	public float maxNitro;
	public bool doNitro;
	public CarCameras carCamera;
	float gameTime;
	/// <summary>
	/// Race length in seconds, replaced by StartRace and extended by AddTime; the countdown shows
	/// gameLength minus gameTime.
	/// </summary>
	private float gameLength = 6000f;
	private int placement = 12;
	public bool startTimer;
	/// <summary>
	/// Frame counter, so the timer label is rewritten only every third frame.
	/// </summary>
	int updateTimer;
	public int takeDowns = 0;
	public int finishedAI;
	public bool playerFinished;
	public bool gameStarted;
	public bool newLevel;
	public bool timedRunCompleted;
	public int checkpointCounter;
	public dfFontBase font;
	private string facebookText;
	private string facebookHighscore;

	public AudioListener audioListener;
	public AudioSource Music;
	public AudioSource Crash;
	public AudioSource Button;
	public AudioSource One;
	public AudioSource Two;
	public AudioSource Three;
	public AudioSource Go;

	public AudioSource engineAudio;
	public AudioSource skidAudio;
	public AudioSource crashAudio;

	private bool takedown;
	private float takedownYaw;
	private GameObject takedownObject;

	private void Start ()
	{
		StartGameManager ();
	}

	public void StartGameManager ()
	{
		instance = this;
		// Time stays frozen while the other managers start up; SetStart sets it back to 1.
		Time.timeScale = 0f;
		
		((Account)FindObjectOfType (typeof(Account))).startAccount ();
		((InterfaceManager)FindObjectOfType (typeof(InterfaceManager))).startInterfaceManager ();
		((TutorialManager)FindObjectOfType (typeof(TutorialManager))).StartTutorialManager ();
		((RaceManager)FindObjectOfType (typeof(RaceManager))).StartRaceManager ();
		((PrefabPoolManager)FindObjectOfType (typeof(PrefabPoolManager))).StartPrefabPoolManager ();
		
		// The managers must be started first, because the car index comes from Account and the
		// spawn point comes from RaceManager.
		CurrentCar = Account.instance.Cars [Account.instance.CurrentCar];
		SetPlayerValues ();
		// SetStart reads Player, which SetPlayerValues creates, so these two calls must stay in
		// this order.
		SetStart ();
		
		RaceManager.instance.StartRace ();
		CheckTutorialAtStart ();
	}

	public void CheckTutorialAtStart ()
	{
		// Passes its own method name, so the tutorial check is keyed by the string
		// CheckTutorialAtStart; renaming this method changes that key.
		TutorialManager.instance.CheckTutorial (System.Reflection.MethodBase.GetCurrentMethod ().Name);
	}

	public void SetStart ()
	{
		carCamera.target = Player.transform;
		// Puts the camera 10 units behind the car, so it starts behind the car rather than at its
		// previous position.
		carCamera.transform.position = Player.transform.position - Player.transform.forward * 10f; 
		Time.timeScale = 1f;
		InterfaceManager.instance.Interface.IsVisible = true;
		
		// The launch push of 50000 along the car's forward happens only while gameStarted is
		// false; EndRun clears the flag.
		if (!instance.gameStarted) {
			instance.gameStarted = true;
			instance.playerRigidbody.AddForce (instance.Player.transform.forward * 50000f);
		}
		
	}

	public void RaceConstructed ()
	{
		// Moves the spawned car to the start block's own spawn point, which is a different
		// transform from the race's playerSpawn used in SetPlayerValues.
		Transform spawnPoint = RaceManager.instance.currentRace.startPoint.thisBlock.playerSpawn;
		Player.transform.position = spawnPoint.position;
		Player.transform.rotation = spawnPoint.rotation;
	}

	public void Update ()
	{
		// Refill example: with NitroFillRate 2 at 60 frames per second, Nitro rises by about 0.033
		// per frame, and the next check clamps it to maxNitro.
		if (playerController != null && CurrentCar.Nitro < maxNitro) {
			CurrentCar.Nitro += Time.deltaTime * 1 * CurrentCar.NitroFillRate;
			if (CurrentCar.Nitro > maxNitro) {
				CurrentCar.Nitro = maxNitro;
			}
			InterfaceManager.instance.UpdateNitroBar ();
		}
		
		if (startTimer) {
			gameTime += Time.deltaTime;
			updateTimer++;
			if (updateTimer > 2) {
				// Shows the remaining time as minutes:seconds; gameLength 90 and gameTime 15.4
				// leave 74.6, which shows as 1:14.
				InterfaceManager.instance.Timer.Text = string.Format ("{0:0}:{1:00}", Mathf.Floor ((gameLength - gameTime) / 60f), Mathf.Floor ((gameLength - gameTime) % 60f));
				updateTimer = 0;
			}
			// Running out of time ends the race with playerFinished false.
			if (gameTime >= gameLength) {
				playerFinished = false;
				RaceManager.instance.EndRace ();
			}
			
			// During a takedown the yaw is recomputed every frame so the camera keeps tracking the
			// enemy; the sign of the enemy's world z offset picks left or right.
			if (takedown) {
				var localTarget = takedownObject.transform.position - Player.transform.position;
				var forward = Player.transform.TransformDirection (transform.forward);
				var targetAngle = Vector3.Angle (localTarget, forward);
				float yawAngle = targetAngle * -Mathf.Sign (localTarget.z);
				carCamera.yawAngle = yawAngle;
			}
		}

	}

	public void FixedUpdate ()
	{
		if (playerController != null && InterfaceManager.instance != null) {
			InterfaceManager.instance.UpdateSpeed ();
		}
	}

	/// <summary>
	/// Clears the per-race counters and RaceManager's endRace flag; gameLength is left for
	/// StartRace to set.
	/// </summary>
	public void ResetRaceData ()
	{
		gameTime = 0f;
		startTimer = false;
		takeDowns = 0;
		finishedAI = 0;
		playerFinished = false;
		RaceManager.instance.endRace = false;
	}

	public void StartRace (float time)
	{
		ResetRaceData ();
		gameLength = time;
		InterfaceManager.instance.TimeBar.IsVisible = true;
	}

	public void StopTimer ()
	{
		startTimer = false;
		InterfaceManager.instance.Timer.Text = "00:00";
		// Stores the remaining seconds in the race stats.
		RaceManager.instance.currentRaceStats.TimeLeft = gameLength - gameTime;
	}

	public void AddTime (float time)
	{
		gameLength += time;
	}
	
	public void ShareToFacebook ()
	{
	
		ShareToFacebook ("https://play.google.com/store/apps/details?id=com.example.dustdriftracing3d", "Dust Drift Racing 3D Driver", "New Highscore!", facebookText, "https://lh6.ggpht.com/iJgVo_FTacqy0rZrtERj5Ol6ec5HA332omO1BuPSy2DiIAzvjeMc085NodSVg7rKG8w=w300-rw", "http://www.facebook.com/");
	}

	void ShareToFacebook (string linkParameter, string nameParameter, string captionParameter, string descriptionParameter, string pictureParameter, string redirectParameter)
	{
	
		// Each parameter is URL-escaped and appended to the base URL and app id from
		// Account.instance.publicationCodes; Application.OpenURL opens the result outside the
		// game.
		Application.OpenURL (Account.instance.publicationCodes.FACEBOOK_URL + "?app_id=" + Account.instance.publicationCodes.FACEBOOK_APP_ID + "&link=" + WWW.EscapeURL (linkParameter) + "&name=" + WWW.EscapeURL (nameParameter) + "&caption=" + WWW.EscapeURL (captionParameter) + "&description=" + WWW.EscapeURL (descriptionParameter) + "&picture=" + WWW.EscapeURL (pictureParameter) + "&redirect_uri=" + WWW.EscapeURL (redirectParameter));
	}

	public void SetPlayerValues ()
	{
		
		// Reloads each one-time purchase's Bought flag from the PlayerPrefs key
		// OneTimePurchases{i}Bought, which defaults to 0.
		for (int i = 0; i < Account.instance.OneTimePurchases.Count; i++) {
			Account.instance.OneTimePurchases [i].Bought = Convert.ToBoolean (PlayerPrefs.GetInt ("OneTimePurchases" + i + "Bought", 0));
		}

		Transform spawnPoint = RaceManager.instance.currentRace.playerSpawn;
		// Spawns a fresh instance of the chosen car's model; its Rigidbody, controller and health
		// components are read from that instance.
		Player = Instantiate (CurrentCar.Model, spawnPoint.position, spawnPoint.rotation) as GameObject;
		playerRigidbody = Player.GetComponent<Rigidbody> ();
		playerController = Player.GetComponent<RCCCarControllerV2> ();
		carHealth = Player.GetComponent<CarHealth> ();

		// Each stat moves linearly from Start to End over five upgrade steps; with Start 100, End
		// 200 and HealthUpgrade 3 it becomes 100 + 3 * 20 = 160.
		carHealth.health = CurrentCar.StartHealth + (CurrentCar.HealthUpgrade * (((CurrentCar.EndHealth - CurrentCar.StartHealth) / 5f)));
		playerController.maxspeed = CurrentCar.StartSpeed + (CurrentCar.PowerUpgrade * (((CurrentCar.EndSpeed - CurrentCar.StartSpeed) / 5f)));
		playerController.engineTorque = CurrentCar.StartTorque + (CurrentCar.TorqueUpgrade * (((CurrentCar.EndTorque - CurrentCar.StartTorque) / 5f)));
		playerController.brake = CurrentCar.StartBrake + (CurrentCar.BrakeUpgrade * (((CurrentCar.EndBrake - CurrentCar.StartBrake) / 5f)));
		maxNitro = CurrentCar.StartNitro + (CurrentCar.NitroUpgrade * (((CurrentCar.EndNitro - CurrentCar.StartNitro) / 5f)));
		// The race begins with a full tank, and the fill rate is set equal to the burn rate.
		CurrentCar.Nitro = maxNitro;
		CurrentCar.NitroFillRate = CurrentCar.NitroBurnRate;

		Account.Car c = Account.instance.Cars [Account.instance.CurrentCar];

		Player.GetComponent<CarCustomize> ().SetCar (c.customizeValues.Wheel, c.customizeValues.Spoiler, c.customizeValues.Neon);
		c.MenuMaterial.SetTexture ("_DetailAlbedoMap", Account.instance.Colors [c.CarColor]);

		// Purchase 0 doubles nitro capacity and refills it; purchase 1 doubles the fill rate.
		// Every flag is then cleared both in PlayerPrefs and in memory, so a purchase applies to
		// one car setup only.
		for (int i = 0; i < Account.instance.OneTimePurchases.Count; i++) {
			if (Account.instance.OneTimePurchases [i].Bought == true) {

				if (i == 0) {
					maxNitro = maxNitro * 2f;
					CurrentCar.Nitro = maxNitro;
				} else if(i == 1) {
					CurrentCar.NitroFillRate = CurrentCar.NitroFillRate * 2f;
				}
			}
			PlayerPrefs.SetInt ("OneTimePurchases" + i + "Bought", 0);
			Account.instance.OneTimePurchases [i].Bought = false;
		}
	}

	public void BoostNitro ()
	{
		// A boost starts only with more than ten times the burn rate in the tank; with a burn rate
		// of 1, Nitro must be above 10.
		if (CurrentCar.Nitro > CurrentCar.NitroBurnRate * 10) {
			StartCoroutine ("DoNitro");
			doNitro = true;
		}
	}

	public void StopNitro ()
	{
		StopCoroutine ("DoNitro");
		doNitro = false;
		carHealth.Nitro.SetActive (false);
	}

	IEnumerator DoNitro ()
	{
		// The loop ends once Nitro falls to the burn rate or below, and then StopNitro hides the
		// effect. Each frame burns NitroBurnRate * 35 * deltaTime of nitro and pushes the car with
		// a force of 2000000 * deltaTime.
		while (CurrentCar.Nitro > CurrentCar.NitroBurnRate) {
			CurrentCar.Nitro -= CurrentCar.NitroBurnRate * Time.deltaTime * 35f;
			if (CurrentCar.Nitro < 0) {
				CurrentCar.Nitro = 0;
			}
			playerRigidbody.AddForce (Player.transform.forward * 2000000 * Time.deltaTime); 
			carHealth.Nitro.SetActive (true);
			InterfaceManager.instance.UpdateNitroBar ();
			yield return new WaitForEndOfFrame ();
		}
		StopNitro ();
		yield return 0;
	}
	
	public void Takedown (GameObject enemy)
	{
		// The starting yaw is the angle between the direction to the enemy and a forward vector,
		// signed by the enemy's z offset.
		var localTarget = enemy.transform.position - Player.transform.position;
		var forward = Player.transform.TransformDirection (transform.forward);
		var targetAngle = Vector3.Angle (localTarget, forward);
		float yawAngle = targetAngle * -Mathf.Sign (localTarget.z);
		
		takedownObject = enemy;
		enemy.GetComponent<RRCCSmartAI> ().GetTakeDown ();
		StartCoroutine (takeDown (yawAngle));
		RaceManager.instance.currentRaceStats.TakeDowns++;
		// Only takedown-type races check the takedown count for completion.
		if (RaceManager.instance.currentRace.raceType == RaceManager.RaceType.TakedownRace || RaceManager.instance.currentRace.raceType == RaceManager.RaceType.TutorialCatchTheCriminal) {
			RaceManager.instance.CheckTakedowns ();
		}
	}
	
	IEnumerator takeDown (float yaw)
	{
		// Unscaled time keeps the 1.5-second effect at 1.5 real seconds despite the slow motion.
		float startTime = Time.unscaledTime;
		float takedownTime = 1.5f;
		carCamera.rotationDamping = 1f;
		carCamera.yawAngle = yaw;
		takedown = true;
		
		InterfaceManager.instance.TakeDownText.IsVisible = true;
		while (startTime + takedownTime > Time.unscaledTime) {
			float difference = Mathf.Abs (carCamera.currentYawRotationAngle - carCamera.wantedYawRotationAngle);
			// Slow motion eases off while the camera still lags its target yaw; a 50-degree gap
			// gives a time scale of 0.4 + 0.5 = 0.9 and damping 2.5, while a 0-degree gap gives
			// 0.4 and damping 1.
			float timeScale = Mathf.Clamp (difference / 100f, 0f, 0.5f);
			Time.timeScale = 0.4f + timeScale;
			carCamera.rotationDamping = 1f + timeScale * 3;
			yield return new WaitForEndOfFrame ();
		}

		takedown = false;
		InterfaceManager.instance.TakeDownText.IsVisible = false;
		Time.timeScale = 1f;
		carCamera.rotationDamping = 3f;
		carCamera.yawAngle = 0f;
		yield return 0;
	}

	public void Death ()
	{
		// Death ends the race only in MarkedMan races.
		if (RaceManager.instance.currentRace.raceType == RaceManager.RaceType.MarkedMan) {
			RaceManager.instance.EndRace ();
		} else {
		}
	}

	public void Quit ()
	{
		// Saves first, then the Garage scene loads asynchronously behind the loading screen and
		// ad.
		Account.instance.Save ();
		InterfaceManager.instance.LoadingScreen.IsVisible = true;
		InterfaceManager.instance.topBarSprite.IsVisible = false;
		InterfaceManager.instance.ShowAd ();
		StartCoroutine (LoadMenu ());
	}

	IEnumerator LoadMenu ()
	{
		AsyncOperation async = Application.LoadLevelAsync ("Garage");
		yield return async;
	}

	public void Retry ()
	{
		// A retry costs one fuel and reloads the current scene, so StartGameManager runs again
		// from scratch.
		Account.instance.Fuel--;
		Account.instance.Save ();
		InterfaceManager.instance.topBarSprite.IsVisible = false;
		InterfaceManager.instance.LoadingScreen.IsVisible = true;
		InterfaceManager.instance.ShowAd ();
		Application.LoadLevel (Application.loadedLevel);
	}

	public void EndRun ()
	{
		gameStarted = false;
	}

	public void StartRun ()
	{
		gameStarted = true;
		Time.timeScale = 1;
	}


	public void ResetCarPosition() {
		
		// Lifts the car 1.5 units, keeps only its heading, stops all motion and turns off both
		// spark emitters.
		Player.transform.position += new Vector3(0,1.5f,0);
		Player.transform.eulerAngles = new Vector3(0,Player.transform.eulerAngles.y,0);
		playerRigidbody.angularVelocity = Vector3.zero;
		playerRigidbody.velocity = Vector3.zero;
		carHealth.SparksLeft.enableEmission = false;
		carHealth.SparksRight.enableEmission = false;
	}
}
