using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
	static void BuildGarage()
	{
		Account account = BuildAccount(false);
		BuildTutorials();

		dfSprite ui = SceneKit.Control<dfSprite>("Screen", null);
		account.topBar = BuildTopBar("TopBar", ui.transform);

		GameObject cars = SceneKit.Obj("Cars");
		foreach (Account.Car car in account.Cars)
			car.GarageModel = GarageModel(car.Name, cars.transform);

		// The orbit turns on a pivot at the cars' place; its child, the camera, looks at the car
		// from behind and above. Customizing zooms the camera to a part.
		GameObject orbit = SceneKit.Obj("CameraOrbit", null, cars.transform.position);
		orbit.transform.eulerAngles = new Vector3(25, 0, 0);
		orbit.AddComponent<TouchCameraOrbit>();
		GameObject camera = SceneKit.Obj("GarageCamera", orbit.transform, new Vector3(0, 0, -6.5f));
		camera.transform.LookAt(orbit.transform);
		camera.AddComponent<Camera>();

		Garage garage = SceneKit.Add<Garage>("Garage", ui.transform);
		garage.garageCam = camera.GetComponent<Camera>();
		foreach (string name in new[] { "BuyButton", "DiamondButton", "LevelRequiredButton", "ImportTimer" })
			typeof(Garage).GetField(name).SetValue(garage, SceneKit.Control<dfButton>(name, ui.transform, "Price"));
		foreach (string name in new[] { "TabCustomize", "TabUpgrade", "TabCarDealer", "TabCarsOwned" })
			typeof(Garage).GetField(name).SetValue(garage, SceneKit.Control<dfButton>(name, ui.transform, "Selected", "NonSelected"));
		foreach (string name in new[] { "EngineButton", "IntakeButton", "WheelButton", "TurboButton", "BodyButton" })
			typeof(Garage).GetField(name).SetValue(garage, SceneKit.Control<dfButton>(name, ui.transform, "Selection", "NonSelection"));
		for (int i = 0; i < 7; i++)
			garage.DailyRewards.Add(SceneKit.Control<dfSprite>("Day " + (i + 1), ui.transform, "Collected", "NotCollected"));

		CustomizeMenu customize = SceneKit.Add<CustomizeMenu>("CustomizeMenu", ui.transform);
		customize.thisCamera = camera.transform;
		garage.customizeMenu = customize;

		LevelSelect levelSelect = SceneKit.Add<LevelSelect>("LevelSelect", ui.transform);
		levelSelect.ladder = BuildLadder(ui.transform);
		for (int i = 0; i < 5; i++)
			levelSelect.Stars.Add(SceneKit.Control<dfProgressBar>("Star " + (i + 1), ui.transform));
		foreach (Account.Gang gang in account.Career)
		{
			levelSelect.GangPortraits.Add(SceneKit.Control<dfSprite>(gang.Name + " Portrait", ui.transform));
			levelSelect.BossSmackTalk.Add(SceneKit.Control<dfSprite>(gang.Name + " Boss Talk", ui.transform));
			levelSelect.CareerGangs.Add(SceneKit.Control<dfButton>(gang.Name, ui.transform, "Done"));
		}
		for (int i = 0; i < 4; i++)
		{
			dfButton item = SceneKit.Control<dfButton>("Purchase " + (i + 1), ui.transform, "Reward");
			SceneKit.Control<dfButton>("Buy", item.transform, "Price");
			levelSelect.OneTimePurchaseItems.Add(item);
		}

		MessageSystem messages = SceneKit.Add<MessageSystem>("MessageSystem", ui.transform);
		dfWebSprite banner = SceneKit.Control<dfWebSprite>("HouseAd", ui.transform);
		banner.gameObject.AddComponent<HouseAdDaikon>();

		SceneKit.FillAll();

		Nest(garage, garage.GarageUI, "MenuBar CustomizeMenuScreen UpgradeMenu CarDealerMenu CarsOwnedMenu TabBar");
		banner.transform.parent = garage.GarageUI.transform;
		Nest(garage, garage.CarDealerMenu, "CarDealerBar BuyButton DiamondButton LevelRequiredButton EquipButton EquippedButton ImportTimer VehicleName VehicleLogo CarDealerLeft CarDealerRight CarDealerPower CarDealerTorque CarDealerBrake CarDealerNitro CarDealerHealth Price LockedItems UnlockedItems");
		Nest(garage, garage.UpgradeMenu, "UpgradeBar CarStats UpgradeLevel Description VehicleNameUpgrade Power PowerExtra Torque TorqueExtra Brake BrakeExtra Nitro NitroExtra Health HealthExtra upgradeButton UpgradeAmount UpgradePrice UpgradeMaxedSprite "
			+ "EngineButton EngineSelection EnginePrice IntakeButton IntakeSelection IntakePrice WheelButton WheelSelection WheelPrice TurboButton TurboSelection TurboPrice BodyButton BodySelection BodyPrice "
			+ "EngineUpgradeAmount EngineUpgradePriceSoft EngineUpgradePriceHard IntakeUpgradeAmount IntakeUpgradePriceSoft IntakeUpgradePriceHard WheelUpgradeAmount WheelUpgradePriceSoft WheelUpgradePriceHard "
			+ "TurboUpgradeAmount TurboUpgradePriceSoft TurboUpgradePriceHard BodyUpgradeAmount BodyUpgradePriceSoft BodyUpgradePriceHard");
		Nest(garage, garage.MenuBar, "RaceButton");
		Nest(garage, garage.CustomizeMenuScreen, "PaintBar DecalScroll buyDecal");
		Nest(garage, garage.buyDecal, "priceDecal");
		Nest(garage, garage.PaintBar, "CarPaintScroll");
		Nest(garage, garage.CarsOwnedMenu, "CarsOwnedBar CarOwnedScroll customizeButton lockedButton");
		Nest(garage, garage.TabBar, "TabCustomize TabUpgrade TabCarDealer TabCarsOwned TabPlay");
		Nest(garage, garage.DailyRewardScreen, "DailyRewards DailyRewardEarned DailyRewardLost DailyRewardMax");
		Nest(garage, garage.SpecialOffers, "SpecialPage1 SpecialPage2");
		Nest(garage, garage.SpecialPage2, "SpecialTimeLeft");
		Nest(garage, garage.SpecialPage2Button, "SpecialTimerButtonLabel");
		Nest(garage, garage.LoadingScreen, "LoadingScreenModeDescription LoadingScreenDescription");
		Nest(garage, garage.ShopBuyMoney, "ShopMoneyPage1 ShopMoneyPage2 LikeOnFacebook LikeOnTwitter");
		Nest(garage, garage.ShopBuyCoins, "ShopCoinsPage1 ShopCoinsPage2");
		Nest(garage, garage.ShopRefillGas, "FuelPrice");
		Nest(garage, garage.EarnMoney, "Facebook Twitter FuelPriceFBScreen");
		Nest(customize, garage.CustomizeMenuScreen, "WheelArrows ColorArrows SpoilerArrows NeonArrows WheelButton ColorButton SpoilerButton NeonButton installButton");
		Nest(customize, garage.UpgradeMenu, "EngineButton IntakeButton BrakeButton NitroButton BodyButton");
		HideFields(garage, "Credits TestLabel GoToShop GoToShopForDiamonds GoToShopForFuel EarnMoney RateScreen EndGameScreen SpecialOffers SpecialPage2Button LoadingScreen FadeScreen buyDecal UpgradeMaxedSprite "
			+ "DailyRewardEarned DailyRewardLost DailyRewardMax ShopMoneyPage2 ShopCoinsPage2");
		NestLevelSelect(levelSelect);
		Nest(messages, messages.Message, "Name Timer Completed");
		// The import message belongs to the menu bar's screen.
		Nest(messages, garage.MenuBar, "Message");
	}

	static void NestLevelSelect(LevelSelect levelSelect)
	{
		Nest(levelSelect, levelSelect.LevelSelectUI, "ModeSelection ModeDescription ModeStats GangPortraits PolicePortrait OneTimePurchaseScreen");
		levelSelect.ladder.thisSprite.transform.parent = levelSelect.LevelSelectUI.transform;
		Nest(levelSelect, levelSelect.ModeSelection, "CareerGlow TimedRaceGlow MarkedManGlow CareerGangs");
		Nest(levelSelect, levelSelect.ModeDescription, "ModeName ModeExplanation");
		Nest(levelSelect, levelSelect.ModeStats, "ModeRank ModeProgression Stars ModeReward ModeCost ModeLevel");
		Nest(levelSelect, levelSelect.OneTimePurchaseScreen, "OneTimePurchaseItems");
		foreach (dfSprite talk in levelSelect.BossSmackTalk)
			talk.IsVisible = false;
		// A portrait shows once its mode is chosen.
		foreach (dfSprite portrait in levelSelect.GangPortraits)
			portrait.IsVisible = false;
		levelSelect.PolicePortrait.IsVisible = false;
	}

	/// <summary>
	/// The career ladder: a draggable container of nodes, each locked, unlocked or selected.
	/// </summary>
	static Ladder BuildLadder(Transform parent)
	{
		dfSprite sprite = SceneKit.Control<dfSprite>("Ladder", parent);
		Ladder ladder = sprite.gameObject.AddComponent<Ladder>();
		ladder.thisSprite = sprite;
		ladder.ContainerParent = SceneKit.Control<dfSprite>("ContainerParent", sprite.transform);
		ladder.ContainerParent.Size = new Vector2(800, 300);
		ladder.Container = SceneKit.Control<dfSprite>("Container", ladder.ContainerParent.transform);
		ladder.Container.Size = new Vector2(2400, 300);
		ladder.ladderDrag = ladder.Container.gameObject.AddComponent<LadderDrag>();
		ladder.ladderDrag.thisSprite = ladder.Container;
		ladder.Tile = SceneKit.Control<dfSprite>("Tile", sprite.transform);
		ladder.Tile.Size = new Vector2(100, 100);
		ladder.Tile.IsVisible = false;
		for (int i = 0; i < 12; i++)
		{
			dfSprite node = SceneKit.Control<dfSprite>("Level " + (i + 1), ladder.Container.transform);
			node.Position = new Vector2(i * 200, 0);
			LadderNode ladderNode = node.gameObject.AddComponent<LadderNode>();
			ladderNode.thisSprite = node;
			ladderNode.Locked = SceneKit.Control<dfSprite>("Locked", node.transform);
			ladderNode.Unlocked = SceneKit.Control<dfSprite>("Unlocked", node.transform);
			ladderNode.Selected = SceneKit.Control<dfSprite>("Selected", node.transform);
			ladder.ladderNodes.Add(ladderNode);
		}
		return ladder;
	}

	/// <summary>
	/// A car of the showroom: its whole and silhouette shapes, and customizable parts of two or more
	/// variations each, near enough to the camera for their buttons.
	/// </summary>
	static GameObject GarageModel(string name, Transform parent)
	{
		GameObject model = SceneKit.Obj(name, parent);
		SceneKit.Obj("Normal", model.transform);
		SceneKit.Obj("Silhouette", model.transform);
		CustomizableCar car = model.AddComponent<CustomizableCar>();
		float[] xs = { -1, 1, -1, 1 };
		float[] zs = { 1.5f, 1.5f, -1.5f, -1.5f };
		for (int i = 0; i < 4; i++)
			car.Wheels.Add(Part(model.transform, "Wheel " + (i + 1), new Vector3(xs[i], 0.3f, zs[i]), 3));
		car.Spoilers.Add(Part(model.transform, "Spoiler", new Vector3(0, 1.2f, -2), 2));
		car.Neon.Add(Part(model.transform, "Neon", new Vector3(0, 0, 0), 2));
		car.Engine.Add(Part(model.transform, "Engine", new Vector3(0, 0.8f, 0.5f), 2));
		car.Intake.Add(Part(model.transform, "Intake", new Vector3(0, 1, 0.5f), 2));
		car.Brake.Add(Part(model.transform, "Brake", new Vector3(-1, 0.3f, -1.5f), 2));
		car.Nitro.Add(Part(model.transform, "Nitro", new Vector3(0, 0.5f, -2), 2));
		car.Body.Add(Part(model.transform, "Body", new Vector3(0, 1, 0), 2));
		model.SetActive(false);
		return model;
	}

	static CustomizableCar.CarPart Part(Transform car, string name, Vector3 position, int variations)
	{
		CustomizableCar.CarPart part = new CustomizableCar.CarPart();
		part.Item = SceneKit.Obj(name, car, position);
		part.CamPosition = SceneKit.Obj(name + " View", car, position + new Vector3(0, 1, -2)).transform;
		part.CamPosition.LookAt(part.Item.transform);
		for (int i = 0; i < variations; i++)
			part.Variations.Add(SceneKit.Obj(name + " " + (char)('A' + i), part.Item.transform));
		return part;
	}
}
