/*
 * Drives the tutorials across the Title, Garage and World scenes. Progress is seeded in
 * PlayerPrefs, the named handlers are tapped, and the tests check which panels show, whether time
 * and audio are paused, and what progress is written back. Seed and StartWithSteps share one
 * convention: "tutorialState" holds the current tutorial index and "TutorialState" plus that index
 * holds its step. Covered are the intro, the gang tutorial race, the car dealer steps, one-time
 * tips, the timing of the text reveal, and events appended to a tutorial at run time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests : GameTest
{
	/// <summary>
	/// The manager is looked up on every access, so after a scene load it returns the new scene's
	/// manager rather than a stale one.
	/// </summary>
	static TutorialManager Tutorials { get { return Find<TutorialManager>(); } }

	/// <summary>
	/// For example, Seed(2, 1) writes tutorialState = 2 and TutorialState2 = 1.
	/// </summary>
	static void Seed(int tutorial, int step)
	{
		PlayerPrefs.SetInt("tutorialState", tutorial);
		PlayerPrefs.SetInt("TutorialState" + tutorial, step);
	}

	[Fact]
	public void OnAFreshSaveTheIntroShowsAndClosingItStartsTheTutorialRace()
	{
		// Each pair holds the close handler to tap and the expected GameState and race type name.
		// Both handlers must move progress to tutorial 1 but start different races.
		foreach (string[] close in new[] { new[] { "CloseIntro", "GangTutorial" }, new[] { "CloseTutorialTextA", "TutorialCatchTheCriminal" } })
		{
			// This is reset on each pass because the first pass leaves it at 1.
			PlayerPrefs.SetInt("tutorialState", 0);
			Load("Title");
			Run(0.5f);
			Assert.True(Shown(Tutorials.T_TextA));
			Tap("TutorialManager." + close[0]);
			Assert.Equal(1, PlayerPrefs.GetInt("tutorialState"));
			// GameState is stored as an int, so it is cast back to the enum and compared by name
			// with the expected string.
			Assert.Equal(close[1], ((Account.GameState)PlayerPrefs.GetInt("GameState")).ToString());
			Run(0.1f);
			Assert.Equal("World", Application.loadedLevelName);
			Assert.Equal(close[1], RaceManager.instance.currentRace.raceType.ToString());
		}
	}

	[Fact]
	public void AFirstGarageStartShowsTheIntroInsteadOfPopUpsAndItsCloseStartsTheGangTutorial()
	{
		// With nothing seeded, the intro must take the place of the daily reward and special
		// offers screens.
		Load("Garage");
		Run(1);
		Garage garage = Find<Garage>();
		Assert.True(Shown(Tutorials.GarageTutorialContainer));
		Assert.True(Shown(Tutorials.T_TextA));
		Assert.False(garage.DailyRewardScreen.IsVisible);
		Assert.False(garage.SpecialOffers.IsVisible);
		Tap("TutorialManager.CloseGarageIntro");
		Assert.Equal(1, PlayerPrefs.GetInt("tutorialState"));
		Run(0.1f);
		Assert.Equal(RaceManager.RaceType.GangTutorial, RaceManager.instance.currentRace.raceType);
	}

	[Fact]
	public void TheGangTutorialRacePausesForItsPanelsAndEndsOnTheRewardScreen()
	{
		// Gang tutorial (index 1) at its first step; the GameState below makes World start that
		// tutorial race.
		Seed(1, 0);
		PlayerPrefs.SetInt("GameState", (int)Account.GameState.GangTutorial);
		Load("World");
		Run(1);
		TutorialManager tutorials = Tutorials;
		Assert.True(Shown(tutorials.T_ExplainControlsNew));
		// While a panel is up, time stands still and the audio listener is off. Closing the second
		// panel restores both.
		Assert.Equal(0, Time.timeScale);
		Assert.False(GameManager.instance.audioListener.enabled);
		Tap("TutorialManager.ExplainGangTutorialNew");
		Run(1);
		Assert.False(Shown(tutorials.T_ExplainControlsNew));
		Assert.True(Shown(tutorials.T_GangTutorialNew));
		Tap("TutorialManager.CloseGangTutorialNew");
		Assert.Equal(1, Time.timeScale);
		Assert.True(GameManager.instance.audioListener.enabled);
		// Closing the gang panel moves that tutorial to step 1.
		Assert.Equal(1, tutorials.Tutorials[1].state);
		// Eight seconds without throttle show neither panel; the reward screen appears only after
		// throttle and a longer run.
		Run(8);
		Assert.False(Shown(tutorials.T_GangTutorialNew));
		Assert.False(Shown(tutorials.T_GangRewardScreenNew));
		Tap("InterfaceManager.ThrottlePressed");
		Run(20);
		Assert.True(Shown(tutorials.T_GangRewardScreenNew));
		Tap("TutorialManager.CloseGangRewardScreenNew");
		Run(1);
		Assert.Equal("Garage", Application.loadedLevelName);
		// Closing the reward screen returns to Garage and makes tutorial 2 current.
		Assert.Equal(2, PlayerPrefs.GetInt("tutorialState"));
	}

	[Fact]
	public void TheCarDealerTutorialGuidesThePlayerToTheFirstCar()
	{
		// Car dealer tutorial at its first step, with diamonds enough for the diamond purchase
		// below.
		Seed(2, 0);
		PlayerPrefs.SetInt("Diamonds", 50);
		Load("Garage");
		Run(1);
		TutorialManager tutorials = Tutorials;
		Garage garage = Find<Garage>();
		Assert.True(Shown(tutorials.T_ExplainCarDealer));
		// At this step the money is exactly the first car's price.
		Assert.Equal(Account.instance.Cars[0].Price, Account.instance.Money);
		Assert.True(Shown(garage.CarDealerMenu));
		Assert.Equal(Scenes.CarNames[0], garage.VehicleName.Text);
		Assert.True(garage.TopBarInactive.IsVisible && garage.CarDealerInactive1.IsVisible);
		// Back does not leave the dealer menu while this tutorial runs.
		Tap("Garage.Back");
		Run(1);
		Assert.True(Shown(garage.CarDealerMenu));

		Tap("TutorialManager.Close");
		Tap("Garage.BuyCarWithDiamonds");
		Run(1);
		Assert.True(Account.instance.Cars[0].Unlocked);
		Assert.Equal(0, Account.instance.CurrentCar);
		Assert.True(Shown(tutorials.T_GangIntroduction));
		// Overlay 1 gave way to 2 on the unlock, and 2 to 3 on equipping.
		Assert.False(garage.CarDealerInactive1.IsVisible || garage.CarDealerInactive2.IsVisible || garage.TabBarInactive.IsVisible);
		Assert.True(garage.CarDealerInactive3.IsVisible && garage.TabBarInactive2.IsVisible);
		Tap("TutorialManager.GangIntroductionPart2");
		Run(1);
		Assert.False(Shown(tutorials.T_GangIntroduction));
		Assert.True(Shown(tutorials.T_GangIntroductionPart2));
		// The play tab clears every remaining inactive overlay, the navigator's included.
		Tap("Garage.PressPlayTab");
		Assert.False(garage.TopBarInactive.IsVisible || garage.CarDealerInactive3.IsVisible || garage.TabBarInactive2.IsVisible || garage.NavigatorInactive.IsVisible);
		Tap("TutorialManager.CloseGangIntroduction");
		Run(0.1f);
		Assert.Equal(RaceManager.RaceType.GangTutorial, RaceManager.instance.currentRace.raceType);

		// A garage start in the second step opens level select on the ladder explanation.
		Seed(2, 1);
		Load("Garage");
		Run(1);
		Assert.True(Shown(LevelSelect.instance.LevelSelectUI));
		Assert.True(Shown(Tutorials.T_ExplainLadderProgression));
	}

	[Fact]
	public void EachTipShowsOnceAndStaysDoneAfterARestart()
	{
		// The three one-time flags are reset so that each tip shows once in the first pass.
		Veteran();
		for (int i = 0; i < 3; i++)
			PlayerPrefs.SetInt("StandAloneTutorials" + i + "Completed", 0);
		// Each row holds the tap that opens a screen, the panel's field name for Control, and the
		// handler that closes it.
		string[][] tips = {
			new[] { "Garage.OpenUpgrade", "T_ExplainUpgradesNew", "CloseExplainUpgradesNew" },
			new[] { "Garage.OpenCustomize", "T_ExplainCustomizeNew", "CloseExplainCustomizeNew" },
			new[] { "Garage.PlayGame", "T_ExplainLevelSelectNew", "CloseExplainLevelSelectNew" }
		};
		Load("Garage");
		Run(1);
		for (int i = 0; i < 3; i++)
		{
			Tap(tips[i][0]);
			Run(1);
			Assert.True(Shown(Control(tips[i][1])));
			// The level-select tip closes from its second part.
			if (i == 2)
			{
				Tap("TutorialManager.ExplainLevelSelectNew2");
				Run(1);
			}
			Tap("TutorialManager." + tips[i][2]);
			Run(1);
			Assert.False(Shown(Control(tips[i][1])));
			// The second level-select part must also be gone after every close, not only for the
			// third tip.
			Assert.False(Shown(Tutorials.T_ExplainLevelSelectNew2));
			Assert.Equal(1, PlayerPrefs.GetInt("StandAloneTutorials" + i + "Completed"));
		}
		// After reloading, the flags saved as 1 must keep every tip hidden.
		Load("Garage");
		Run(1);
		foreach (string[] tip in tips)
		{
			Tap(tip[0]);
			Run(1);
			Assert.False(Shown(Control(tip[1])));
		}
	}

	[Fact]
	public void TutorialTextIsRevealedOneCharacterAtATime()
	{
		Veteran();
		Load("Title");
		TutorialManager tutorials = Tutorials;
		dfLabel text = tutorials.T_CriminalRewardScreen.GetComponent<TutorialText>().TextToShow;
		string full = text.Text;
		Assert.Equal("Well done. Here is your reward.", full);
		// A 5 ms frame gives finer timing than the 1/30 s default. The finally block restores that
		// default even if an assertion fails.
		EngineHost.frameTime = 0.005f;
		try
		{
			tutorials.TextAnimation(tutorials.T_CriminalRewardScreen);
			// The first character appears at once, before any frame runs.
			Assert.Equal("W", text.Text);
			List<float> shownAt = new List<float> { Time.time };
			while (text.Text.Length < full.Length)
			{
				int before = text.Text.Length;
				EngineHost.Frame();
				Assert.StartsWith(text.Text, full);
				// Several characters can appear in one frame; each is recorded with that frame's
				// time.
				for (int i = before; i < text.Text.Length; i++)
					shownAt.Add(Time.time);
			}
			// Each character waits 0.03 s after the one before, 0.21 s after a period, none after a space.
			for (int i = 1; i < full.Length; i++)
			{
				float wait = full[i - 1] == ' ' ? 0 : full[i - 1] == '.' ? 0.21f : 0.03f;
				// A character shows on the first frame after its wait ends, so the upper bound
				// adds one frame. After a period this allows 0.209 to 0.216 s.
				Assert.InRange(shownAt[i] - shownAt[i - 1], wait - 0.001f, wait + EngineHost.frameTime + 0.001f);
			}
		}
		finally
		{
			EngineHost.frameTime = 1f / 30f;
		}
	}

	/// <summary>
	/// Builds the scene with the gang tutorial at its third step and the given steps added from
	/// there, then starts it.
	/// </summary>
	static TutorialManager StartWithSteps(string scene, params string[] triggerAndTarget)
	{
		// Gang tutorial (index 1) at step 2, its third.
		Seed(1, 2);
		// Loading directly and running only afterwards lets the events below be appended before
		// the manager first runs.
		EngineHost.LoadScene(scene);
		// Arguments are read in pairs, trigger then target, so an odd count indexes past the end.
		for (int i = 0; i < triggerAndTarget.Length; i += 2)
			Tutorials.Tutorials[1].Events.Add(new TutorialManager.Tutorial.Event { TriggerMethod = triggerAndTarget[i], TargetMethod = triggerAndTarget[i + 1] });
		Run(1);
		return Tutorials;
	}

	[Fact]
	public void TheOtherStepsDoWhatTheirEventsName()
	{
		// In the race: a panel that pauses it, then harder rivals.
		PlayerPrefs.SetInt("GameState", (int)Account.GameState.GangRace);
		// CheckTutorialAtStart fires on start and shows the panel; the custom "Harder" trigger is
		// fired by hand below.
		TutorialManager tutorials = StartWithSteps("World", "CheckTutorialAtStart", "ExplainGangRaces", "Harder", "SetDifficultEnemies");
		Assert.True(Shown(tutorials.T_ExplainGangRaces));
		Assert.Equal(0, Time.timeScale);
		// The paused race's panel still reveals its whole text.
		Run(1.5f);
		Assert.Equal("Finish first to beat the gang.", tutorials.T_ExplainGangRaces.GetComponent<TutorialText>().TextToShow.Text);
		Assert.False(GameManager.instance.audioListener.enabled);
		Tap("TutorialManager.Close");
		Assert.Equal(1, Time.timeScale);
		// Speeds are captured before "Harder", so each can be checked against five times itself;
		// for example, 20 becomes 100.
		float[] speeds = RaceManager.instance.raceAIs.Select(ai => ai.maxspeed).ToArray();
		Assert.NotEmpty(speeds);
		Assert.True(tutorials.CheckTutorial("Harder"));
		Run(0.1f);
		Assert.Equal(speeds.Select(s => s * 5), RaceManager.instance.raceAIs.Select(ai => ai.maxspeed));
		// It was the last step, so the next tutorial is current.
		Assert.Equal(2, tutorials.tutorialState);

		// In the garage: a panel that sets the money and opens customizing, then a level load.
		Veteran();
		// startGarage fires on load and shows the customization panel; "Transport" then starts the
		// prisoner transport.
		tutorials = StartWithSteps("Garage", "startGarage", "ShowItemCustomization", "Transport", "StartPrisonerTransport");
		Assert.True(Shown(tutorials.T_ItemCustomization));
		Assert.Equal(1000, Account.instance.Money);
		// The top bar uses the same period grouping as the credits display, so 1000 reads "1.000".
		Assert.Equal("1.000", Account.instance.topBar.Credits.Text);
		Assert.True(Shown(Find<Garage>().CustomizeMenuScreen));
		Tap("TutorialManager.Close");
		Assert.True(tutorials.CheckTutorial("Transport"));
		// One frame: the World is loaded but not started, as its tutorials lack the added steps.
		EngineHost.Frame();
		Assert.Equal("World", Application.loadedLevelName);
		Assert.Equal(Account.GameState.TutorialPrisonerTransport, (Account.GameState)PlayerPrefs.GetInt("GameState"));
	}
}
