/*
 * Holds the player's profile for a Unity racing game in one MonoBehaviour: currency, fuel,
 * experience, progress in each mode, settings and a list of cars with upgrades and customizations,
 * all stored in PlayerPrefs. Start calls startAccount, which sets the static instance, loads every
 * value from PlayerPrefs and refreshes the top bar. In a Garage scene it then starts the tutorial,
 * garage, level select and message systems in that order. MiniSave writes only the account-wide
 * values, while Save adds the current car, every car's keys, one-time purchases, the game state
 * and the tutorial's own save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Account : MonoBehaviour
{
	/// <summary>
	/// Stored in PlayerPrefs by its integer position, so reordering or inserting members changes
	/// which mode a saved value restores; a missing key restores position 0, TakedownRace.
	/// </summary>
	public enum GameState
	{
		TakedownRace,
		MarkedMan,
		GangTutorial,
		GangRace,
		BossRace,
		TutorialCatchTheCriminal,
		TutorialPrisonerTransport
	}

	public enum LevelRanks
	{
		Nobody,
		Novice,
		Beginner,
		Intermediate,
		Advanced,
		Expert
	}

	public enum VideoState
	{
		None,
		Fuel,
		DoubleReward,
		FreeMoney
	}

	/// <summary>
	/// Serializable so the values can be edited on the component in the Unity inspector; no code in
	/// this class reads them.
	/// </summary>
	[Serializable]
	public class Publication
	{
		public string PackageName;

		public string InterstitialAndroid;

		public string Supersonic;

		public string houseAd;

		public string fullscreenHouseAd;

		public string AnalyticsID;

		public string FACEBOOK_APP_ID;

		public string FACEBOOK_URL;
	}

	[Serializable]
	public class Gang
	{
		public string Name;

		public GameObject CarType;

		public List<GameObject> CarTypes = new List<GameObject>();

		public Texture2D BossSkin;

		public Texture2D MemberSkin;

		public Material Body;
	}

	[Serializable]
	public class Settings
	{
		public bool muteMusic = false;

		public bool muteSound = false;

		public bool useControls = true;

		public bool autoDrift = true;
	}

	[Serializable]
	public class UpgradePreset
	{
		public List<int> values = new List<int>();
	}

	/// <summary>
	/// Per-car data keyed in PlayerPrefs by Name, so two cars with the same Name would read and
	/// write the same keys. Only the upgrades, unlock state, decal, bought time and day, import
	/// flag, color, neon, spoiler and wheel are stored; the other fields keep their inspector
	/// values.
	/// </summary>
	[Serializable]
	public class Car
	{
		public string Name;

		public GameObject Model;

		public GameObject GarageModel;

		public string Logo;

		public float StartSpeed = 0f;

		public float EndSpeed = 0f;

		public float StartTorque = 0f;

		public float EndTorque = 0f;

		public float StartBrake = 0f;

		public float EndBrake = 0f;

		public float StartHandBrake = 0f;

		public float EndHandBrake = 0f;

		public float StartNitro = 0f;

		public float EndNitro = 0f;

		/// <summary>
		/// NonSerialized keeps these rates out of the inspector and scene data, so every car starts
		/// with the 0.1 written here.
		/// </summary>
		[NonSerialized]
		public float NitroBurnRate = 0.1f;

		[NonSerialized]
		public float NitroFillRate = 0.1f;

		public float Nitro = 0f;

		public float StartHealth = 0f;

		public float EndHealth = 0f;

		public int HealthUpgrade = 1;

		public int PowerUpgrade = 1;

		public int TorqueUpgrade = 1;

		public float BrakeUpgrade = 1f;

		public float HandBrakeUpgrade = 1f;

		public float NitroUpgrade = 1f;

		public int UpgradePreset = 0;

		public float scoreMultiplier;

		public bool Unlocked = false;

		public int Price;

		public int DiamondPrice;

		public int LevelRequired;

		public bool inImport = false;

		public bool ImportedAndNotSeen = false;

		public float ImportTime;

		public float boughtTime = 0f;

		public int boughtDay = 0;

		public Material MenuMaterial;

		public int CarColor = 0;

		public List<Texture2D> Decals = new List<Texture2D>();

		public int SelectedDecal = 0;

		/// <summary>
		/// Load and Save read and write its Neon, Spoiler and Wheel for every car; its CarColor,
		/// Decal and Exhaust are not stored by this class.
		/// </summary>
		public Account.CustomizeValues customizeValues;
	}

	[Serializable]
	public class CustomizeValues
	{
		public int CarColor = 0;

		public int Decal = 0;

		public int Exhaust = 0;

		public int Neon = 0;

		public int Spoiler = 0;

		public int Wheel = 0;
	}

	[Serializable]
	public class OneTimePurchaseItem
	{
		public string Name;

		public int Cost;

		public bool Bought;
	}

	/// <summary>
	/// Set in startAccount rather than on creation, so code that reads it before this component's
	/// Start has run finds it unset.
	/// </summary>
	public static Account instance;

	public Account.Publication publicationCodes;

	public Account.VideoState videoState;

	public Account.Settings settings;

	public Account.GameState gameState;

	public AnimationCurve upgradeCurve;

	[NonSerialized]
	public int speedDifference;

	[NonSerialized]
	public int torqueDifference;

	[NonSerialized]
	public int brakeDifference;

	[NonSerialized]
	public float nitroDifference;

	[NonSerialized]
	public float healthDifference;

	public int Money;

	public bool Ads;

	public int Experience;

	public int Diamonds;

	/// <summary>
	/// Money earned in the current race; GiveDoekoez adds it to Money and then clears it.
	/// </summary>
	public int currentRaceDoekoez;

	public int CurrentDailyReward;

	public int LastLoginDay;

	public int CurrentCar;

	public Material CarBody;

	public TopBar topBar;

	public int PricePerSpeed;

	public int PricePerTorque;

	public int PricePerBrake;

	public float PricePerNitro;

	public float PricePerHealth;

	public Material SpoilerMaterial;

	public Material RimMaterial;

	public List<Account.Gang> Career = new List<Account.Gang>();

	[NonSerialized]
	public int startSpeed = 120;

	[NonSerialized]
	public int endSpeed = 180;

	[NonSerialized]
	public int startTorque = 3000;

	[NonSerialized]
	public int endTorque = 6000;

	[NonSerialized]
	public int startBrake = 2000;

	[NonSerialized]
	public int endBrake = 4000;

	[NonSerialized]
	public float nitroStart = 5f;

	[NonSerialized]
	public float nitroEnd = 15f;

	[NonSerialized]
	public float StartHealth = 1f;

	[NonSerialized]
	public float EndHealth = 10f;

	public int PlayerLevel = 1;

	[NonSerialized]
	public int ExpPerLevel = 50;

	public int Fuel = 10;

	public int Level = 1;

	public int LevelRace = 1;

	public int LevelTimed = 1;

	public int LevelMarked = 1;

	public int LevelCareer = 1;

	public int MaxLevel = 25;

	[NonSerialized]
	public int baseReward = 100;

	[NonSerialized]
	public int RewardPerLevel = 50;

	public List<Account.UpgradePreset> UpgradePresets = new List<Account.UpgradePreset>();

	public List<Account.Car> Cars = new List<Account.Car>();

	public List<Texture2D> Colors = new List<Texture2D>();

	public List<Account.OneTimePurchaseItem> OneTimePurchases = new List<Account.OneTimePurchaseItem>();

	/// <summary>
	/// Account setup runs first so the garage systems find loaded data. They are started only when
	/// the scene name contains "Garage", and each of the four must exist there, because a missing
	/// one leaves the cast null and the call throws.
	/// </summary>
	private void Start()
	{
		startAccount();
		if (Application.loadedLevelName.Contains("Garage"))
		{
			(FindObjectOfType(typeof(TutorialManager)) as TutorialManager).StartTutorialManager();
			(FindObjectOfType(typeof(Garage)) as Garage).startGarage();
			(FindObjectOfType(typeof(LevelSelect)) as LevelSelect).startLevelSelect();
			(FindObjectOfType(typeof(MessageSystem)) as MessageSystem).StartMessageSystem();
		}
	}

	public void startAccount()
	{
		instance = this;
		Load();
		topBar = FindObjectOfType(typeof(TopBar)) as TopBar;
		if (topBar != null)
		{
			topBar.UpdateTopBar();
		}
	}

	/// <summary>
	/// Each key has a default for when it is absent, so a first launch gives 0 money, 10 fuel,
	/// level 1 in every mode, music and sound on and controls enabled.
	/// </summary>
	public void Load()
	{
		Money = PlayerPrefs.GetInt("Money", 0);
		Fuel = PlayerPrefs.GetInt("Fuel", 10);
		Diamonds = PlayerPrefs.GetInt("Diamonds", 0);
		LevelRace = PlayerPrefs.GetInt("LevelRace", 1);
		LevelTimed = PlayerPrefs.GetInt("LevelTimed", 1);
		LevelMarked = PlayerPrefs.GetInt("LevelMarked", 1);
		LevelCareer = PlayerPrefs.GetInt("LevelCareer", 1);
		PlayerLevel = PlayerPrefs.GetInt("PlayerLevel", 1);
		Experience = PlayerPrefs.GetInt("Experience", 0);
		CurrentDailyReward = PlayerPrefs.GetInt("CurrentDailyReward", 0);
		// Defaulting to yesterday's day of the year makes a first launch look one day after the
		// last login; on the first of January the default is 0.
		LastLoginDay = PlayerPrefs.GetInt("LastLoginDay", DateTime.Now.DayOfYear - 1);
		// With no saved choice, the last car in Cars is selected.
		CurrentCar = PlayerPrefs.GetInt("CurrentCar", Cars.Count - 1);
		Ads = Convert.ToBoolean(PlayerPrefs.GetInt("Ads", 0));
		settings.useControls = Convert.ToBoolean(PlayerPrefs.GetInt("UseControls", 1));
		settings.muteMusic = Convert.ToBoolean(PlayerPrefs.GetInt("muteMusic", 0));
		settings.muteSound = Convert.ToBoolean(PlayerPrefs.GetInt("muteSound", 0));
		// In the Unity editor, sound and music are muted after every load, whatever was saved.
		if (Application.isEditor)
		{
			settings.muteSound = true;
			settings.muteMusic = true;
		}
		// Missing upgrade keys load as 0, replacing the field initializers. A car with no saved
		// color gets a random index into Colors, which Save then writes, so the color stays the
		// same on later loads.
		for (int i = 0; i < Cars.Count; i++)
		{
			Cars[i].PowerUpgrade = PlayerPrefs.GetInt(Cars[i].Name + "PowerUpgrade", 0);
			Cars[i].TorqueUpgrade = PlayerPrefs.GetInt(Cars[i].Name + "TorqueUpgrade", 0);
			Cars[i].BrakeUpgrade = PlayerPrefs.GetFloat(Cars[i].Name + "BrakeUpgrade", 0f);
			Cars[i].HealthUpgrade = PlayerPrefs.GetInt(Cars[i].Name + "HealthUpgrade", 0);
			Cars[i].NitroUpgrade = PlayerPrefs.GetFloat(Cars[i].Name + "NitroUpgrade", 0f);
			Cars[i].Unlocked = Convert.ToBoolean(PlayerPrefs.GetInt(Cars[i].Name + "Unlocked", 0));
			Cars[i].SelectedDecal = PlayerPrefs.GetInt(Cars[i].Name + "Decal", 0);
			Cars[i].boughtTime = PlayerPrefs.GetFloat(Cars[i].Name + "boughtTime", 0f);
			Cars[i].boughtDay = PlayerPrefs.GetInt(Cars[i].Name + "boughtDay", 0);
			Cars[i].inImport = Convert.ToBoolean(PlayerPrefs.GetInt(Cars[i].Name + "inImport", 0));
			Cars[i].CarColor = PlayerPrefs.GetInt(Cars[i].Name + "CarColor", UnityEngine.Random.Range(0, Colors.Count));
			Cars[i].customizeValues.Neon = PlayerPrefs.GetInt(Cars[i].Name + "Neon", 0);
			Cars[i].customizeValues.Spoiler = PlayerPrefs.GetInt(Cars[i].Name + "Spoiler", 0);
			Cars[i].customizeValues.Wheel = PlayerPrefs.GetInt(Cars[i].Name + "Wheel", 0);
		}
		gameState = (Account.GameState)PlayerPrefs.GetInt("GameState", 0);
	}

	/// <summary>
	/// Writes only account-wide values; CurrentCar, per-car data, one-time purchases and the game
	/// state are written only by Save.
	/// </summary>
	public void MiniSave()
	{
		PlayerPrefs.SetInt("Money", Money);
		PlayerPrefs.SetInt("Fuel", Fuel);
		PlayerPrefs.SetInt("Diamonds", Diamonds);
		PlayerPrefs.SetInt("LevelRace", LevelRace);
		PlayerPrefs.SetInt("LevelTimed", LevelTimed);
		PlayerPrefs.SetInt("LevelMarked", LevelMarked);
		PlayerPrefs.SetInt("LevelCareer", LevelCareer);
		PlayerPrefs.SetInt("Experience", Experience);
		PlayerPrefs.SetInt("PlayerLevel", PlayerLevel);
		PlayerPrefs.SetInt("Ads", Convert.ToInt32(Ads));
		PlayerPrefs.SetInt("UseControls", Convert.ToInt32(settings.useControls));
		PlayerPrefs.SetInt("muteMusic", Convert.ToInt32(settings.muteMusic));
		PlayerPrefs.SetInt("muteSound", Convert.ToInt32(settings.muteSound));
		PlayerPrefs.SetInt("CurrentDailyReward", CurrentDailyReward);
		PlayerPrefs.SetInt("LastLoginDay", LastLoginDay);
	}

	public void Save()
	{
		MiniSave();
		PlayerPrefs.SetInt("CurrentCar", CurrentCar);
		for (int i = 0; i < Cars.Count; i++)
		{
			PlayerPrefs.SetInt(Cars[i].Name + "PowerUpgrade", Cars[i].PowerUpgrade);
			PlayerPrefs.SetInt(Cars[i].Name + "TorqueUpgrade", Cars[i].TorqueUpgrade);
			PlayerPrefs.SetFloat(Cars[i].Name + "BrakeUpgrade", Cars[i].BrakeUpgrade);
			PlayerPrefs.SetInt(Cars[i].Name + "HealthUpgrade", Cars[i].HealthUpgrade);
			PlayerPrefs.SetFloat(Cars[i].Name + "NitroUpgrade", Cars[i].NitroUpgrade);
			PlayerPrefs.SetInt(Cars[i].Name + "Unlocked", Convert.ToInt32(Cars[i].Unlocked));
			// A selected decal whose "DecalUnlocked" key for this car and index is 0 or absent is
			// reset to decal 0 before saving. For example, a car named A with decal 3 keeps it
			// only if the key "ADecalUnlocked3" is nonzero.
			if (PlayerPrefs.GetInt(Cars[i].Name + "DecalUnlocked" + Cars[i].SelectedDecal, 0) == 0)
			{
				Cars[i].SelectedDecal = 0;
			}
			PlayerPrefs.SetInt(Cars[i].Name + "Decal", Cars[i].SelectedDecal);
			PlayerPrefs.SetFloat(Cars[i].Name + "boughtTime", Cars[i].boughtTime);
			PlayerPrefs.SetInt(Cars[i].Name + "boughtDay", Cars[i].boughtDay);
			PlayerPrefs.SetInt(Cars[i].Name + "inImport", Convert.ToInt32(Cars[i].inImport));
			PlayerPrefs.SetInt(Cars[i].Name + "CarColor", Cars[i].CarColor);
			PlayerPrefs.SetInt(Cars[i].Name + "Neon", Cars[i].customizeValues.Neon);
			PlayerPrefs.SetInt(Cars[i].Name + "Spoiler", Cars[i].customizeValues.Spoiler);
			PlayerPrefs.SetInt(Cars[i].Name + "Wheel", Cars[i].customizeValues.Wheel);
		}
		// Purchases are keyed by list index, not by Name, so reordering OneTimePurchases shifts
		// which item each saved flag belongs to.
		for (int j = 0; j < OneTimePurchases.Count; j++)
		{
			PlayerPrefs.SetInt("OneTimePurchases" + j.ToString() + "Bought", Convert.ToInt32(OneTimePurchases[j].Bought));
		}
		PlayerPrefs.SetInt("GameState", (int)gameState);
		// Needs TutorialManager.instance to be set; otherwise this throws after all the keys above
		// have been written.
		TutorialManager.instance.Save();
	}

	/// <summary>
	/// The race money is cleared only after Save, so the saved Money already includes it; if Save
	/// throws, the amount stays in currentRaceDoekoez.
	/// </summary>
	public void GiveDoekoez()
	{
		Money += currentRaceDoekoez;
		Save();
		currentRaceDoekoez = 0;
	}

	/// <summary>
	/// Days from a saved day of the year to today. A day later in the year than today was last year.
	/// </summary>
	public static int DaysSince(int dayOfYear)
	{
		// For example, on day 10 of a year that follows a 365-day year, a saved day 360 gives 10 +
		// 365 - 360 = 15, while a saved day 5 gives 5. The length of the previous year decides
		// between 365 and 366.
		DateTime now = DateTime.Now;
		if (dayOfYear > now.DayOfYear)
			return now.DayOfYear + (DateTime.IsLeapYear(now.Year - 1) ? 366 : 365) - dayOfYear;
		return now.DayOfYear - dayOfYear;
	}

	/// <summary>
	/// The price grows with the fuel missing from 10 and with Level: with Fuel 7 and Level 2 it is
	/// (10 - 7) * 100 = 300, and Fuel 10 costs 0.
	/// </summary>
	public int GetFuelPrice()
	{
		return (10 - Fuel) * (Level * 50);
	}

	/// <summary>
	/// Copies the current mode's progress into Level. BossRace and GangRace share LevelCareer, and
	/// the two tutorial states leave Level unchanged.
	/// </summary>
	public void SetLevel()
	{
		if (gameState == Account.GameState.MarkedMan)
		{
			Level = LevelMarked;
		}
		else if (gameState == Account.GameState.TakedownRace)
		{
			Level = LevelTimed;
		}
		else if (gameState == Account.GameState.BossRace)
		{
			Level = LevelCareer;
		}
		else if (gameState == Account.GameState.GangRace)
		{
			Level = LevelCareer;
		}
	}

	/// <summary>
	/// Level is not among the keys MiniSave writes, so of these two changes only the added diamond
	/// is persisted.
	/// </summary>
	public void LevelUp()
	{
		Level++;
		Diamonds++;
		MiniSave();
	}

	/// <summary>
	/// Unity calls this when the application quits, so a full Save runs then.
	/// </summary>
	public void OnApplicationQuit()
	{
		Save();
	}

	/// <summary>
	/// Integer division by 1000 with a floor of 1: 500 gives 1, 2500 gives 2 and 999999 gives 999.
	/// </summary>
	public int ConvertDiamonds(int money)
	{
		return money / 1000 == 0 ? 1 : money / 1000;
	}

	/// <summary>
	/// The "C" format follows the current culture. Under a dollar culture, 1234 becomes
	/// "$1,234.00", then "$1,234", then "$1.234", and finally "1.234", so thousands are separated
	/// by dots. Under other cultures the symbol or separators can differ and stay in the result.
	/// </summary>
	public string ConvertMoney(int money)
	{
		string result = money.ToString("C");
		result = result.Replace(".00", string.Empty);
		result = result.Replace(",", ".");
		result = result.Replace("$", string.Empty);
		return result;
	}

	/// <summary>
	/// Same replacements as ConvertMoney in a different order. The result is the same because the
	/// replaced strings do not overlap.
	/// </summary>
	public string ConvertScore(int score)
	{
		string result = score.ToString("C");
		result = result.Replace(".00", string.Empty);
		result = result.Replace("$", string.Empty);
		result = result.Replace(",", ".");
		return result;
	}

	/// <summary>
	/// Only writes a log line; it does not change videoState or Fuel, and it grants no reward.
	/// </summary>
	public void VideoAd()
	{
		Debug.Log("VideoAd");
	}
}
