using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// The game's three scenes, built in code from the real classes and filled as the serializer
/// would. Art is a blank placeholder. Registered in build order: Title (0), Garage, World.
/// </summary>
public static partial class Scenes
{
	public static readonly string[] CarNames = { "Falcon", "Viper", "Titan" };

	// One gang for each four career levels up to MaxLevel 25: (25-1)/4 = 6.
	static readonly string[] GangNames = { "Street Kings", "Night Riders", "Iron Wolves", "Red Dragons", "Ghost Crew", "Steel Sharks", "Black Aces" };

	public static void Register()
	{
		EngineHost.RegisterScene("Title", BuildTitle);
		EngineHost.RegisterScene("Garage", BuildGarage);
		EngineHost.RegisterScene("World", BuildWorld);
	}

	static void BuildTitle()
	{
		BuildAccount(false);
		BuildTutorials();
		dfSprite screen = SceneKit.Control<dfSprite>("TitleScreen", null);
		LoadGarage title = screen.gameObject.AddComponent<LoadGarage>();
		title.Play = SceneKit.Control<dfButton>("Play", screen.transform);
		title.Play.Text = "Tap to play";
		title.Loading = SceneKit.Control<dfSprite>("Loading", screen.transform);
		title.Loading.gameObject.AddComponent<LoadingRotate>();
		SceneKit.Hide(title.Loading);
		SceneKit.FillAll();
	}

	// ---- Shared by every scene: the account's data and the tutorials ----

	static Account BuildAccount(bool raceModels)
	{
		Account account = SceneKit.Add<Account>("Account");
		account.publicationCodes = new Account.Publication {
			PackageName = "com.example.racing", InterstitialAndroid = "interstitial-1", houseAd = "house-1",
			FACEBOOK_URL = "https://www.facebook.com/dialog/feed", FACEBOOK_APP_ID = "1234567890"
		};
		account.settings = new Account.Settings();
		account.Colors = new List<Texture2D> { SceneKit.Texture("Red"), SceneKit.Texture("Blue"), SceneKit.Texture("Black") };
		account.UpgradePresets.Add(new Account.UpgradePreset { values = new List<int> { 5, 5, 5, 5, 5 } });
		account.OneTimePurchases.Add(new Account.OneTimePurchaseItem { Name = "Nitro Tank x2", Cost = 500 });
		account.OneTimePurchases.Add(new Account.OneTimePurchaseItem { Name = "Nitro Refill x2", Cost = 500 });
		account.Cars.Add(Car(CarNames[0], 5000, 50, 1, new float[] { 130, 150, 3200, 3800, 2200, 2600, 6, 8, 3, 5 }));
		account.Cars.Add(Car(CarNames[1], 10000, 100, 1, new float[] { 140, 165, 3600, 4600, 2400, 3000, 7, 10, 4, 6 }));
		account.Cars.Add(Car(CarNames[2], 20000, 200, 3, new float[] { 150, 180, 4200, 6000, 2800, 4000, 8, 15, 5, 10 }));
		foreach (string gang in GangNames)
			account.Career.Add(new Account.Gang { Name = gang, BossSkin = SceneKit.Texture(gang + " Boss"), MemberSkin = SceneKit.Texture(gang + " Member"), Body = new Material(gang + " Body") });
		if (raceModels)
			foreach (Account.Car car in account.Cars)
				car.Model = RaceCar(car.Name);
		foreach (Account.Gang gang in raceModels ? account.Career : new List<Account.Gang>())
		{
			gang.CarType = AICar(gang.Name + " Boss", gang.Body);
			for (int i = 0; i < 3; i++)
				gang.CarTypes.Add(AICar(gang.Name + " " + (i + 1), gang.Body));
		}
		return account;
	}

	static Account.Car Car(string name, int price, int diamonds, int level, float[] s)
	{
		return new Account.Car {
			Name = name, Price = price, DiamondPrice = diamonds, LevelRequired = level, ImportTime = 60,
			StartSpeed = s[0], EndSpeed = s[1], StartTorque = s[2], EndTorque = s[3], StartBrake = s[4], EndBrake = s[5],
			StartNitro = s[6], EndNitro = s[7], StartHealth = s[8], EndHealth = s[9],
			MenuMaterial = new Material(name + " Paint"), customizeValues = new Account.CustomizeValues()
		};
	}

	static readonly string[][] tutorials = {
		new[] { "Start", "CheckTutorial", "ShowIntro" },
		new[] { "Gang Tutorial", "CheckTutorialAtStart", "ExplainControlsNew", "EndRaceLogic", "ShowGangRewardScreenNew" },
		new[] { "Car Dealer", "startGarage", "ExplainCarDealer", "UnlockCar", "GangIntroduction" }
	};

	static readonly string[][] tips = {
		new[] { "Open Upgrade", "OpenUpgrade", "ExplainUpgradesNew" },
		new[] { "Open Customize", "OpenCustomize", "ExplainCustomizeNew" },
		new[] { "Open Level Select", "showLevelSelect", "ExplainLevelSelectNew" }
	};

	// The panels that reveal their text, with what they say.
	static readonly Dictionary<string, string> panelTexts = new Dictionary<string, string> {
		{ "T_TextA", "Welcome, officer. The streets belong to the gangs. Take them back." },
		{ "T_ExplainControls", "Use the arrows to steer. Hold the gas to go." },
		{ "T_ExplainCatchTheCriminal", "Ram the criminal's car to take him down." },
		{ "T_CriminalRewardScreen", "Well done. Here is your reward." },
		{ "T_ItemCustomization", "Spend your reward on a new look." },
		{ "T_TextB", "Next: a prisoner transport." },
		{ "T_PrisonerTransportRewardScreen", "The prisoner arrived safely." },
		{ "T_ExplainCarDealer", "This is the car dealer. Buy your first car." },
		{ "T_GangIntroduction", "The gangs rule the city." },
		{ "T_GangIntroductionPart2", "Beat their members, then their boss." },
		{ "T_ExplainGangRaces", "Finish first to beat the gang." },
		{ "T_GangRewardScreen", "You beat them." },
		{ "T_GangRewardScreenPart2", "Now race them for real." },
		{ "T_DifficultRaceEndScreen", "Upgrade your car to win." },
		{ "T_ExplainUpgrades", "Upgrades make your car faster." },
		{ "T_GangRace", "Race the gang now." },
		{ "T_GangReward", "Your first gang win." }
	};

	static TutorialManager BuildTutorials()
	{
		TutorialManager manager = SceneKit.Add<TutorialManager>("TutorialManager");
		foreach (string[] t in tutorials)
			manager.Tutorials.Add(Tutorial(t));
		foreach (string[] t in tips)
			manager.StandAloneTutorials.Add(Tutorial(t));
		foreach (FieldInfo f in typeof(TutorialManager).GetFields().Where(f => f.FieldType == typeof(dfSprite)))
		{
			dfSprite panel = SceneKit.Control<dfSprite>(f.Name, manager.transform);
			panel.IsVisible = false;
			f.SetValue(manager, panel);
			string text;
			if (panelTexts.TryGetValue(f.Name, out text))
			{
				TutorialText reveal = panel.gameObject.AddComponent<TutorialText>();
				reveal.TextToShow = SceneKit.Control<dfLabel>("Text", panel.transform);
				reveal.TextToShow.Text = text;
			}
		}
		return manager;
	}

	static TutorialManager.Tutorial Tutorial(string[] t)
	{
		TutorialManager.Tutorial tutorial = new TutorialManager.Tutorial { Name = t[0] };
		for (int i = 1; i < t.Length; i += 2)
			tutorial.Events.Add(new TutorialManager.Tutorial.Event { TriggerMethod = t[i], TargetMethod = t[i + 1] });
		return tutorial;
	}

	static TopBar BuildTopBar(string name, Transform parent)
	{
		dfSprite bar = SceneKit.Control<dfSprite>(name, parent);
		TopBar topBar = bar.gameObject.AddComponent<TopBar>();
		topBar.FuelBar = SceneKit.Control<dfLabel>("FuelBar", bar.transform);
		topBar.LevelText = SceneKit.Control<dfLabel>("LevelText", bar.transform);
		topBar.Level = SceneKit.Control<dfProgressBar>("Level", bar.transform);
		topBar.Credits = SceneKit.Control<dfLabel>("Credits", bar.transform);
		topBar.Diamonds = SceneKit.Control<dfLabel>("Diamonds", bar.transform);
		topBar.BackButton = SceneKit.Control<dfButton>("BackButton", bar.transform);
		topBar.cashAnimationStart = Tween<dfTweenVector2>("cashAnimationStart", bar.transform);
		topBar.cashAnimationEnd = Tween<dfTweenVector2>("cashAnimationEnd", bar.transform);
		topBar.diamondAnimationStart = Tween<dfTweenVector2>("diamondAnimationStart", bar.transform);
		topBar.diamondAnimationEnd = Tween<dfTweenVector2>("diamondAnimationEnd", bar.transform);
		SceneKit.Bind(topBar.cashAnimationStart, topBar.ContinueCashAnimation);
		SceneKit.Bind(topBar.diamondAnimationStart, topBar.ContinueDiamondAnimation);
		return topBar;
	}

	static T Tween<T>(string name, Transform parent) where T : Component
	{
		return (T)SceneKit.Tween(typeof(T), name, parent);
	}

	/// <summary>
	/// Moves the controls held in the named fields of owner under parent, as the scene nests them.
	/// </summary>
	static void Nest(object owner, dfControl parent, string fields)
	{
		foreach (string name in fields.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
		{
			object value = owner.GetType().GetField(name).GetValue(owner);
			IEnumerable<Component> items = value is Component ? new[] { (Component)value } : ((System.Collections.IEnumerable)value).Cast<Component>();
			foreach (Component c in items)
				c.transform.parent = parent.transform;
		}
	}

	static dfControl ControlOf(object owner, string field)
	{
		return (dfControl)owner.GetType().GetField(field).GetValue(owner);
	}

	static void HideFields(object owner, string fields)
	{
		foreach (string name in fields.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			ControlOf(owner, name).IsVisible = false;
	}
}
