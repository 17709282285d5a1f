/*
 * Runs a scripted sequence of tutorial panels and keeps progress in PlayerPrefs. Tutorials is
 * walked in order: tutorialState picks the tutorial, and that tutorial's state picks its current
 * event. CheckTutorial compares a trigger string with the current event's TriggerMethod and, on a
 * match, calls the method named by TargetMethod through Invoke. Those methods fade a panel in and
 * record it as CurrentTutorial, and Close hides it and advances through IncreaseState. After the
 * sequence ends, CheckTutorial serves StandAloneTutorials instead, matching each on its first
 * event until its close method marks it completed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


public class TutorialManager : MonoBehaviour {

	public static TutorialManager instance;


	/// <summary>
	/// Not kept by Unity serialization; Load restores it from PlayerPrefs.
	/// </summary>
	[NonSerialized]
	public int tutorialState;
	[Serializable]
	public class Tutorial
	{
		public string Name = string.Empty;
		public int state = 0;
		public bool completed = false;
		public int index;
		[Serializable]
		public class Event
		{
			public string TriggerMethod;
			public string TargetMethod;
		}

		public List<Event> Events = new List<Event>();

	}

	public bool TutorialsCompleted;

	public List<Tutorial> Tutorials = new List<Tutorial>();

	public List<Tutorial> StandAloneTutorials = new List<Tutorial>();

	/// <summary>
	/// The panel that Close will hide. It is null when no panel is open, and then Close does not
	/// advance the sequence.
	/// </summary>
	private dfSprite CurrentTutorial;


	/// <summary>
	/// Sets the static instance here rather than on load, so this must run before other code uses
	/// TutorialManager.instance.
	/// </summary>
	public void StartTutorialManager()
	{
		instance = this;
		Load();

		if (GarageTutorialContainer != null)
		{
			GarageTutorialContainer.IsVisible = false;
		}
		if (GameTutorialContainer != null)
		{
			GameTutorialContainer.IsVisible = false;
		}

	}
	//finde the right tutorial state, returns true if tutorial activates for this state
	public bool CheckTutorial(string trigger)
	{
		//decide which events to play depending on the state
		if (TutorialsCompleted == false) {
			// Reaching the end sets TutorialsCompleted and returns false for this call; only later
			// calls go to the stand-alone branch.
			if (tutorialState >= Tutorials.Count) {
				Debug.Log ("Tutorials Completed");
				TutorialsCompleted = true;
				return false;
			}
			//garage tutorial can't be triggered only by switching scenes
			if (trigger == "startGarage") {
				// For the "Car Dealer" tutorial, any state other than 0 or 1 falls through to the
				// normal event lookup below.
				Tutorial tutorial = Tutorials [tutorialState];
				if (tutorial.Name == "Start") {
					if (GarageTutorialContainer != null) {
						GarageTutorialContainer.IsVisible = true;
					}
					T_TextA.IsVisible = true;
					return true;
				}
                else if (tutorial.Name == "Car Dealer") {
if (tutorial.state == 0) {
						ExplainCarDealer ();
						return true;
					}
					else if(tutorial.state == 1) {
						(FindObjectOfType(typeof(LevelSelect)) as LevelSelect).showLevelSelect();
						ExplainLadderProgression();
						return true;
					}
				}
			}
			
			//find this state events and trigger it
			if (Tutorials [tutorialState].Events.Count == 0) {
				Debug.LogError ("This Tutorial has no events!");
				return false;
			}
			// The current tutorial's state must stay below its Events count, and IncreaseState
			// keeps it there.
			Tutorial.Event tutorialEvent = Tutorials [tutorialState].Events [Tutorials [tutorialState].state];

			if (tutorialEvent.TriggerMethod == trigger) {
				
				// Invoke looks up TargetMethod by name on this component, so the string must name
				// a method of this class.
				Invoke (tutorialEvent.TargetMethod, 0);
				return true;
			}
			return false;
		} else {//check what stand_alone tutorial to use
			for (int i = 0; i < StandAloneTutorials.Count; i++) {
				// Events[0] is read before the completed check, so each stand-alone tutorial needs
				// at least one event. The first match in list order wins.
				var tutorialEvent = StandAloneTutorials [i].Events [0];
				if (StandAloneTutorials [i].completed == false) {
					if (tutorialEvent.TriggerMethod == trigger) {
						Invoke (tutorialEvent.TargetMethod, 0);
						return true;
					}
				}
			}
			return false;
		}
	}
	#region NEW
	public dfSprite T_ExplainCustomizeNew;
	public dfSprite T_ExplainUpgradesNew;
	public dfSprite T_ExplainLevelSelectNew;
	public dfSprite T_ExplainLevelSelectNew2;
	public dfSprite T_ExplainControlsNew;
	public dfSprite T_GangTutorialNew;
	public dfSprite T_GangRewardScreenNew;
	public void ExplainUpgradesNew()
	{
		GarageTutorialContainer.IsVisible = true;
		StartCoroutine(FadeInOpacityAnimation(T_ExplainUpgradesNew));
	}
	public void CloseExplainUpgradesNew()
	{
		StartCoroutine (FadeOutOpacityAnimation (T_ExplainUpgradesNew));
		GarageTutorialContainer.IsVisible = false;
		// GetIndex returns -1 when no stand-alone tutorial has this name, so the name must exist
		// in StandAloneTutorials. Saving keeps the completed flag across sessions, and
		// CheckTutorial skips completed entries.
		int i = GetIndex ("Open Upgrade");
		StandAloneTutorials [i].completed = true;
		Save ();
	}
	public void ExplainCustomizeNew()
	{
		GarageTutorialContainer.IsVisible = true;
		StartCoroutine(FadeInOpacityAnimation(T_ExplainCustomizeNew));
	}
	public void CloseExplainCustomizeNew()
	{
		StartCoroutine (FadeOutOpacityAnimation (T_ExplainCustomizeNew));
		GarageTutorialContainer.IsVisible = false;
		int i = GetIndex ("Open Customize");
		StandAloneTutorials [i].completed = true;
		Save ();
	}
	public void ExplainLevelSelectNew()
	{
		GarageTutorialContainer.IsVisible = true;
		StartCoroutine(FadeInOpacityAnimation(T_ExplainLevelSelectNew));
	}
	public void ExplainLevelSelectNew2()
	{
		// Swaps the first level-select panel for the second; CloseExplainLevelSelectNew fades out
		// only the second.
		StartCoroutine (FadeOutOpacityAnimation (T_ExplainLevelSelectNew));
		StartCoroutine(FadeInOpacityAnimation(T_ExplainLevelSelectNew2));
	}
	public void CloseExplainLevelSelectNew()
	{
		StartCoroutine (FadeOutOpacityAnimation (T_ExplainLevelSelectNew2));
		GarageTutorialContainer.IsVisible = false;
		int i = GetIndex ("Open Level Select");
		StandAloneTutorials [i].completed = true;
		Save ();
	}
	public void ShowIntro()
	{
		StartCoroutine(FadeInOpacityAnimation(T_TextA));
	}
	public void CloseIntro()
	{
		// Advances the sequence directly, because ShowIntro does not set CurrentTutorial and Close
		// would not advance it.
		IncreaseState();
		StartCoroutine (FadeOutOpacityAnimation (T_TextA));
		LoadGarage.instance.LoadTutorialNew();
	}
	public void CloseGarageIntro()
	{
		IncreaseState();
		StartCoroutine(FadeOutOpacityAnimation(T_TextA));
		Garage.instance.LoadTutorial();
	}
	public void ExplainControlsNew()
	{
		GameTutorialContainer.IsVisible = true;
		StartCoroutine(FadeInOpacityAnimation(T_ExplainControlsNew));
		// Pauses the game while the panel is up. The fades use unscaled time so they still run,
		// and Close sets timeScale back to 1.
		Time.timeScale = 0f;
		GameManager.instance.audioListener.enabled = false;
		CurrentTutorial = T_ExplainControlsNew;
	}
	public void ExplainGangTutorialNew()
	{
		// CurrentTutorial moves to the gang panel, so the later Close hides that panel and
		// advances the sequence once for both panels.
		StartCoroutine(FadeOutOpacityAnimation(T_ExplainControlsNew));
		StartCoroutine(FadeInOpacityAnimation(T_GangTutorialNew));
		CurrentTutorial = T_GangTutorialNew;
	}
	public void CloseGangTutorialNew()
	{
		Close();
		GameManager.instance.audioListener.enabled = true;
	}
	public void ShowGangRewardScreenNew()
	{
		GameTutorialContainer.IsVisible = true;
		StartCoroutine(FadeInOpacityAnimation(T_GangRewardScreenNew));
		CurrentTutorial = T_GangRewardScreenNew;
	}
	public void CloseGangRewardScreenNew()
	{
		Close();
		GameManager.instance.Quit();
	}
	#endregion
	#region Tutorial1
	public void ShowTutorialTextA() {
		StartCoroutine(FadeInOpacityAnimation(T_TextA));
		TextAnimation (T_TextA);
	}
	public void CloseTutorialTextA() {
		IncreaseState();
		StartCoroutine(FadeOutOpacityAnimation(T_TextA));
		LoadGarage.instance.LoadTutorial();
	}
	public dfSprite GarageTutorialContainer;
	public dfSprite GameTutorialContainer;

	public dfSprite T_TextA;

	public dfSprite T_ExplainControls;
	public void ExplainControls()
	{
		GameTutorialContainer.IsVisible = true;
		StartCoroutine(FadeInOpacityAnimation(T_ExplainControls));
		Time.timeScale = 0f;
		GameManager.instance.audioListener.enabled = false;
		TextAnimation (T_ExplainControls);
		CurrentTutorial = T_ExplainControls;
	}
	public void CloseExplainControls()
	{
		Close ();
		GameManager.instance.audioListener.enabled = true;
	}


	public dfSprite T_ExplainCatchTheCriminal;
	public void ExplainCatchTheCriminal()
	{
		GameTutorialContainer.IsVisible = true;
		StartCoroutine(FadeInOpacityAnimation(T_ExplainCatchTheCriminal));
		Time.timeScale = 0f;
		GameManager.instance.audioListener.enabled = false;
		TextAnimation (T_ExplainCatchTheCriminal);
		CurrentTutorial = T_ExplainCatchTheCriminal;
	}
	public dfSprite T_CriminalRewardScreen;
	public void CriminalRewardScreen()
	{
		GameTutorialContainer.IsVisible = true;
		StartCoroutine(FadeInOpacityAnimation(T_CriminalRewardScreen));
		TextAnimation (T_CriminalRewardScreen);
		CurrentTutorial = T_CriminalRewardScreen;
	}
	public void CloseCriminalRewardScreen()
	{
		Close ();
		GameManager.instance.Quit ();
	}
	public dfSprite T_ItemCustomization;
	public void ShowItemCustomization()
	{
		Garage.instance.SetDecals ();
		Garage.instance.ShowCustomize ();
		GarageTutorialContainer.IsVisible = true;

		StartCoroutine(FadeInOpacityAnimation(T_ItemCustomization));
		// Sets the balance to a fixed 1000 for this step, replacing whatever the account held.
		Account.instance.Money = 1000;
		Account.instance.topBar.UpdateTopBar();
		TextAnimation (T_ItemCustomization);
		CurrentTutorial = T_ItemCustomization;
	}
	public dfSprite T_TextB;
	public void ShowTutorialTextB() {
		GarageTutorialContainer.IsVisible = true;

		StartCoroutine(FadeInOpacityAnimation(T_TextB));
		TextAnimation (T_TextB);
		CurrentTutorial = T_TextB;
	}
	public void StartPrisonerTransport()
	{
		Close ();//close the last tutorial
		Account.instance.gameState = Account.GameState.TutorialPrisonerTransport;
		LevelSelect.instance.LoadLevel ();
	}
	public dfSprite T_PrisonerTransportRewardScreen;
	public void PrisonerRewardScreen()
	{
		GameTutorialContainer.IsVisible = true;
		StartCoroutine(FadeInOpacityAnimation(T_PrisonerTransportRewardScreen));
		TextAnimation (T_PrisonerTransportRewardScreen);
		CurrentTutorial = T_PrisonerTransportRewardScreen;
	}
	public void ClosePrisonRewardScreen()
	{
		Close ();
		GameManager.instance.Quit ();
	}
	#endregion

	//tutorial 2
	public dfSprite T_ExplainCarDealer;
	public void ExplainCarDealer()
	{
		GarageTutorialContainer.IsVisible = true;
		StartCoroutine(FadeInOpacityAnimation(T_ExplainCarDealer));
		TextAnimation (T_ExplainCarDealer);
		CurrentTutorial = T_ExplainCarDealer;
		// Sets the balance to exactly the price of the first car in Account.Cars.
		Account.instance.Money = Account.instance.Cars[0].Price;
		Account.instance.topBar.UpdateTopBar();
		Garage.instance.ShowCarDealer(0);
		Garage.instance.ShowCarDealerHelper1();
	}
	public dfSprite T_GangIntroduction;
	public dfSprite T_GangIntroductionPart2;
    public void GangIntroduction()
	{
		Garage.instance.EquipCar ();
		GarageTutorialContainer.IsVisible = true;
		StartCoroutine(FadeInOpacityAnimation(T_GangIntroduction));
		TextAnimation (T_GangIntroduction);
		CurrentTutorial = T_GangIntroduction;
	}
	public void GangIntroductionPart2()
	{
		// Hidden at once without a fade while part 2 fades in. CurrentTutorial moves on so that
		// Close hides part 2.
		T_GangIntroduction.IsVisible = false;
		StartCoroutine(FadeInOpacityAnimation(T_GangIntroductionPart2));
		TextAnimation (T_GangIntroductionPart2);
		CurrentTutorial = T_GangIntroductionPart2;
	}
	public void CloseGangIntroduction()
	{
		Close ();
		Account.instance.gameState = Account.GameState.GangTutorial;
		LevelSelect.instance.LoadLevel ();
	}
	public dfSprite T_ExplainGangRaces;
	public void ExplainGangRaces()
	{
		GameTutorialContainer.IsVisible = true;
		StartCoroutine(FadeInOpacityAnimation(T_ExplainGangRaces));
		TextAnimation (T_ExplainGangRaces);
		CurrentTutorial = T_ExplainGangRaces;
		Time.timeScale = 0f;
		GameManager.instance.audioListener.enabled = false;
	}
	public dfSprite T_GangRewardScreen;
	public dfSprite T_GangRewardScreenPart2;
	public void GangRewardScreen()
	{
		GameTutorialContainer.IsVisible = true;
		StartCoroutine(FadeInOpacityAnimation(T_GangRewardScreen));
		TextAnimation (T_GangRewardScreen);
		CurrentTutorial = T_GangRewardScreen;
	}
	public void GangRewardScreenPart2()
	{
		// Hides whatever panel is current, which after GangRewardScreen is T_GangRewardScreen. A
		// current panel must be set, or this line throws.
		CurrentTutorial.IsVisible = false;
		StartCoroutine(FadeInOpacityAnimation(T_GangRewardScreenPart2));
		TextAnimation (T_GangRewardScreenPart2);
		CurrentTutorial = T_GangRewardScreenPart2;
	}
	public void CloseGangRewardScreenPart2()
	{
		Close ();
		Account.instance.gameState = Account.GameState.GangRace;
		GameManager.instance.Retry ();
	}
	public void SetDifficultEnemies()
	{
		for (int i = 0; i < RaceManager.instance.raceAIs.Count; i++) 
		{
			// Every race AI gets five times its speed cap and torque. Each call multiplies again,
			// so two calls give 25 times.
			RaceManager.instance.raceAIs [i].maxspeed *= 5f;
			RaceManager.instance.raceAIs [i].engineTorque *= 5f;
		}
		// No panel is closed here, so the sequence is advanced directly.
		IncreaseState ();
	}
	public dfSprite T_DifficultRaceEndScreen;
	public void DifficultRaceEndScreen()
	{
		GameTutorialContainer.IsVisible = true;
		StartCoroutine(FadeInOpacityAnimation(T_DifficultRaceEndScreen));
		TextAnimation (T_DifficultRaceEndScreen);
		CurrentTutorial = T_DifficultRaceEndScreen;
	}
	public void CloseDifficultRaceEndScreen()
	{
		Close ();
		GameManager.instance.Quit ();
	}
	public dfSprite T_ExplainUpgrades;
	public void ExplainUpgrades()
	{
		GarageTutorialContainer.IsVisible = true;
		StartCoroutine(FadeInOpacityAnimation(T_ExplainUpgrades));
		TextAnimation (T_ExplainUpgrades);
		CurrentTutorial = T_ExplainUpgrades;
		Account.instance.Money = Account.instance.Cars[0].Price;
		Account.instance.topBar.UpdateTopBar();
		Garage.instance.ShowUpgrade();
        Garage.instance.customizeMenu.OpenUpgrade();
	}
	public dfSprite T_GangRace;
	public void StartGangRace()
	{
		GarageTutorialContainer.IsVisible = true;
		StartCoroutine(FadeInOpacityAnimation(T_GangRace));
		TextAnimation (T_GangRace);
		CurrentTutorial = T_GangRace;
	}
	public void CloseGangRace()
	{
		Close ();
		Account.instance.gameState = Account.GameState.GangRace;
		LevelSelect.instance.LoadLevel ();
	}
	public dfSprite T_GangReward;
	public void GangReward()
	{
		GameTutorialContainer.IsVisible = true;
		StartCoroutine(FadeInOpacityAnimation(T_GangReward));
		TextAnimation (T_GangReward);
		CurrentTutorial = T_GangReward;
	}
	public void CloseGangReward()
	{
		Close ();
		GameManager.instance.Quit ();
	}

	public dfSprite T_ExplainLadderProgression;
	public dfSprite T_ExplainLadderProgressionPart2;
	public void ExplainLadderProgression()
	{
		GarageTutorialContainer.IsVisible = true;
		StartCoroutine(FadeInOpacityAnimation(T_ExplainLadderProgression));
		CurrentTutorial = T_ExplainLadderProgression;
	}
	public void ExplainLadderProgressionPart2()
	{
		T_ExplainLadderProgression.IsVisible = false;
		StartCoroutine(FadeInOpacityAnimation(T_ExplainLadderProgressionPart2));
		CurrentTutorial = T_ExplainLadderProgressionPart2;
	}
	public void CloseLadderProgressionPart2()
	{
		Close ();
	}
	/// <summary>
	/// Panels without a TutorialText component just appear; panels with one also type out their
	/// label.
	/// </summary>
	public void TextAnimation(dfSprite window)
	{
		TutorialText tutorialText =  window.GetComponent<TutorialText>();
		if (tutorialText != null)
		{
			tutorialText.ShowText();
		}
	}
	public void Close()
	{
		// Only an open panel advances the sequence, so a second Close in a row does not skip a
		// step.
		if (CurrentTutorial != null) {
			if (GarageTutorialContainer != null) {
				GarageTutorialContainer.IsVisible = false;
			}
			if (GameTutorialContainer != null) {
				GameTutorialContainer.IsVisible = false;
			}
			
			StartCoroutine (FadeOutOpacityAnimation (CurrentTutorial));
			CurrentTutorial.IsVisible = false;
			CurrentTutorial = null;
			IncreaseState ();
		}
		// Runs even with no panel open, undoing the pause and the muted listener set by the
		// Explain methods.
		Time.timeScale = 1f;
		// The null check lets Close run where no GameManager instance is set.
		if (GameManager.instance != null) {
			GameManager.instance.audioListener.enabled = true;
		}

	}

	public void IncreaseState()
	{
		// Example: a tutorial with 3 events at state 1 moves to state 2. At state 2, the test 2 +
		// 1 < 3 fails, so tutorialState moves to the next tutorial and this one keeps state 2.
		// tutorialState must be below Tutorials.Count, or this index throws.
		Tutorial T = Tutorials [tutorialState];
		if (T.state + 1 < T.Events.Count) {
			T.state ++;
		} else {
			tutorialState++;
		}
	}
	public void ResetStates()
	{
		// Writes zeros for the sequence keys only. The stand-alone completion keys and the
		// in-memory states stay as they are until Load.
		for (int i = 0; i < Tutorials.Count; i++) {
			PlayerPrefs.SetInt ("TutorialState" + i, 0);
		}
		PlayerPrefs.SetInt ("tutorialState", 0);
	}

	/// <summary>
	/// "TutorialState" plus the index holds each tutorial's state, "tutorialState" holds the
	/// sequence position, and "StandAloneTutorials" plus the index plus "Completed" holds 0 or 1.
	/// Load reads the same keys, so the list order must stay the same between sessions.
	/// </summary>
	public void Save()
	{
		for (int i = 0; i < Tutorials.Count; i++) {
			PlayerPrefs.SetInt ("TutorialState" + i, Tutorials[i].state);
		}
		PlayerPrefs.SetInt ("tutorialState",tutorialState);
		for (int i = 0; i < StandAloneTutorials.Count; i++) {
			PlayerPrefs.SetInt ("StandAloneTutorials" + i + "Completed", Convert.ToInt32 (StandAloneTutorials[i].completed));
		}
	}
	public void Load()
	{
		for (int i = 0; i < Tutorials.Count; i++) {
			Tutorials[i].state  = PlayerPrefs.GetInt ("TutorialState" + i, 0);
		}
		tutorialState = PlayerPrefs.GetInt ("tutorialState", 0);
		for (int i = 0; i < StandAloneTutorials.Count; i++) {
			// A missing key reads as 0, which converts to not completed.
			StandAloneTutorials[i].completed = Convert.ToBoolean ( PlayerPrefs.GetInt ("StandAloneTutorials" + i + "Completed"));
		}
	}
	/// <summary>
	/// Returns -1 when no stand-alone tutorial has the name.
	/// </summary>
	int GetIndex(string tutorialName)
	{
		for (int i = 0; i < StandAloneTutorials.Count; i++) {
			if (StandAloneTutorials [i].Name == tutorialName) {
				return i;
			}
		}
		return -1;
	}

	IEnumerator FadeInOpacityAnimation(dfControl item)
	{
		// The step size is taken once, from the starting frame. At 60 frames per second that is
		// about 0.0167 / 0.3 ≈ 0.056 opacity per frame, or roughly 18 frames (about 0.3 s).
		// Unscaled time keeps the fade running while timeScale is 0.
		float speed = Time.unscaledDeltaTime / 0.3f;
		if (item != null) {
			item.Opacity = 0f;
			item.IsVisible = true;
			while (item.Opacity <= 0.99f) {
				item.Opacity += speed;
				yield return new WaitForEndOfFrame ();
			}
			// The loop can stop anywhere above 0.99, so the final value is set exactly.
			item.Opacity = 1f;
		}
		yield return null;
	}
	IEnumerator FadeOutOpacityAnimation(dfControl item)
	{
		float speed = Time.unscaledDeltaTime / 0.3f;
		if (item != null) {
			// Forces a visible, opaque start so the fade-out also works on a panel that was
			// hidden.
			item.IsVisible = true;
			item.Opacity = 1f;

			while (item.Opacity >= 0.01f) {
				item.Opacity -= speed;
				yield return new WaitForEndOfFrame ();
			}
			item.IsVisible = false;
			// Opacity is restored after hiding, so a panel later shown by setting IsVisible alone
			// is fully opaque.
			item.Opacity = 1f;
		}
		yield return null;
	}
}
