/*
 * Builds the world scene from code: account and tutorials first, then the managers, cameras and
 * HUD controls, then one generated race, and only after that SceneKit.FillAll and the nesting and
 * hiding of interface objects. BuildWorld runs this order and passes its RaceManager to BuildRace,
 * which lays the road blocks, waypoints and finish trigger and adds the race to races.Races.
 * RaceCar and AICar each put a car together on a rigid body and box collider, with either the
 * player's controller, health and parts or the AI driver and its body material.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public static partial class Scenes
{
	static void BuildWorld()
	{
		// Comes before the gang loop and BuildRace, which both look up the Account with
		// FindObjectOfType and read its Career and MaxLevel.
		BuildAccount(true);
		BuildTutorials();
		dfSprite ui = SceneKit.Control<dfSprite>("Screen", null);

		GameManager game = SceneKit.Add<GameManager>("GameManager");
		RaceManager races = SceneKit.Add<RaceManager>("RaceManager");
		InterfaceManager hud = SceneKit.Add<InterfaceManager>("InterfaceManager", ui.transform);
		SceneKit.Add<PrefabPoolManager>("PrefabPool");

		// The race camera follows the car; the other flies past the start.
		GameObject carCamera = SceneKit.Obj("RaceCamera");
		game.carCamera = carCamera.AddComponent<CarCameras>();
		hud.mainCamera = carCamera.AddComponent<Camera>();
		// GameManager and InterfaceManager both hold this one listener on the race camera.
		game.audioListener = hud.audioListener = carCamera.AddComponent<AudioListener>();
		hud.blur = carCamera.AddComponent<Blur>();
		races.StartAnimationCamera = SceneKit.Add<SmoothLookAt>("StartAnimationCamera");
		races.StartAnimationCamera.gameObject.AddComponent<Camera>();
		// Its object starts inactive, so its camera renders nothing until something switches it
		// on.
		races.StartAnimationCamera.gameObject.SetActive(false);

		hud.topBar = BuildTopBar("TopBar", ui.transform);
		hud.topBarSprite = hud.topBar.GetComponent<dfSprite>();
		hud.topBarEndScreen = BuildTopBar("EndScreenTopBar", ui.transform);
		// Only the end-screen bar gets a RaceMoney label.
		hud.topBarEndScreen.currentRaceDoekoez = SceneKit.Control<dfLabel>("RaceMoney", hud.topBarEndScreen.transform);
		hud.ladder = BuildLadder(ui.transform);
		// Added in order, so RewardEntries[i] is the label named Reward i+1, from Reward 1 to
		// Reward 7.
		for (int i = 0; i < 7; i++)
			hud.RewardEntries.Add(SceneKit.Control<dfLabel>("Reward " + (i + 1), ui.transform, "Price"));
		hud.totalLabel = SceneKit.Control<dfLabel>("Total", ui.transform, "Price");
		for (int i = 0; i < 5; i++)
			hud.Stars.Add(SceneKit.Control<dfProgressBar>("Star " + (i + 1), ui.transform));
		// One portrait and one boss-talk sprite per gang, in Career order, so GangPortraits[i] and
		// BossSmackTalk[i] belong to the same gang.
		foreach (Account.Gang gang in Account.FindObjectOfType<Account>().Career)
		{
			hud.GangPortraits.Add(SceneKit.Control<dfSprite>(gang.Name + " Portrait", ui.transform));
			hud.BossSmackTalk.Add(SceneKit.Control<dfSprite>(gang.Name + " Boss Talk", ui.transform));
		}

		BuildRace(races);
		// AIPool holds transforms; this traffic car's BodyVariations lists only its one body
		// material.
		races.AIPool.Add(AICar("Traffic", new Material("Traffic Body")).transform);
		races.AIColors = new List<Texture2D> { SceneKit.Texture("White"), SceneKit.Texture("Yellow") };
		// Each number flies 8 units past the camera: one second at its speed.
		foreach (string number in new[] { "One", "Two", "Three", "GameMode" })
		{
			// GetField by name finds only public fields, so RaceManager needs public fields
			// OneStart, OneEnd and so on up to GameModeEnd; a missing one makes GetField return
			// null and SetValue throw.
			typeof(RaceManager).GetField(number + "Start").SetValue(races, SceneKit.Obj(number + "Start", null, new Vector3(0, 5, -8)).transform);
			typeof(RaceManager).GetField(number + "End").SetValue(races, SceneKit.Obj(number + "End", null, new Vector3(0, 5, 0)).transform);
		}

		SceneKit.FillAll();
		// These eight text objects are read only after SceneKit.FillAll, and all of them start
		// switched off.
		foreach (GameObject text in new[] { races.RaceText, races.TimedText, races.MarkedText, races.RageText, races.OneText, races.TwoText, races.ThreeText, races.GoText })
			text.SetActive(false);
		SceneKit.Bind(hud.LevelAmount, hud.ContinueLevelValue);
		SceneKit.Bind(hud.LevelAnimation1, hud.ContinueLevelUp);
		SceneKit.Bind(hud.LevelAnimation2, hud.ContinueLevelValueAnimation);

		// Each list names InterfaceManager members, including the lists RewardEntries, Stars and
		// GangPortraits filled above.
		Nest(hud, hud.Interface, "NitroTilt NitroArrow TiltControls ArrowControls Speed Placement PercentageOfTrack Street TimeBar WrongWay TakeDownText DestroyedText FuelBar StartRaceButton");
		Nest(hud, hud.TimeBar, "Timer");
		Nest(hud, hud.PauseScreen, "PauseRetry PauseOptions PauseGameDescription QuitConfirmScreen");
		Nest(hud, hud.PauseOptions, "UseControlsBox UseTiltBox MuteMusic UnMuteMusic MuteSound UnMuteSound");
		Nest(hud, hud.EndScreen, "topBarEndScreen RewardScreen LadderScreen RetryButton ContinueButton NextLevelButton BackToGarageButton RaceType VideoAdButton VideoAdAnimation EndScreenLevel LevelCircle");
		Nest(hud, hud.RewardScreen, "RewardEntries totalLabel EntryAnchorStart EntryAnchorEnd");
		Nest(hud, hud.LadderScreen, "ModeReward ModeLevel Stars GangPortraits");
		// The ladder goes under LadderScreen by hand, through its sprite's transform, since it is
		// not in that list.
		hud.ladder.thisSprite.transform.parent = hud.LadderScreen.transform;
		Nest(hud, hud.RaceEnded, "RaceEndedText");
		Nest(hud, hud.ShopBuyMoney, "ShopMoneyPage1 ShopMoneyPage2");
		Nest(hud, hud.ShopBuyCoins, "ShopCoinsPage1 ShopCoinsPage2");
		Nest(hud, hud.ShopRefillGas, "FuelPrice");
		HideFields(hud, "RaceCompleted StopToStartRace NotEnoughFuel worldMapInterface iconPlayer raceDescription RaceEnded CountDown WrongWay TakeDownText DestroyedText QuitGameConfirmScreen QuitConfirmScreen ShopBuyCoins ShopBuyMoney ShopRefillGas ShopMoneyPage2 ShopCoinsPage2 Fade LicenseUpgradeWindow");
		foreach (dfSprite s in hud.GangPortraits)
			s.IsVisible = false;
		foreach (dfSprite s in hud.BossSmackTalk)
			s.IsVisible = false;
	}

	/// <summary>
	/// One race of straight blocks along z, BlockSize apart, each with two AI waypoints that are also
	/// the race's waypoints in road order; the finish block's BrakeZone lies across the road.
	/// The last level's route takes MaxLevel + 2 blocks and the finish block after them.
	/// </summary>
	static void BuildRace(RaceManager races)
	{
		Race race = SceneKit.Add<Race>("Race");
		// For example, a MaxLevel of 5 gives 8 blocks, indices 0 to 7.
		int blocks = Account.FindObjectOfType<Account>().MaxLevel + 3;
		for (int i = 0; i < blocks; i++)
		{
			GameObject go = SceneKit.Obj("Block " + i, race.transform, new Vector3(0, 0, i * races.BlockSize));
			BoxCollider area = go.AddComponent<BoxCollider>();
			area.isTrigger = true;
			// Centred on its block, each area runs half a BlockSize either way, so neighbouring
			// areas meet end to end without overlap.
			area.size = new Vector3(40, 10, races.BlockSize);
			BlockObject block = go.AddComponent<BlockObject>();
			// Only blocks 0, 1 and 2 can start a race. Each block adds exactly two waypoints to
			// race.Waypoints in block order, so block i's first one is at index 2i: block 3's
			// Waypoint A is race.Waypoints[6].
			Race.Block b = block.thisBlock = new Race.Block { index = i, canBeStart = i < 3, AIWaypointsStartIndex = 2 * i };
			// The spawn is 40 back from the block's centre, so it lies inside the block's area
			// only when BlockSize is at least 80.
			b.playerSpawn = SceneKit.Obj("PlayerSpawn", go.transform, new Vector3(0, 0.5f, -40)).transform;
			b.itemsLocation = SceneKit.Obj("ItemsLocation", go.transform, new Vector3(0, 0, -30)).transform;
			b.AIWaypoints.Add(SceneKit.Obj("Waypoint A", go.transform, new Vector3(0, 0.5f, -25)).transform);
			b.AIWaypoints.Add(SceneKit.Obj("Waypoint B", go.transform, new Vector3(0, 0.5f, 25)).transform);
			// Must follow both Adds, or the 2i indexing above falls out of step.
			race.Waypoints.AddRange(b.AIWaypoints);
			foreach (float x in new[] { -4f, 4f, 8f })
				b.SpawnPoints.Add(SceneKit.Obj("SpawnPoint", go.transform, new Vector3(x, 0.5f, -35)).transform);
			// Walls beside the road: driving into one is a crash.
			foreach (float x in new[] { -15f, 15f })
				SceneKit.Obj("Wall", go.transform, new Vector3(x, 1, 0)).AddComponent<BoxCollider>().size = new Vector3(1, 3, races.BlockSize);
			b.NPCs.Add(SceneKit.Obj("Parked car", go.transform, new Vector3(15, 0, 0)).AddComponent<NPC>());
			race.Blocks.Add(block);
		}
		race.startBlock = race.Blocks[0].gameObject;
		race.playerSpawn = SceneKit.Obj("PlayerSpawn", race.transform, new Vector3(0, 0.5f, -40)).transform;
		race.FinishBlock = SceneKit.Obj("FinishBlock", race.transform);
		GameObject zone = SceneKit.Obj("BrakeZone", race.FinishBlock.transform, new Vector3(0, 0, -60));
		zone.AddComponent<BrakeZone>();
		BoxCollider line = zone.AddComponent<BoxCollider>();
		line.isTrigger = true;
		// As wide as a block's area and 4 deep, 60 behind the finish block's origin.
		line.size = new Vector3(40, 10, 4);
		races.Races.Add(race);
	}

	static GameObject RaceCar(string name)
	{
		GameObject car = SceneKit.Prefab(name + " Race");
		car.AddComponent<Rigidbody>().mass = 1000;
		car.AddComponent<BoxCollider>().size = new Vector3(2, 1.5f, 4);
		car.AddComponent<RCCCarControllerV2>();
		CarHealth health = car.AddComponent<CarHealth>();
		health.Nitro = SceneKit.Obj("NitroFlame", car.transform);
		// The flame starts off; the sparks are what CarHealth turns on after any hit that is not a
		// takedown.
		health.Nitro.SetActive(false);
		health.SparksLeft = SceneKit.Add<ParticleSystem>("SparksLeft", car.transform);
		health.SparksRight = SceneKit.Add<ParticleSystem>("SparksRight", car.transform);
		CarCustomize parts = car.AddComponent<CarCustomize>();
		for (int i = 0; i < 3; i++)
			parts.Wheels.Add(SceneKit.Obj("Wheels " + (char)('A' + i), car.transform));
		for (int i = 0; i < 2; i++)
		{
			parts.Spoilers.Add(SceneKit.Obj("Spoiler " + (char)('A' + i), car.transform));
			parts.Neons.Add(SceneKit.Obj("Neon " + (char)('A' + i), car.transform));
		}
		car.AddComponent<MinimapColor>();
		return car;
	}

	static GameObject AICar(string name, Material body)
	{
		GameObject car = SceneKit.Prefab(name);
		car.AddComponent<Rigidbody>().mass = 1000;
		car.AddComponent<BoxCollider>().size = new Vector3(2, 1.5f, 4);
		RRCCSmartAI ai = car.AddComponent<RRCCSmartAI>();
		ai.myBody = SceneKit.Add<Renderer>("Body", car.transform);
		ai.myBody.materials = new[] { body };
		ai.BodyVariations = new List<Material> { body };
		car.AddComponent<MinimapColor>();
		return car;
	}
}
