/*
 * Plays races in the World scene as a veteran, whose profile the constructor sets for each test.
 * Race saves a mode under GameState, loads World and runs it, by default 3.5 seconds, past the
 * start. The static properties give short access to the HUD, race manager, player transform and
 * finish line. MoveTo teleports a car and then runs a tenth of a second so triggers and the HUD
 * catch up. The tests cover opponent speeds and the countdown, the car's setup, the route and its
 * block window, controls, nitro, traffic, takedowns, finishes and failures, end-screen rewards and
 * experience, continue, retry, pause, shop pop-ups and sharing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// The race jobs of the World scene, played by a veteran in the mode saved in the garage.
/// </summary>
public class RaceTests : GameTest
{
	public RaceTests() { Veteran(); }

	/// <summary>
	/// Loads the World in that mode and runs it; 3.5 seconds take it past the fly-past.
	/// </summary>
	static GameManager Race(Account.GameState mode, float seconds = 3.5f)
	{
		// The mode is saved as an int before the load, so World starts in it; seconds of 0 leave
		// the race in its warm-up for tests that check the countdown.
		PlayerPrefs.SetInt("GameState", (int)mode);
		Load("World");
		if (seconds > 0)
			Run(seconds);
		return GameManager.instance;
	}

	/// <summary>
	/// These read the scene singletons on each call, so they follow a reloaded World.
	/// </summary>
	static InterfaceManager Hud { get { return InterfaceManager.instance; } }
	static RaceManager Races { get { return RaceManager.instance; } }
	static Transform Player { get { return GameManager.instance.Player.transform; } }
	/// <summary>
	/// The finish is the BrakeZone child of the finish block, not the block itself; the route test
	/// shows it lies 60 short of the block along z.
	/// </summary>
	static Vector3 Finish { get { return Races.currentRace.FinishBlock.transform.FindChild("BrakeZone").position; } }

	/// <summary>
	/// Removes the [color ...] and [/color] tags the HUD wraps around values, so "Level: [color
	/// #ffcc00]4[/color]" becomes "Level: 4".
	/// </summary>
	static string Plain(string text) { return Regex.Replace(text, @"\[/?color[^\]]*\]", string.Empty); }

	/// <summary>
	/// Reads the track percentage from text such as "57 %" by dropping the tags and the " %"
	/// suffix; int.Parse throws if anything else is left.
	/// </summary>
	static int Percent() { return int.Parse(Plain(Hud.PercentageOfTrack.Text).Replace(" %", string.Empty)); }

	static void MoveTo(Component car, Vector3 position)
	{
		car.transform.position = position;
		// The tenth of a second lets physics and the HUD see the new position before the asserts.
		Run(0.1f);
	}

	// Away from the gang cars at the start, which are slower, so none is rammed.
	static void AheadOfTheGang() { MoveTo(Player, Player.position + Vector3.forward * 40); }

	// Puts the AI car just ahead of the player's, which rams it.
	static void Ram(RRCCSmartAI ai) { MoveTo(ai, Player.position + Player.forward * 3); }

	/// <summary>
	/// Returns every RRCCSmartAI in the scene, whether race opponent or spawned traffic.
	/// </summary>
	static RRCCSmartAI[] Traffic() { return (RRCCSmartAI[])Object.FindObjectsOfType(typeof(RRCCSmartAI)); }

	// A takedown race won by ramming the criminal at once, up to the end screen.
	static GameManager WinByTakedown()
	{
		GameManager game = Race(Account.GameState.TakedownRace);
		Ram(Races.raceAIs[0]);
		// Four seconds carry the won race on to its end screen.
		Run(4);
		return game;
	}

	/// <summary>
	/// Each row gives the mode, its opponent count, the opponents' max speed as a factor of the
	/// player's, the timer text one second after the start or null when there is no timer, and
	/// whether the track percentage shows.
	/// </summary>
	[Theory]
	[InlineData(Account.GameState.TakedownRace, 1, 0.6 * 1.04, "0:43", false)]
	[InlineData(Account.GameState.MarkedMan, 0, 0, "1:06", true)]
	[InlineData(Account.GameState.GangTutorial, 3, 0.5, null, true)]
	[InlineData(Account.GameState.GangRace, 3, 1.04 + 3 * 0.04 / 8, null, true)]
	[InlineData(Account.GameState.BossRace, 1, 1.04, null, true)]
	[InlineData(Account.GameState.TutorialCatchTheCriminal, 1, 0.4 * 1.04, "14:58", false)]
	[InlineData(Account.GameState.TutorialPrisonerTransport, 0, 0, "14:58", true)]
	public void ARaceStartsInTheSavedModeAfterTheFlyPast(Account.GameState mode, int opponents, double speed, string timer, bool percentage)
	{
		PlayerPrefs.SetInt("Fuel", 5);
		GameManager game = Race(mode, 0);
		Assert.Equal((int)mode, (int)Races.currentRace.raceType);
		// Level select or a retry pays the fuel, not the start.
		Assert.Equal(5, Account.instance.Fuel);
		// Opponents' speeds are shares of the player's, raised by the career level 1 of 25.
		Assert.Equal(opponents, Races.raceAIs.Count);
		foreach (RRCCSmartAI ai in Races.raceAIs)
			Assert.Equal(game.playerController.maxspeed * speed, ai.maxspeed, 2);

		// During the warm-up the start animation camera stands in for the car camera, the
		// countdown's three shows and the HUD stays hidden behind the fade.
		Assert.True(Races.RaceWarmup);
		Assert.True(Races.StartAnimationCamera.gameObject.activeSelf);
		Assert.False(game.carCamera.gameObject.activeSelf);
		Assert.True(Races.ThreeText.activeSelf);
		Assert.True(Hud.Fade.IsVisible);
		Assert.False(Hud.Interface.IsVisible);
		// The 3.5 seconds pass the countdown: GO shows, the car camera takes over, and the HUD
		// shows only the bars the mode uses.
		Run(3.5f);
		Assert.True(Races.RaceStarted);
		Assert.True(Races.GoText.activeSelf);
		Assert.True(game.carCamera.gameObject.activeSelf);
		Assert.False(Hud.Fade.IsVisible);
		Assert.True(Hud.Interface.IsVisible);
		Assert.Equal(percentage, Hud.PercentageOfTrack.IsVisible);
		Assert.Equal(timer != null, Hud.TimeBar.IsVisible);
		// startTimer is on exactly when the mode has a timer.
		Assert.Equal(timer != null, game.startTimer);
		// The timer is read one second after the start, for example 0:43 in a takedown race.
		Run(1);
		if (timer != null)
			Assert.Equal(timer, Hud.Timer.Text);
	}

	[Fact]
	public void TheCarIsTheCurrentCarWithItsUpgradesPartsColourAndBoosts()
	{
		// Every upgrade, part and colour is saved under car 1's name before World loads; the brake
		// and nitro upgrades are saved as floats and the others as ints.
		string car = Scenes.CarNames[1];
		PlayerPrefs.SetInt("CurrentCar", 1);
		PlayerPrefs.SetInt(car + "Unlocked", 1);
		PlayerPrefs.SetInt(car + "PowerUpgrade", 2);
		PlayerPrefs.SetInt(car + "TorqueUpgrade", 5);
		PlayerPrefs.SetFloat(car + "BrakeUpgrade", 1);
		PlayerPrefs.SetInt(car + "HealthUpgrade", 3);
		PlayerPrefs.SetFloat(car + "NitroUpgrade", 4);
		PlayerPrefs.SetInt(car + "Wheel", 2);
		PlayerPrefs.SetInt(car + "Spoiler", 1);
		PlayerPrefs.SetInt(car + "CarColor", 2);
		PlayerPrefs.SetInt("OneTimePurchases0Bought", 1);
		PlayerPrefs.SetInt("OneTimePurchases1Bought", 1);
		GameManager game = Race(Account.GameState.GangRace, 0);
		// The player object is a clone of the car's race prefab.
		Assert.Equal(car + " Race(Clone)", game.Player.name);
		Assert.Equal(150, game.playerController.maxspeed, 3);
		Assert.Equal(4600, game.playerController.engineTorque, 3);
		Assert.Equal(2520, game.playerController.brake, 3);
		Assert.Equal(5.2, game.carHealth.health, 3);
		// The bought tank doubles 7 + 4 × 0.6 and fills it; the bought refill doubles the rate.
		Assert.Equal(18.8, game.maxNitro, 3);
		Assert.Equal(18.8, game.CurrentCar.Nitro, 3);
		// The bought refill makes the nitro fill rate twice the burn rate.
		Assert.Equal(2 * game.CurrentCar.NitroBurnRate, game.CurrentCar.NitroFillRate, 5);
		// Building the race car clears both bought flags, so each purchase serves a single race.
		Assert.Equal(0, PlayerPrefs.GetInt("OneTimePurchases0Bought") + PlayerPrefs.GetInt("OneTimePurchases1Bought"));
		CarCustomize parts = game.Player.GetComponent<CarCustomize>();
		// Wheel 2 and spoiler 1 are the only ones active; with no neon saved, the first neon is
		// on.
		Assert.Equal(new[] { false, false, true }, parts.Wheels.Select(w => w.activeSelf));
		Assert.Equal(new[] { false, true }, parts.Spoilers.Select(s => s.activeSelf));
		Assert.Equal(new[] { true, false }, parts.Neons.Select(n => n.activeSelf));
		// Colour 2 is the account's texture, set as the material's detail albedo map.
		Assert.Same(Account.instance.Colors[2], game.CurrentCar.MenuMaterial.GetTexture("_DetailAlbedoMap"));
	}

	[Fact]
	public void TheRouteRunsLevelPlusTwoBlocksToAFinishFacingTheRoad()
	{
		// Timed level 3 gives a route of 3 + 2 = 5 blocks, so the finish lands on start + 5, and
		// the race allows 75 seconds.
		PlayerPrefs.SetInt("LevelTimed", 3);
		Race(Account.GameState.TakedownRace, 0);
		Race race = Races.currentRace;
		int start = race.startPoint.thisBlock.index;
		Assert.True(race.startPoint.thisBlock.canBeStart);
		Assert.Equal(start + 5, race.finishBlockIndex);
		Assert.Equal(race.Blocks[start + 5].transform.position, race.FinishBlock.transform.position);
		Assert.True(race.FinishBlock.transform.FindChild("BrakeZone").GetComponent<BrakeZone>().isFinish);
		// The line lies on the side of the incoming road.
		Assert.Equal(race.Blocks[start + 5].transform.position.z - 60, Finish.z, 3);
		Assert.Equal(75, race.timeToComplete);
		// The player spawns within 0.5 of the start block's spawn point.
		Assert.True(Vector3.Distance(race.startPoint.thisBlock.playerSpawn.position, Player.position) < 0.5f);

		// Blocks that can't hold the finish pass it on to the next one: start + 5 is 5 to 7.
		EngineHost.LoadScene("World");
		foreach (BlockObject block in Object.FindObjectOfType<Race>().Blocks)
			block.thisBlock.cantBeFinish = block.thisBlock.index >= 5 && block.thisBlock.index <= 7;
		EngineHost.Frame();
		Assert.Equal(8, Races.currentRace.finishBlockIndex);
		Assert.Equal(Races.currentRace.Blocks[8].transform.position, Races.currentRace.FinishBlock.transform.position);
	}

	[Fact]
	public void ThrottleAndNitroHeldInTheCountdownApplyWhenTheRaceStarts()
	{
		GameManager game = Race(Account.GameState.GangTutorial, 0);
		// Pressed during the countdown, throttle and nitro are held but not applied, so gas input
		// stays 0 and nitro stays off.
		Tap("InterfaceManager.ThrottlePressed");
		Tap("InterfaceManager.NitroPressed");
		Assert.Equal(0, Hud.GasInput);
		Assert.False(game.doNitro);
		Run(3.5f);
		// After the countdown both held inputs take effect without a new press.
		Assert.Equal(1, Hud.GasInput);
		Assert.True(game.doNitro);
	}

	[Fact]
	public void TheButtonsDriveTheCar()
	{
		GameManager game = Race(Account.GameState.GangTutorial);
		RCCCarControllerV2 car = game.playerController;
		AheadOfTheGang();
		Tap("InterfaceManager.ThrottlePressed");
		Run(2);
		float speed = car.Speed;
		Assert.True(speed > 20);
		// The speed label shows the controller's speed to within 1.
		Assert.InRange(float.Parse(Hud.Speed.Text), speed - 1, speed + 1);
		Tap("InterfaceManager.RightPressed");
		// The arrow buttons steer at half lock, +0.5 right and -0.5 left.
		Assert.Equal(0.5f, car.steerInput);
		Tap("InterfaceManager.RightReleased");
		Tap("InterfaceManager.LeftPressed");
		Assert.Equal(-0.5f, car.steerInput);
		Tap("InterfaceManager.LeftReleased");
		speed = car.Speed;
		// Braking for a second must cut the speed by more than 5; the handbrake must do so even
		// with the throttle held.
		Tap("InterfaceManager.BrakePressed");
		Run(1);
		Assert.True(car.Speed < speed - 5);
		Tap("InterfaceManager.BrakeReleased");
		Tap("InterfaceManager.ThrottlePressed");
		Tap("InterfaceManager.HandbrakePressed");
		speed = car.Speed;
		Run(1);
		Assert.True(car.Speed < speed - 5);
	}

	[Fact]
	public void TiltSteersWhenControlsAreSwitchedToTilt()
	{
		// UseControls 0 selects tilt, so the tilt panel shows and the arrow buttons hide.
		PlayerPrefs.SetInt("UseControls", 0);
		GameManager game = Race(Account.GameState.GangTutorial);
		Assert.True(Hud.TiltControls.IsVisible);
		Assert.False(Hud.ArrowControls.IsVisible);
		AheadOfTheGang();
		Tap("InterfaceManager.ThrottlePressed");
		Run(2);
		// A tilt of 0.3 gives a steer input of 0.6, twice the tilt.
		Program.Input("tilt 0.3");
		Assert.Equal(0.6, game.playerController.steerInput, 3);
	}

	[Fact]
	public void UnstuckLiftsTheCarUprightAndStopsIt()
	{
		GameManager game = Race(Account.GameState.GangTutorial);
		// Pausing first shows that Unstuck also resumes: the pause screen hides and the time scale
		// returns to 1.
		Tap("InterfaceManager.OpenPause");
		// The car is rolled 90 degrees on z and set moving and spinning; Unstuck lifts it by 1.5,
		// keeps the 30-degree heading, zeroes the roll and stops both velocities.
		Player.eulerAngles = new Vector3(0, 30, 90);
		game.playerRigidbody.velocity = new Vector3(3, 0, 3);
		game.playerRigidbody.angularVelocity = new Vector3(0, 0, 2);
		float height = Player.position.y;
		Tap("InterfaceManager.Unstuck");
		Assert.Equal(height + 1.5, Player.position.y, 3);
		Assert.Equal(30, Player.eulerAngles.y, 2);
		Assert.Equal(0, Mathf.DeltaAngle(0, Player.eulerAngles.z), 2);
		Assert.Equal(Vector3.zero, game.playerRigidbody.velocity);
		Assert.Equal(Vector3.zero, game.playerRigidbody.angularVelocity);
		Assert.False(Hud.PauseScreen.IsVisible);
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void NitroNeedsMoreThanTenBurnsInTheTankAndPushesWhileHeld()
	{
		GameManager game = Race(Account.GameState.GangTutorial);
		Account.Car car = game.CurrentCar;
		AheadOfTheGang();
		// Exactly ten burns in the tank is not enough, so nitro stays off; a full tank then turns
		// it on.
		car.Nitro = car.NitroBurnRate * 10;
		Tap("InterfaceManager.NitroPressed");
		Assert.False(game.doNitro);
		Tap("InterfaceManager.NitroReleased");
		car.Nitro = game.maxNitro;
		Tap("InterfaceManager.NitroPressed");
		Run(0.5f);
		Assert.True(game.doNitro);
		Assert.True(game.carHealth.Nitro.activeSelf);
		Assert.True(game.playerController.Speed > 50);
		// After half a second more than 1 has burned, and the arrow's fill follows the tank's
		// share, Nitro / maxNitro.
		Assert.True(car.Nitro < game.maxNitro - 1);
		Assert.Equal(car.Nitro / game.maxNitro, Hud.NitroArrow.FillAmount, 2);
		Tap("InterfaceManager.NitroReleased");
		Assert.False(game.doNitro);
		Assert.False(game.carHealth.Nitro.activeSelf);
		float left = car.Nitro;
		Run(1);
		// Once nitro is released, the tank refills over the next second.
		Assert.True(car.Nitro > left);
	}

	[Fact]
	public void TheHudShowsProgressPlacementAndTheWrongWay()
	{
		Race(Account.GameState.GangTutorial);
		// The start block's first AI waypoint serves as the start line.
		Vector3 startLine = Races.currentRace.startPoint.thisBlock.AIWaypoints[0].position;
		Tap("InterfaceManager.ThrottlePressed");
		Run(2);
		int progress = Percent();
		MoveTo(Player, Player.position + Vector3.forward * 60);
		// Moving 60 ahead of the gang puts the player first of four.
		Assert.Equal("1/4", Plain(Hud.Placement.Text));
		int ahead = Percent();
		Assert.True(ahead > progress);
		// Back on the start line: last, but the track percentage stays.
		MoveTo(Player, startLine);
		Assert.Equal("4/4", Plain(Hud.Placement.Text));
		Assert.Equal(ahead, Percent());
		// Turned round far from the next waypoint, then round again.
		Player.eulerAngles = new Vector3(0, 180, 0);
		MoveTo(Player, startLine - Vector3.forward * 150);
		Assert.True(Hud.WrongWay.IsVisible);
		Player.eulerAngles = Vector3.zero;
		// Turning back and running 0.2 seconds clears the warning.
		Run(0.2f);
		Assert.False(Hud.WrongWay.IsVisible);
	}

	[Fact]
	public void TheBlockWindowFollowsTheCarAndReturnsLeftNPCsToThePool()
	{
		Race(Account.GameState.GangTutorial);
		List<BlockObject> blocks = Races.currentRace.Blocks;
		// Only blocks near the player are active: at the start, start + 3 is off; two blocks in,
		// start to start + 4 are on; four blocks in, the first two are off and start + 6 is on.
		int start = Races.currentRace.startPoint.thisBlock.index;
		NPC parked = blocks[start].thisBlock.NPCs[0];
		Assert.False(blocks[start + 3].gameObject.activeSelf);
		MoveTo(Player, blocks[start + 2].transform.position);
		Assert.True(blocks[start + 4].gameObject.activeSelf);
		Assert.True(blocks[start].gameObject.activeSelf);
		MoveTo(Player, blocks[start + 4].transform.position);
		Assert.False(blocks[start].gameObject.activeSelf);
		Assert.False(blocks[start + 1].gameObject.activeSelf);
		Assert.True(blocks[start + 6].gameObject.activeSelf);
		// An NPC of a deactivated block goes back under the pool manager, inactive, and the
		// block's NPC list is emptied.
		Assert.Same(PrefabPoolManager.instance.transform, parked.transform.parent);
		Assert.False(parked.gameObject.activeSelf);
		Assert.Empty(blocks[start].thisBlock.NPCs);
	}

	[Fact]
	public void TrafficFollowsAFastCarInMarkedMan()
	{
		GameManager game = Race(Account.GameState.MarkedMan);
		Run(1);
		// No traffic spawns while the car stands still.
		Assert.Empty(Traffic());
		// 54 km/h: one car a second, up to four.
		game.playerRigidbody.velocity = Player.forward * 15;
		Run(1.5f);
		Assert.Single(Traffic());
		Run(1);
		Assert.Equal(2, Traffic().Length);
		Run(4);
		Assert.Equal(4, Traffic().Length);
		RRCCSmartAI[] cars = Traffic();
		cars[0].transform.position = Player.position - Player.forward * 40;
		cars[1].transform.position = Player.position + Player.forward * 170;
		Run(0.1f);
		// Unity's == returns true for a destroyed object, so these checks pass once the cars 40
		// behind and 170 ahead have been removed within 0.1 seconds.
		Assert.True(cars[0] == null);
		Assert.True(cars[1] == null);
		Run(2.5f);
		// Within 2.5 seconds new cars bring the count back to four.
		Assert.Equal(4, Traffic().Length);

		// A new car comes 5 to the side of the heading, here turned 45°.
		cars = Traffic();
		cars[0].transform.position = Player.position + Player.forward * 170;
		Player.eulerAngles = new Vector3(0, 45, 0);
		game.playerRigidbody.velocity = Player.forward * 15;
		RRCCSmartAI fresh = null;
		// Checks every 0.02 seconds, for up to 3 seconds, for the first car not in the previous
		// set.
		for (int i = 0; i < 150 && fresh == null; i++)
		{
			Run(0.02f);
			fresh = Traffic().FirstOrDefault(c => !cars.Contains(c));
		}
		// The y of the cross product of the heading and the offset is the signed sideways
		// distance; its size must be 5 to one decimal.
		Assert.Equal(5, Mathf.Abs(Vector3.Cross(Player.forward, fresh.transform.position - Player.position).y), 1);
	}

	/// <summary>
	/// A takedown race is won by its one takedown; a gang race goes on after it.
	/// </summary>
	[Theory]
	[InlineData(Account.GameState.TakedownRace, true)]
	[InlineData(Account.GameState.GangRace, false)]
	public void RammingAnAICarTakesItDown(Account.GameState mode, bool wins)
	{
		GameManager game = Race(mode);
		float health = game.carHealth.health;
		RRCCSmartAI ai = Races.raceAIs[0];
		Ram(ai);
		// The ram costs the player no health, counts one takedown and slows time to between 0.4
		// and 0.9 while the text shows; 1.5 seconds later time runs at full speed again.
		Assert.True(ai.takenDown);
		Assert.Equal(1, Races.currentRaceStats.TakeDowns);
		Assert.Equal(health, game.carHealth.health);
		Assert.True(Hud.TakeDownText.IsVisible);
		Assert.InRange(Time.timeScale, 0.4f, 0.9f);
		Run(1.5f);
		Assert.Equal(1, Time.timeScale);
		Assert.False(Hud.TakeDownText.IsVisible);
		Assert.Equal(wins, game.playerFinished);
		Assert.Equal(wins, Hud.RaceEnded.IsVisible);
		Run(2.5f);
		// Only the win raises LevelTimed from 1 to 2, once the 2.5 seconds to the end screen have
		// passed.
		Assert.Equal(wins ? 2 : 1, PlayerPrefs.GetInt("LevelTimed", 1));
		Assert.Equal(wins, Shown(Hud.NextLevelButton));
	}

	/// <summary>
	/// Each row gives the mode, how many opponents cross first, the result text, and the level key
	/// with the value it must reach: second place in a gang race keeps career level 1, but a boss
	/// race advances even at second.
	/// </summary>
	[Theory]
	[InlineData(Account.GameState.GangRace, 1, "You finished 2nd place!", "LevelCareer", 1)]
	[InlineData(Account.GameState.GangRace, 0, "You finished 1st place!", "LevelCareer", 2)]
	[InlineData(Account.GameState.BossRace, 1, "You finished 2nd place!", "LevelCareer", 2)]
	[InlineData(Account.GameState.MarkedMan, 0, "You survived!", "LevelMarked", 2)]
	public void CrossingTheFinishEndsTheRace(Account.GameState mode, int ahead, string result, string level, int reached)
	{
		GameManager game = Race(mode);
		for (int i = 0; i < ahead; i++)
		{
			// Crossing twice counts the car once.
			MoveTo(Races.raceAIs[i], Finish);
			// Backing off 20 and crossing again must not count the car a second time.
			MoveTo(Races.raceAIs[i], Finish - Vector3.forward * 20);
			MoveTo(Races.raceAIs[i], Finish);
		}
		Assert.Equal(ahead, Races.currentRaceStats.AIFinished);
		MoveTo(Player, Finish);
		Assert.True(game.playerFinished);
		Assert.Equal(result, Hud.RaceEndedText.Text);
		Run(3);
		Assert.True(Hud.EndScreen.IsVisible);
		Assert.Equal(reached, PlayerPrefs.GetInt(level));
	}

	[Fact]
	public void RunningOutOfTimeFailsToCatchTheCriminal()
	{
		GameManager game = Race(Account.GameState.TakedownRace);
		// After 40 seconds the timer shows 0:04; five more seconds run it out, so the race ends
		// without the player finishing.
		Run(40);
		Assert.Equal("0:04", Hud.Timer.Text);
		Run(5);
		Assert.False(game.playerFinished);
		Assert.Equal("You failed to catch the criminal", Hud.RaceEndedText.Text);
		Run(3);
		// Three seconds later the timer reads 00:00, only retry is offered, and LevelTimed stays
		// 1.
		Assert.Equal("00:00", Hud.Timer.Text);
		Assert.True(Hud.RetryButton.IsVisible);
		Assert.False(Hud.NextLevelButton.IsVisible);
		Assert.Equal(1, PlayerPrefs.GetInt("LevelTimed"));
		// Scored once, though the spent time kept ending the race until then.
		Assert.Equal(1, PlayerPrefs.GetInt("RateCounter"));
	}

	[Theory]
	[InlineData(Account.GameState.MarkedMan, true)]
	[InlineData(Account.GameState.GangTutorial, false)]
	public void CrashesCostHealthAndEndAMarkedManAtNone(Account.GameState mode, bool ends)
	{
		GameManager game = Race(mode);
		Vector3 road = Player.position;
		// Each move 14 to the right crashes once and costs a health point, so health falls 2, 1,
		// 0; the move back sets up the next crash.
		for (int i = 2; i >= 0; i--)
		{
			MoveTo(Player, road + Vector3.right * 14);
			Assert.Equal(i, game.carHealth.health);
			MoveTo(Player, road);
		}
		Assert.True(game.carHealth.SparksLeft.enableEmission);
		Assert.True(game.Crash.isPlaying);
		// At zero health only Marked Man ends, and its end screen and retry show three seconds
		// later.
		Assert.Equal(ends, Hud.RaceEnded.IsVisible);
		Run(3);
		Assert.Equal(ends, Hud.RetryButton.IsVisible && Hud.EndScreen.IsVisible);
	}

	[Fact]
	public void TheEndScreenCountsTheRewardsUpOneByOne()
	{
		// Player level 3 and daily reward 2 set the bonus and experience checked below.
		PlayerPrefs.SetInt("PlayerLevel", 3);
		PlayerPrefs.SetInt("CurrentDailyReward", 2);
		WinByTakedown();
		Assert.Equal("You finished in 0:00", Hud.RaceEndedText.Text);
		List<dfLabel> rows = Hud.RewardEntries;
		Assert.True(Hud.EndScreen.IsVisible);
		Assert.True(rows[0].IsVisible);
		Assert.False(rows[1].IsVisible);
		Assert.False(Hud.totalLabel.IsVisible);
		// After 12 seconds all five rows have counted up and the total shows; the sixth row stays
		// hidden.
		Run(12);
		// The time reward is the seconds left times 4.5, rounded up; the bonus is a tenth of base,
		// time and takedown rewards times 2, so with 20 seconds left it is 90 and (150 + 90 + 4) /
		// 10 * 2 = 48.
		int timeLeft = Mathf.CeilToInt(Races.currentRaceStats.TimeLeft * 4.5f);
		int bonus = (150 + timeLeft + 4) / 10 * 2;
		Assert.Equal(new[] { "Base Reward 150", "Time Left Reward " + timeLeft, "Takedown Reward 4", "Daily Bonus Reward " + bonus, "Video Reward 0" },
			rows.Take(5).Select(r => Plain(r.Text) + " " + Child(r, "Price")));
		Assert.All(rows.Take(5), r => Assert.True(r.IsVisible));
		Assert.False(rows[5].IsVisible);
		Assert.True(Hud.totalLabel.IsVisible);
		// The total is 150 + 4 + the time reward + the bonus, in the account's money format.
		Assert.Equal(Account.instance.ConvertMoney(154 + timeLeft + bonus), Child(Hud.totalLabel, "Price"));
		// 100 experience of level 3's 150: no new level; a late skip adds none.
		Tap("InterfaceManager.SkipEndScreen");
		Assert.Equal(100, PlayerPrefs.GetInt("Experience"));
		Assert.Equal(3, PlayerPrefs.GetInt("PlayerLevel"));
		Assert.Equal(2, PlayerPrefs.GetInt("LevelTimed"));
		Assert.Equal(1, PlayerPrefs.GetInt("RateCounter"));
	}

	[Fact]
	public void SkipEndScreenShowsItAllAtOnceAndAFullBarRaisesTheLevel()
	{
		// Experience starts at 20 so that the race's 100 overflows level 1.
		PlayerPrefs.SetInt("Experience", 20);
		WinByTakedown();
		Tap("InterfaceManager.SkipEndScreen");
		Assert.All(Hud.RewardEntries.Take(4), r => Assert.True(r.IsVisible));
		// Skipping fills the first four rows at once, the base row at 150, and shows the race
		// money as the total.
		Assert.Equal("150", Child(Hud.RewardEntries[0], "Price"));
		Assert.True(Hud.totalLabel.IsVisible);
		Assert.Equal(Account.instance.currentRaceDoekoez.ToString(), Child(Hud.totalLabel, "Price"));
		// 20 + 100 fills level 1's 50: level 2 with 70 over, and a diamond.
		Assert.Equal(2, PlayerPrefs.GetInt("PlayerLevel"));
		Assert.Equal(70, PlayerPrefs.GetInt("Experience"));
		Assert.Equal(51, PlayerPrefs.GetInt("Diamonds"));
		Run(6);
		// Six seconds later the account and the level label agree with the saved values.
		Assert.Equal(70, Account.instance.Experience);
		Assert.Equal("2", Hud.EndScreenLevel.Text);
	}

	[Fact]
	public void TheVideoBonusDoublesTheRaceMoney()
	{
		WinByTakedown();
		Tap("InterfaceManager.SkipEndScreen");
		int money = Account.instance.currentRaceDoekoez;
		// The video reward doubles the race money and hides the video button; the video row then
		// counts up to the first amount and the total to the doubled one.
		Tap("InterfaceManager.UpdateDoekoez");
		Assert.Equal(2 * money, Account.instance.currentRaceDoekoez);
		Assert.False(Hud.VideoAdButton.IsVisible);
		dfLabel video = Hud.RewardEntries[4];
		Assert.Equal("Video Bonus: ", video.Text);
		Run(7);
		Assert.Equal(Account.instance.ConvertMoney(money), Child(video, "Price"));
		Assert.Equal(Account.instance.ConvertMoney(2 * money), Child(Hud.totalLabel, "Price"));
	}

	/// <summary>
	/// Level 1 leads to a gang race, level 3 to the boss race at 4, and 18 to a gang race at 19.
	/// </summary>
	[Theory]
	[InlineData(1, Account.GameState.GangRace)]
	[InlineData(3, Account.GameState.BossRace)]
	[InlineData(18, Account.GameState.GangRace)]
	public void ContinueShowsTheLadderWithTheNextCareerRace(int level, Account.GameState next)
	{
		PlayerPrefs.SetInt("LevelCareer", level);
		GameManager game = Race(Account.GameState.GangRace);
		// Along the route a waypoint at a time, so the progress follows, then over the finish line.
		foreach (Transform waypoint in Races.currentRace.Waypoints.Where(w => w.position.z > Player.position.z && w.position.z < Finish.z))
			MoveTo(Player, waypoint.position);
		MoveTo(Player, Finish);
		// The share of the route driven: on level 18's 20 blocks all but the few points the finish line
		// lies short of the last waypoint.
		if (level == 18)
			Assert.InRange(Percent(), 95, 101);
		Run(3);
		// A gang race's end screen lists track time and placement rewards where a takedown race
		// lists time left and takedowns.
		Assert.Equal(new[] { "Base Reward", "Track Time Reward", "Placement Reward", "Daily Bonus Reward", "Video Reward" }, Hud.RewardEntries.Take(5).Select(r => Plain(r.Text)));
		Tap("InterfaceManager.Continue");
		Run(1);
		Assert.True(Hud.LadderScreen.IsVisible);
		Assert.False(Hud.RewardScreen.IsVisible);
		Assert.Equal(next, Account.instance.gameState);
		Assert.Equal("Level: " + (level + 1), Plain(Hud.ModeLevel.Text));
		// The next race's reward is 100 + 50 per level: 200 after level 1, 300 after level 3.
		Assert.Equal(Account.instance.ConvertMoney(100 + 50 * (level + 1)), Hud.ModeReward.Text);
		// Level 19 is in the fifth gang: the host has a gang for every career level.
		Assert.True(Hud.GangPortraits[level / 4].IsVisible);
		// Before a boss the boss talks; a gang race is run again.
		bool boss = next == Account.GameState.BossRace;
		Tap("InterfaceManager.NextLevel");
		Run(1);
		Assert.Equal(boss, Hud.BossSmackTalk[0].IsVisible);
		// A gang race reloads World with a new GameManager; a boss race first shows its smack talk
		// and keeps the scene.
		Assert.Equal(!boss, game != GameManager.instance);
		// Level 4's boss is the first gang's.
		if (boss)
		{
			Tap("InterfaceManager.Retry");
			Run(0.1f);
			Assert.StartsWith("Street Kings Boss", Races.raceAIs[0].name);
		}
	}

	[Theory]
	[InlineData(5, true)]
	[InlineData(0, false)]
	public void PressRetryPaysTheRaceMoneyAndRetriesForOneFuel(int fuel, bool retries)
	{
		// With 5 fuel, retry pays the race money, spends one fuel, logs an interstitial and
		// reloads World; with 0 fuel it still pays, but opens the fuel pop-up and stays.
		PlayerPrefs.SetInt("Fuel", fuel);
		GameManager game = WinByTakedown();
		Tap("InterfaceManager.SkipEndScreen");
		// The saved money must be the account's money plus the race money as soon as the tap is
		// made.
		int money = Account.instance.Money + Account.instance.currentRaceDoekoez;
		int left = Account.instance.Fuel;
		Tap("InterfaceManager.PressRetry");
		Assert.Equal(money, PlayerPrefs.GetInt("Money"));
		Assert.Equal(retries ? left - 1 : 0, PlayerPrefs.GetInt("Fuel"));
		Assert.Equal(!retries, Hud.GoToShopForFuel.IsVisible);
		Assert.Equal(retries, log.Contains("AdmobAd: ShowInterstitialAd()"));
		Run(0.1f);
		Assert.Equal(retries, game != GameManager.instance);
		Assert.Equal(retries ? left - 1 : 0, Account.instance.Fuel);
	}

	[Fact]
	public void CloseEndScreenPaysAndReturnsToTheGarage()
	{
		WinByTakedown();
		Tap("InterfaceManager.SkipEndScreen");
		int money = Account.instance.Money + Account.instance.currentRaceDoekoez;
		// Closing pays like retry and logs an interstitial; half a second later the garage shows
		// the new credits.
		Tap("InterfaceManager.CloseEndScreen");
		Assert.Contains("AdmobAd: ShowInterstitialAd()", log);
		Run(0.5f);
		Assert.Equal("Garage", Application.loadedLevelName);
		Assert.Equal(Account.instance.ConvertMoney(money), Find<TopBar>().Credits.Text);
	}

	[Fact]
	public void ThePauseButtonPausesAndEscapeResumes()
	{
		Race(Account.GameState.MarkedMan);
		Tap("InterfaceManager.OpenPause");
		Assert.True(Hud.PauseScreen.IsVisible);
		Assert.False(Hud.Interface.IsVisible);
		// Pausing stops time, blurs the view and disables the audio listener; Escape undoes each
		// of these.
		Assert.True(Hud.blur.enabled);
		Assert.False(Hud.audioListener.enabled);
		Assert.Equal(0, Time.timeScale);
		Program.Input("key Escape");
		Assert.False(Hud.PauseScreen.IsVisible);
		Assert.True(Hud.Interface.IsVisible);
		Assert.Equal(1, Time.timeScale);
		Assert.False(Hud.blur.enabled);
		Assert.True(Hud.audioListener.enabled);
	}

	[Fact]
	public void TheOptionsMuteAndSwitchControlsSavedAtOnce()
	{
		GameManager game = Race(Account.GameState.MarkedMan);
		Tap("InterfaceManager.OpenPause");
		Tap("InterfaceManager.ShowOptions");
		Assert.True(Hud.PauseOptions.IsVisible);
		Assert.False(Hud.PauseGameDescription.IsVisible);
		// Each switch is saved to PlayerPrefs on the tap, with no frame run.
		Tap("InterfaceManager.SwitchMuteMusic");
		Assert.True(game.Music.mute);
		Assert.True(Hud.MuteMusic.IsVisible);
		Assert.Equal(1, PlayerPrefs.GetInt("muteMusic"));
		Tap("InterfaceManager.SwitchMuteSound");
		Assert.True(game.Crash.mute);
		Assert.Equal(1, PlayerPrefs.GetInt("muteSound"));
		// The controls switch saves UseControls as 0 and shows the tilt controls.
		Tap("InterfaceManager.SwitchUseControls");
		Assert.True(Hud.UseTiltBox.IsVisible);
		Assert.True(Hud.TiltControls.IsVisible);
		Assert.Equal(0, PlayerPrefs.GetInt("UseControls"));
	}

	[Fact]
	public void EscapeClosesAnOpenShopPopUpBeforePausing()
	{
		Race(Account.GameState.MarkedMan);
		Tap("InterfaceManager.OpenShop");
		Run(0.5f);
		Assert.True(Hud.ShopBuyMoney.IsVisible);
		// The first Escape only closes the shop pop-up; after 1.1 seconds a second Escape pauses.
		Program.Input("key Escape");
		Assert.False(Hud.ShopBuyMoney.IsVisible);
		Assert.False(Hud.PauseScreen.IsVisible);
		Run(1.1f);
		Program.Input("key Escape");
		Assert.True(Hud.PauseScreen.IsVisible);
		Assert.Equal(0, Time.timeScale);
	}

	[Fact]
	public void TheQuitConfirmLeadsToTheGarage()
	{
		Race(Account.GameState.MarkedMan);
		Tap("InterfaceManager.OpenPause");
		Tap("InterfaceManager.QuitConfirm");
		Assert.True(Hud.QuitConfirmScreen.IsVisible);
		// Cancelling hides the confirm; confirming again and quitting logs an interstitial and
		// loads the garage.
		Tap("InterfaceManager.CloseQuitConfirm");
		Assert.False(Hud.QuitConfirmScreen.IsVisible);
		Tap("InterfaceManager.QuitConfirm");
		Tap("InterfaceManager.Quit");
		Assert.Contains("AdmobAd: ShowInterstitialAd()", log);
		Run(0.5f);
		Assert.Equal("Garage", Application.loadedLevelName);
	}

	[Fact]
	public void QuitGameSavesAndQuits()
	{
		Race(Account.GameState.MarkedMan);
		Tap("InterfaceManager.QuitGameConfirm");
		Assert.True(Hud.QuitGameConfirmScreen.IsVisible);
		Tap("InterfaceManager.CloseQuitGameConfirm");
		Assert.False(Hud.QuitGameConfirmScreen.IsVisible);
		// QuitGame saves the 100 added after the load, so the saved money is 50100, before the
		// host is told to quit.
		Account.instance.Money += 100;
		Tap("InterfaceManager.QuitGame");
		Assert.Equal(50100, PlayerPrefs.GetInt("Money"));
		Assert.True(EngineHost.quitting);
	}

	[Fact]
	public void TheShopPopUpsOpenAndSwitchPages()
	{
		Race(Account.GameState.MarkedMan);
		Tap("InterfaceManager.OpenGoToShop");
		Assert.True(Hud.GoToShop.IsVisible);
		Tap("InterfaceManager.OpenShop");
		Run(0.5f);
		Assert.False(Hud.GoToShop.IsVisible);
		Assert.True(Hud.ShopBuyMoney.IsVisible);
		Assert.True(Hud.topBarSprite.IsVisible);
		Tap("InterfaceManager.SwitchMoneyPage");
		Assert.True(Hud.ShopMoneyPage2.IsVisible);
		Assert.False(Hud.ShopMoneyPage1.IsVisible);
		Tap("InterfaceManager.SwitchCurrency");
		Assert.False(Hud.ShopBuyMoney.IsVisible);
		Assert.True(Hud.ShopBuyCoins.IsVisible);
		Assert.True(Hud.ShopCoinsPage1.IsVisible);
		Tap("InterfaceManager.SwitchCoinsPage");
		Assert.True(Hud.ShopCoinsPage2.IsVisible);
		Assert.False(Hud.ShopCoinsPage1.IsVisible);
		Tap("InterfaceManager.OpenGoToShopForFuel");
		Assert.True(Hud.GoToShopForFuel.IsVisible);
		// The refill page opens after a second, priced by the fuel missing out of 10.
		Tap("InterfaceManager.OpenRefillGas");
		Run(1);
		Assert.False(Hud.GoToShopForFuel.IsVisible);
		Assert.True(Hud.ShopRefillGas.IsVisible);
		// 50 a missing fuel at level 1.
		Assert.Equal(Account.instance.ConvertMoney((10 - Account.instance.Fuel) * 50), Hud.FuelPrice.Text);
		Tap("InterfaceManager.CloseShop");
		Assert.False(Hud.ShopRefillGas.IsVisible);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void CloseStartRaceShowsTheHudAndCountsDownWhileWarmingUp(bool warmingUp)
	{
		// Closing the start pop-up shows the HUD with the time bar and no fuel bar; the countdown
		// shows 3 at 10.2 seconds and GO 3 seconds later only when the pop-up was closed during
		// the warm-up.
		Race(Account.GameState.TakedownRace, warmingUp ? 0 : 3.5f);
		Tap("InterfaceManager.CloseStartRace");
		Assert.True(Hud.Interface.IsVisible);
		Assert.True(Hud.TimeBar.IsVisible);
		Assert.False(Hud.FuelBar.IsVisible);
		Run(10.2f);
		Assert.Equal(warmingUp, Hud.CountDown.IsVisible && Hud.CountDown.Text == "3");
		Run(3);
		Assert.Equal(warmingUp, Hud.CountDown.IsVisible && Hud.CountDown.Text == "GO");
	}

	[Fact]
	public void ShareToFacebookOpensTheFeedDialog()
	{
		Race(Account.GameState.GangRace, 0);
		Tap("InterfaceManager.ShareToFacebook");
		// Exactly one URL must be logged; its query is split on & after the ?, and each address
		// parameter must be escaped so that no :// is left in its value.
		string url = log.Single(l => l.StartsWith("OpenURL: ")).Substring("OpenURL: ".Length);
		Assert.StartsWith("https://www.facebook.com/dialog/feed?app_id=1234567890&", url);
		string[] parameters = url.Split('?')[1].Split('&');
		// Each address is escaped into its parameter.
		foreach (string name in new[] { "link", "caption", "picture", "redirect_uri" })
		{
			string value = parameters.Single(p => p.StartsWith(name + "=")).Substring(name.Length + 1);
			Assert.NotEmpty(value);
			Assert.DoesNotContain("://", value);
		}
	}
}
