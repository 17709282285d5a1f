/*
 * Runs the garage menu scene. Panels and popups are shown and hidden through fades. Four tabs
 * (customize, upgrade, car dealer, owned cars) work on the Account singleton's car list, and cars,
 * decals and stat upgrades are bought with its money and diamonds. startGarage must run first: it
 * sets the static instance, resets which panels are visible, selects the equipped car and may
 * raise the rate, daily reward and special offer popups. The dealer browses the list by
 * currentCarSelected and the owned-cars view by currentPlateauIndex, while currentPopUpWindow
 * holds the one popup the Back key closes. Each frame Update polls the escape key, the decal
 * scroll, the car import countdown and the special offer timer.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System;
public class Garage : MonoBehaviour {


	/// <summary>
	/// Assigned in startGarage rather than when the component loads, so code that reads it before
	/// startGarage has run sees null or an earlier instance.
	/// </summary>
	public static Garage instance;

	/// <summary>
	/// The car the dealer and upgrade views act on. ShowCarDealer, SelectCar, EquipCar and
	/// EquipCarInDealer keep it equal to Account.instance.Cars[currentCarSelected]; SetUpgrades,
	/// SetUpgradePrices, Upgrade and the Select part methods read only this field.
	/// </summary>
	private Account.Car currentCar;

	public dfLabel Credits;

	public GameObject GarageModel;
	public GameObject ShowroomModel;
	public GameObject DealerModel;

	private GameObject currentModel;

	public dfSprite GarageUI;
	public CustomizeMenu customizeMenu;

	public dfSprite MenuBar;
	public dfSprite CustomizeMenuScreen;
	public dfSprite UpgradeMenu;
	public dfSprite UpgradeBar;
	public dfSprite CarStats;
	public dfSprite UpgradeLevel;
	public dfSprite Description;
	public dfSprite CarDealerMenu;
	public dfSprite CarDealerBar;
	public dfButton BuyButton;
	public dfButton DiamondButton;
	public dfButton LevelRequiredButton;
	public dfButton EquipButton;
	public dfButton EquippedButton;
	public dfButton ImportTimer;
	public dfSprite CarsOwnedMenu;
	public dfSprite CarsOwnedBar;
	public dfSprite TabBar;
	public dfButton TabCustomize;
	public dfButton TabUpgrade;
	public dfButton TabCarDealer;
	public dfButton TabCarsOwned;
	public dfButton TabPlay;
	public dfSprite TopBarInactive;
	public dfSprite TabBarInactive;
	public dfSprite CarDealerInactive1;
	public dfSprite CarDealerInactive2;
	public dfSprite CarDealerInactive3;
	public dfSprite TabBarInactive2;
	public dfSprite NavigatorInactive;

	public dfButton CarDealerLeft;
	public dfButton CarDealerRight;

	public dfLabel TestLabel;

	public dfSprite DailyRewardScreen;
	/// <summary>
	/// One control per reward day, in order. The list's Count is the longest streak OpenDailyReward
	/// allows, and each entry needs children named "Collected" and "NotCollected".
	/// </summary>
	public List<dfControl> DailyRewards = new List<dfControl>();
	public dfLabel DailyRewardEarned;
	public dfLabel DailyRewardLost;
	public dfLabel DailyRewardMax;

	public dfSprite SpecialOffers;
	public dfSprite SpecialPage1;
	public dfSprite SpecialPage2;
	public dfLabel SpecialTimeLeft;
	/// <summary>
	/// True while the timed special offer is running. It is mirrored in the PlayerPrefs key
	/// "InSpecial" so a restart can resume the countdown.
	/// </summary>
	public bool inSpecial;
	/// <summary>
	/// Seconds since midnight when the offer started. For example, 14:05:30 gives 14*3600+5*60+30 =
	/// 50730.
	/// </summary>
	public int specialStartTime;
	/// <summary>
	/// Day of the year the offer started. Update ends the offer once Account.DaysSince reports a
	/// later day.
	/// </summary>
	public int specialStartDay;
	/// <summary>
	/// Length of the offer in seconds, so 300 is five minutes. As a public field, a value set in
	/// the inspector replaces this default.
	/// </summary>
	public int specialDuration = 300;
	public dfButton SpecialPage2Button;
	public dfLabel SpecialTimerButtonLabel;

	public dfSprite QuitScreen;
	public dfSprite FadeScreen;
	public dfSprite LoadingScreen;
	public dfLabel LoadingScreenModeDescription;
	public dfLabel LoadingScreenDescription;

	/// <summary>
	/// Index into Account.instance.Cars of the car shown in the dealer. While the player browses it
	/// can differ from Account.instance.CurrentCar, the equipped car, and leaving the dealer snaps
	/// it back.
	/// </summary>
	private int currentCarSelected;
	private int prevCarSelected;
	/// <summary>
	/// While true, Update counts down the import of the car at currentCarSelected and unlocks it
	/// when time runs out. SelectCarInDealer sets it only for a car in import and clears it in
	/// every other case.
	/// </summary>
	private bool updateImportTimer;

	public dfSprite PaintBar;
	public dfCoverflow CarPaintScroll;
	private int currentPaintSelected;



	public dfCoverflow DecalScroll;
	/// <summary>
	/// Last decal index applied by ChangeDecal. Update compares it with the scroll's selectedIndex
	/// to spot a new pick.
	/// </summary>
	private int currentDecalSelected;
	public dfButton buyDecal;
	public dfLabel priceDecal;
	private int prevDecal;

	public Transform CarOwnedPlateau;
	public dfCoverflow CarOwnedScroll;
	public Transform CarOwnedCamera;
	/// <summary>
	/// Index of the car on the owned-cars plateau. It is kept apart from currentCarSelected, so
	/// browsing there leaves the dealer selection alone.
	/// </summary>
	private int currentPlateauIndex;
	public dfButton customizeButton;
	public dfSprite lockedButton;
	private Vector3 targetRotation;
	private bool turning;
	private float elapsedTime;



	public dfLabel VehicleNameUpgrade;
	public dfLabel VehicleName;
	public dfSprite VehicleLogo;
	public dfSprite LockedItems;
	public dfLabel Price;
	public dfSprite UnlockedItems;
	public dfButton RaceButton;

	public dfProgressBar Power;
	public dfProgressBar PowerExtra;
	public dfProgressBar Torque;
	public dfProgressBar TorqueExtra;
	public dfProgressBar Brake;
	public dfProgressBar BrakeExtra;
	public dfProgressBar Nitro;
	public dfProgressBar NitroExtra;
	public dfProgressBar Health;
	public dfProgressBar HealthExtra;

	public dfProgressBar CarDealerPower;
	public dfProgressBar CarDealerTorque;
	public dfProgressBar CarDealerBrake;
	public dfProgressBar CarDealerNitro;
	public dfProgressBar CarDealerHealth;

	/// <summary>
	/// True while a shop page is open. OpenShop returns early when it is set, and ClosePopupWindow,
	/// CloseShop and CloseFuelShop clear it.
	/// </summary>
	private bool shopOpen = false;
	public dfSprite ShopBuyCoins;
	public dfSprite ShopBuyMoney;
	public dfSprite ShopRefillGas;

	public dfSprite ShopMoneyPage1;
	public dfSprite ShopMoneyPage2;
	public dfSprite ShopCoinsPage1;
	public dfSprite ShopCoinsPage2;

	public dfButton LikeOnFacebook;
	public dfButton LikeOnTwitter;

	public dfLabel FuelPrice;
	public dfLabel FuelPriceFBScreen;

	public dfSprite ShopWindow;
	public dfSprite GoToShop;
	public dfSprite GoToShopForDiamonds;
	public dfSprite GoToShopForFuel;
	public dfSprite EarnMoney;
	public dfButton Facebook;
	public dfButton Twitter;
	public dfSprite RateScreen;
	public dfSprite EndGameScreen;

	public dfFontBase font;
	public Transform GarageBackground;
	public Camera garageCam;
	public AudioSource music;
	public AudioSource upgradeSound;
	public AudioSource buttonSound;
	public AudioSource buySound;

	public dfButton upgradeButton;
	public dfLabel UpgradeAmount;
	public dfLabel UpgradePrice;
	/// <summary>
	/// Which of the five part buttons is chosen, or null for none. Engine maps to Power, Intake to
	/// Torque, Wheel to Brake, Turbo to Nitro and Body to Health in every pricing and purchase
	/// branch.
	/// </summary>
	public dfButton CurrentSelectedUpgrade;
	public dfSprite UpgradeMaxedSprite;

	public dfButton BodyButton;
	public dfSprite BodySelection;
	public dfLabel BodyPrice;
	public dfLabel BodyUpgradeAmount;
	public dfLabel BodyUpgradePriceSoft;
	public dfLabel BodyUpgradePriceHard;

	public dfButton EngineButton;
	public dfSprite EngineSelection;
	public dfLabel EnginePrice;
	public dfLabel EngineUpgradeAmount;
	public dfLabel EngineUpgradePriceSoft;
	public dfLabel EngineUpgradePriceHard;

	public dfButton IntakeButton;
	public dfSprite IntakeSelection;
	public dfLabel IntakePrice;
	public dfLabel IntakeUpgradeAmount;
	public dfLabel IntakeUpgradePriceSoft;
	public dfLabel IntakeUpgradePriceHard;

	public dfButton TurboButton;
	public dfSprite TurboSelection;
	public dfLabel TurboPrice;
	public dfLabel TurboUpgradeAmount;
	public dfLabel TurboUpgradePriceSoft;
	public dfLabel TurboUpgradePriceHard;

	public dfButton WheelButton;
	public dfSprite WheelSelection;
	public dfLabel WheelPrice;
	public dfLabel WheelUpgradeAmount;
	public dfLabel WheelUpgradePriceSoft;
	public dfLabel WheelUpgradePriceHard;

	/// <summary>
	/// -1 means no tab is open; 0 customize, 1 upgrade, 2 car dealer, 3 owned cars. HideTab uses it
	/// to know which panel to take down.
	/// </summary>
	private int tabState = -1;

	/// <summary>
	/// The single popup that Back and ClosePopupWindow close. Opening another popup overwrites it,
	/// and the Close methods clear it only if it still points to their own window.
	/// </summary>
	private dfSprite currentPopUpWindow=null;

	/// <summary>
	/// Time of the last Back. Update ignores a held escape key until escapeCooldown seconds have
	/// passed since then: with Back at t=10 and a cooldown of 1, the next escape counts after t=11.
	/// </summary>
	private float escapeStart;
	private float escapeCooldown = 1f;

	/// <summary>
	/// Entry point for the garage. Call it before any other member, since it sets instance, panel
	/// visibility and the selected car that the rest depends on.
	/// </summary>
	public void startGarage()
	{


		instance = this;

		// OpacityAnimation steps by Time.deltaTime, which is 0 at time scale 0, so fades would
		// never finish if the scale were left paused.
		Time.timeScale = 1f;

		GarageUI.IsVisible = true;
		MenuBar.IsVisible = true;
		CustomizeMenuScreen.IsVisible = false;
		UpgradeMenu.IsVisible = false;
		CarDealerMenu.IsVisible = false;
		CarsOwnedMenu.IsVisible = false;
		QuitScreen.IsVisible = false;
		ShopBuyCoins.IsVisible = false;
		ShopBuyMoney.IsVisible = false;
		ShopRefillGas.IsVisible = false;
		ShopWindow.IsVisible = false;
		DailyRewardScreen.IsVisible = false;
		TopBarInactive.IsVisible = false;
		TabBarInactive.IsVisible = false;
		CarDealerInactive1.IsVisible = false;
		CarDealerInactive2.IsVisible = false;
		CarDealerInactive3.IsVisible = false;
		TabBarInactive2.IsVisible = false;
		NavigatorInactive.IsVisible = false;

		TabBar.IsVisible = false;

		// Resumes an offer saved as running. The current-time defaults passed to GetInt apply only
		// when a key is missing.
		if(Convert.ToBoolean(PlayerPrefs.GetInt("InSpecial",0)))
		{
			DateTime dt = DateTime.Now;
			specialStartTime = PlayerPrefs.GetInt("specialStartTime",dt.Hour*3600+dt.Minute*60+dt.Second);
			specialStartDay = PlayerPrefs.GetInt("specialStartDay",dt.DayOfYear);
			inSpecial = Convert.ToBoolean(PlayerPrefs.GetInt("InSpecial",0));

			SpecialPage2Button.IsVisible = true;
		}

		// Selecting the equipped car first activates its model before colors, parts and the
		// customize menu are applied.
		EquipCarInDealer();
		SetCredits();
		SetSounds();
		SetAllCarColors();
		SetCustomizeParts();
		// The method's own name, "startGarage", is passed through reflection. When the call
		// returns true, none of the popups below open on this visit.
		bool firstTimeDone = TutorialManager.instance.CheckTutorial(MethodBase.GetCurrentMethod().Name);
		customizeMenu.SetCustomize();

		if(!firstTimeDone)
		{

			// The rate prompt needs finished tutorials, no earlier "never rate" or rating, and a
			// RateCounter of at least 3. CloseRate sets the counter back to 0.
			if(TutorialManager.instance.TutorialsCompleted
				&& PlayerPrefs.GetInt("NoRate",0)==0
			   && PlayerPrefs.GetInt("RateCounter",0) >= 3)
			{
				OpenRate();
			}

			// Several popups can open on the same visit. currentPopUpWindow ends up pointing at
			// whichever opened last.
			if(DateTime.Now.DayOfYear != Account.instance.LastLoginDay)
			{
				OpenDailyReward();
			}

			// SpecialOfferCounter counts visits. On the visit where it has reached 3 with no offer
			// running, the timed page 2 opens and the counter resets. Otherwise page 1 opens when
			// money is under 1000 or diamonds under 5, and the counter still goes up. Example:
			// counter 2 with low money opens page 1 and makes it 3; the next visit opens page 2.
			if(PlayerPrefs.GetInt("SpecialOfferCounter",0) >= 3 && !inSpecial)
			{
				OpenSpecialOffer(2);
				PlayerPrefs.SetInt("SpecialOfferCounter",0);
			}
			else if(Account.instance.Money < 1000 || Account.instance.Diamonds < 5)
			{
				OpenSpecialOffer(1);
				PlayerPrefs.SetInt("SpecialOfferCounter",PlayerPrefs.GetInt("SpecialOfferCounter",0)+1);
			}
			else
			{
				PlayerPrefs.SetInt("SpecialOfferCounter",PlayerPrefs.GetInt("SpecialOfferCounter",0)+1);
			}

		}

	}

	/// <summary>
	/// The level select fades out first and the garage UI fades in after it, both in one coroutine.
	/// The tabs are dropped and the main menu bar is shown at once.
	/// </summary>
	public void BackToGarage()
	{
		OpacityAnimationHandler(new OpacityOptions(LevelSelect.instance.LevelSelectUI,GarageUI));
		MenuBar.IsVisible = true;
		CustomizeMenuScreen.IsVisible = false;
		UpgradeMenu.IsVisible = false;
		CarDealerMenu.IsVisible = false;
		CarsOwnedMenu.IsVisible = false;
		TabBar.IsVisible = false;
		tabState = -1;
	}

	public void ShowGarage()
	{
		GarageUI.IsVisible = true;
	}
	public void OpenSpecialOfferPage2()
	{
		OpenSpecialOffer(2);
	}
	/// <summary>
	/// Page 1 is a plain offer. Page 2 is the timed one: the first time it opens it starts and
	/// saves the timer, and later it reloads the saved start so the countdown carries on.
	/// </summary>
	public void OpenSpecialOffer(int page)
	{
		StartCoroutine("OpacityAnimation",new OpacityOptions(null,SpecialOffers));

		if(page==1)
		{
			SpecialPage1.IsVisible = true;
			SpecialPage2.IsVisible = false;
		}
		else if(page==2)
		{
			SpecialPage1.IsVisible = false;
			SpecialPage2.IsVisible = true;

			if(inSpecial)
			{
				DateTime dt = DateTime.Now;
				specialStartTime = PlayerPrefs.GetInt("specialStartTime",dt.Hour*3600+dt.Minute*60+dt.Second);
				specialStartDay = PlayerPrefs.GetInt("specialStartDay",dt.DayOfYear);
			}
			else
			{
				// A new timed offer starts now. Start time, day and the running flag are written
				// to PlayerPrefs so a restart resumes the same countdown.
				DateTime dt = DateTime.Now;
				specialStartTime = dt.Hour*3600+dt.Minute*60+dt.Second;
				specialStartDay = dt.DayOfYear;



				PlayerPrefs.SetInt("specialStartTime",specialStartTime);
				PlayerPrefs.SetInt("specialStartDay",specialStartDay);

				PlayerPrefs.SetInt("InSpecial",1);

				SpecialPage2Button.IsVisible = true;

				inSpecial = true;
			}
		}
		currentPopUpWindow = SpecialOffers;
	}

	/// <summary>
	/// Updates the login streak and redraws the reward icons. Account.DaysSince on the last login
	/// day picks the case: 1 means the player came back the next day, more than 1 means a day was
	/// missed, and any other value changes nothing and leaves the labels as they were.
	/// </summary>
	public void OpenDailyReward()
	{
		int maxDays = DailyRewards.Count;
		if(Account.DaysSince(Account.instance.LastLoginDay)==1)
		{
			// At a full streak the day still counts but cannot go higher, so a flat 5000 money
			// bonus is paid instead. For example, with 7 reward controls and a streak of 7, the
			// player gets 5000 and the streak stays at 7.
			if(Account.instance.CurrentDailyReward==maxDays)
			{
				DailyRewardMax.IsVisible = true;

				Account.instance.Money += 5000;
				Account.instance.topBar.UpdateTopBar();
			}
			else
				DailyRewardMax.IsVisible = false;

			Account.instance.CurrentDailyReward = Mathf.Clamp(Account.instance.CurrentDailyReward + 1,0,maxDays);
			Account.instance.LastLoginDay = DateTime.Now.DayOfYear;

			DailyRewardEarned.IsVisible = true;
			DailyRewardLost.IsVisible = false;

			Account.instance.MiniSave();
		}
		else if(Account.DaysSince(Account.instance.LastLoginDay) > 1)
		{
			// A missed day takes one step off the streak instead of resetting it, and clamping
			// keeps it at 0 or above. A streak of 4 becomes 3.
			Account.instance.CurrentDailyReward = Mathf.Clamp(Account.instance.CurrentDailyReward - 1,0,maxDays);
			Account.instance.LastLoginDay = DateTime.Now.DayOfYear;

			DailyRewardEarned.IsVisible = false;
			DailyRewardLost.IsVisible = true;

			Account.instance.MiniSave();
		}

		// Icon i, counted from 0, shows as collected when i+1 is no more than the streak. With a
		// streak of 3, icons 0, 1 and 2 are collected and the rest are not.
		for(int i = 0;i <DailyRewards.Count;i++)
		{
			if(i+1 <= Account.instance.CurrentDailyReward)
			{
				DailyRewards[i].transform.FindChild("Collected").GetComponent<dfControl>().IsVisible = true;
				DailyRewards[i].transform.FindChild("NotCollected").GetComponent<dfControl>().IsVisible = false;
			}
			else
			{
				DailyRewards[i].transform.FindChild("Collected").GetComponent<dfControl>().IsVisible = false;
				DailyRewards[i].transform.FindChild("NotCollected").GetComponent<dfControl>().IsVisible = true;
			}
		}

		StartCoroutine("OpacityAnimation",new OpacityOptions(null,DailyRewardScreen));
		currentPopUpWindow = DailyRewardScreen;
	}

	public void CloseDailyReward()
	{
		StartCoroutine("OpacityAnimation",new OpacityOptions(DailyRewardScreen,null));
		if(currentPopUpWindow == DailyRewardScreen) currentPopUpWindow = null;
	}

	/// <summary>
	/// Puts each car's saved color texture onto its menu material, using CarColor as an index into
	/// Account.instance.Colors. The paint scroll's selectedIndex is overwritten on every pass, so
	/// it ends on the color of the last car in the list.
	/// </summary>
	public void SetAllCarColors()
	{
		foreach(Account.Car c in Account.instance.Cars)
		{
			if(c.MenuMaterial!=null)
			{
				c.MenuMaterial.SetTexture("_DetailAlbedoMap",
				                          Account.instance.Colors[c.CarColor]);
			}
			CarPaintScroll.selectedIndex = c.CarColor;
		}
	}

	/// <summary>
	/// Shows the saved wheel, neon and spoiler variation on every car's garage model. All
	/// variations of a part are turned off before the chosen index is turned on, and that index
	/// must be valid for each part's Variations list.
	/// </summary>
	public void SetCustomizeParts()
	{
		foreach(Account.Car c in Account.instance.Cars)
		{
			CustomizableCar cc = c.GarageModel.GetComponent<CustomizableCar>();
			foreach(CustomizableCar.CarPart p in cc.Wheels)
			{
				foreach(GameObject go in p.Variations)
				{
					go.SetActive(false);
				}
				p.Variations[c.customizeValues.Wheel].SetActive(true);
			}

			foreach(CustomizableCar.CarPart p in cc.Neon)
			{
				foreach(GameObject go in p.Variations)
				{
					go.SetActive(false);
				}
				p.Variations[c.customizeValues.Neon].SetActive(true);
			}

			foreach(CustomizableCar.CarPart p in cc.Spoilers)
			{
				foreach(GameObject go in p.Variations)
				{
					go.SetActive(false);
				}
				p.Variations[c.customizeValues.Spoiler].SetActive(true);
			}
		}
	}

	/// <summary>
	/// Music follows the music mute setting and the three effect sources follow the sound mute
	/// setting.
	/// </summary>
	public void SetSounds()
	{
		music.mute = Account.instance.settings.muteMusic;
		upgradeSound.mute = Account.instance.settings.muteSound;
		buttonSound.mute = Account.instance.settings.muteSound;
		buySound.mute = Account.instance.settings.muteSound;
	}

	public void ButtonClick()
	{
		buttonSound.Play();
	}

	public void BuySound()
	{
		buySound.Play();
	}

	/// <summary>
	/// Opens the publisher's store page in a browser. If that call throws, it retries with the
	/// store app's link scheme.
	/// </summary>
	public void MoreGames()
	{
		try{
			Application.OpenURL("https://play.google.com/store/apps/developer?id=ZallalinGames");
		}
		catch{
			Application.OpenURL("market://search?q=pub:ZallalinGames");
		}
	}

	/// <summary>
	/// Handles one Back press, checking from the innermost layer outward: nothing happens while the
	/// tutorial overlay covers the top bar, then an open popup closes, then a selected customize
	/// part is deselected, then the level select is hidden. From the main menu bar it asks to quit,
	/// and from any tab it returns to the main menu. The cooldown time is stamped even when the
	/// press is ignored.
	/// </summary>
	public void Back()
	{
		escapeStart = Time.time;
		if(TopBarInactive.IsVisible) return;
		if(currentPopUpWindow != null)
		{
			ClosePopupWindow();
		}
		else if(customizeMenu.inCustomize)
		{
			customizeMenu.Deselect();
		}
		else if(LevelSelect.instance.LevelSelectUI.IsVisible)
		{
			LevelSelect.instance.hideLevelSelect();
		}
		else if(MenuBar.IsVisible)
		{
			OpenQuitScreen();
		}
		else
		{
			BackToMain();
		}
	}

	void Update()
	{
		if(Input.GetKey(KeyCode.Escape) && escapeStart+escapeCooldown<Time.time)
		{
			Back();
		}
		// A new decal chosen on the scroll shows its price, as CustomizeMenu watches the paint scroll.
		if(customizeMenu.open && currentDecalSelected != DecalScroll.selectedIndex)
		{
			ChangeDecal();
		}
		if(updateImportTimer)
		{
			System.DateTime dt = System.DateTime.Now;
			// Times are seconds since midnight of the bought day. Example: bought at 23:50 (85800)
			// with ImportTime 600, ready at 86400, the next midnight. timeLeft 125 is shown as
			// "2:05".
			float time = Account.DaysSince(Account.instance.Cars[currentCarSelected].boughtDay)*86400+(dt.Hour*3600+dt.Minute*60+dt.Second);
			// A negative timeLeft shows as a negative countdown for the frame in which the unlock
			// happens.
			float timeLeft = Account.instance.Cars[currentCarSelected].boughtTime+Account.instance.Cars[currentCarSelected].ImportTime-time;
			// UnlockCar refreshes the dealer buttons while the dealer is showing, which hides the
			// timer and clears updateImportTimer. The label below is still written this frame.
			if(Account.instance.Cars[currentCarSelected].boughtTime+Account.instance.Cars[currentCarSelected].ImportTime <= time)
			{
				UnlockCar();
			}
			ImportTimer.transform.FindChild("Price").GetComponent<dfLabel>().Text = "Importing Car... [color #ffcc00]"+string.Format("{0:0}:{1:00}",Mathf.Floor(timeLeft/60f),Mathf.Floor(timeLeft%60))+"[/color]";
		}

		// The offer timer runs only while the offer popup or its reopen button is visible. For
		// example, a start of 50730 with a duration of 300, checked at 50900, leaves 130 seconds,
		// shown as "2:10".
		if(SpecialOffers.IsVisible || SpecialPage2Button.IsVisible)
		{
			if(inSpecial)
			{
				DateTime dt = DateTime.Now;
				float time = (dt.Hour*3600+dt.Minute*60+dt.Second);
				float timeLeft = specialStartTime+specialDuration-time;
				// The offer ends when the day has changed or the start plus the duration has
				// passed. Returning right after keeps this frame from writing a countdown for an
				// offer that has ended.
				if(Account.DaysSince(specialStartDay) > 0 || specialStartTime+specialDuration <= time)
				{
					SpecialCompleted();
					return;
				}

				SpecialTimeLeft.Text = "[color #ffcc00]"+string.Format("{0:0}:{1:00}",Mathf.Floor(timeLeft/60f),Mathf.Floor(timeLeft%60))+"[/color]";
				SpecialTimerButtonLabel.Text = "[color #ffcc00]"+string.Format("{0:0}:{1:00}",Mathf.Floor(timeLeft/60f),Mathf.Floor(timeLeft%60))+"[/color]";
			}
		}

	}

	/// <summary>
	/// Clears the running flag both in memory and in PlayerPrefs, and hides the reopen button. The
	/// popup fades out only when it is showing the timed page; a visible page 1 stays up.
	/// </summary>
	void SpecialCompleted()
	{
		inSpecial = false;
		PlayerPrefs.SetInt("InSpecial",0);
		SpecialPage2Button.IsVisible = false;
		if(SpecialPage2.IsVisible && SpecialOffers.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(SpecialOffers,null));
			currentPopUpWindow = null;
		}
	}

	/// <summary>
	/// Opens the social page, sets "LikedOnFacebook" in PlayerPrefs, pays 1000 money, saves and
	/// hides the button. LikeFacebook does the same for the shop's button.
	/// </summary>
	public void FacebookVote()
	{
		Application.OpenURL("https://www.facebook.com/ZallalinGames");
		PlayerPrefs.SetInt("LikedOnFacebook",1);
		Account.instance.Money+=1000;
		Account.instance.MiniSave();
		SetCredits();
		this.Facebook.IsVisible = false;
	}

	/// <summary>
	/// Same steps as FacebookVote, with the "LikedOnTwitter" key and the Twitter button.
	/// </summary>
	public void TwitterVote()
	{
		Application.OpenURL("https://twitter.com/gamestrimco");
		PlayerPrefs.SetInt("LikedOnTwitter",1);
		Account.instance.Money+=1000;
		Account.instance.MiniSave();
		SetCredits();
		this.Twitter.IsVisible = false;
	}

	public void OpenEndGameScreen()
	{
		StartCoroutine("OpacityAnimation",new OpacityOptions(null,EndGameScreen));
	}
	/// <summary>
	/// The "EndGame" flag in PlayerPrefs records that the end screen has been dismissed.
	/// </summary>
	public void CloseEndGameScreen()
	{
		StartCoroutine("OpacityAnimation",new OpacityOptions(EndGameScreen,null));
		PlayerPrefs.SetInt("EndGame",1);
	}

	public void ShowRelatedGames()
	{
		Application.OpenURL("https://play.google.com/store/apps/developer?id=ZallalinGames");
	}
	/// <summary>
	/// Fades out whatever popup is tracked. With none, the fade coroutine gets two nulls and simply
	/// ends. shopOpen is cleared because shop pages also count as popups.
	/// </summary>
	public void ClosePopupWindow()
	{
		StartCoroutine("OpacityAnimation",new OpacityOptions(currentPopUpWindow,null));
		currentPopUpWindow = null;

		shopOpen = false;
	}

	public void OpenQuitScreen()
	{
		currentPopUpWindow = QuitScreen;
		StartCoroutine("OpacityAnimation",new OpacityOptions(null,QuitScreen));
	}

	/// <summary>
	/// Does a full save before quitting so that progress made since the last save is kept.
	/// </summary>
	public void QuitGame()
	{
		Account.instance.Save();
		Application.Quit();
	}

	public void CloseQuitScreen()
	{
		StartCoroutine("OpacityAnimation",new OpacityOptions(QuitScreen,null));
		if(currentPopUpWindow == QuitScreen) currentPopUpWindow = null;
	}

	public void SetCredits()
	{
		Account.instance.topBar.UpdateTopBar();
	}

	public void OpenEarnMoney()
	{
		StartCoroutine("OpacityAnimation",new OpacityOptions(null,EarnMoney));
	}


	public void CloseEarnMoney()
	{
		StartCoroutine("OpacityAnimation",new OpacityOptions(EarnMoney,null));
		SetCredits();
	}

	public void OfferWall()
	{
		Dictionary<string, object> args = new Dictionary<string,object>();
		args.Add("useClientSideCallbacks","true");
	}

	public void OpenGoToShopForDiamonds()
	{
		StartCoroutine("OpacityAnimation",new OpacityOptions(null,GoToShopForDiamonds));
	}

	public void CloseGoToShopForDiamonds()
	{
		StartCoroutine("OpacityAnimation",new OpacityOptions(GoToShopForDiamonds,null));
	}

	public void OpenGoToShopForFuel()
	{
		StartCoroutine("OpacityAnimation",new OpacityOptions(null,GoToShopForFuel));
	}

	public void CloseGoToShopForFuel()
	{
		StartCoroutine("OpacityAnimation",new OpacityOptions(GoToShopForFuel,null));
	}

	public void OpenGoToShop()
	{
		StartCoroutine("OpacityAnimation",new OpacityOptions(null,GoToShop));
	}

	public void CloseGoToShop()
	{
		StartCoroutine("OpacityAnimation",new OpacityOptions(GoToShop,null));
	}

	public void OpenShopDiamonds()
	{
		OpenShop(true);
	}

	/// <summary>
	/// Opens the money shop, or the diamond shop when setDiamonds is true, crossfading from the
	/// matching "go to shop" prompt if it is up. If a shop is already open, the only action is to
	/// switch the fuel page straight to the money page with no fade.
	/// </summary>
	public void OpenShop(bool setDiamonds = false)
	{
		if(shopOpen)
		{
			if(ShopRefillGas.IsVisible)
			{
				GoToShop.IsVisible = false;
				ShopRefillGas.IsVisible = false;
				ShopBuyMoney.IsVisible = true;
				currentPopUpWindow = ShopBuyMoney;
			}
			return;
		}

		// The fuel prompt is dropped at once, without a fade, so it cannot stay behind the shop.
		GoToShopForFuel.IsVisible = false;

		if(setDiamonds)
		{
			if(GoToShopForDiamonds.IsVisible)
			{
				StartCoroutine("OpacityAnimation",new OpacityOptions(GoToShopForDiamonds,ShopBuyCoins));
			}else
			{
				StartCoroutine("OpacityAnimation",new OpacityOptions(null,ShopBuyCoins));
			}
			currentPopUpWindow = ShopBuyCoins;
		}
		else
		{
			if(GoToShop.IsVisible)
			{
				StartCoroutine("OpacityAnimation",new OpacityOptions(GoToShop,ShopBuyMoney));
			}
			else
			{
				StartCoroutine("OpacityAnimation",new OpacityOptions(null,ShopBuyMoney));
			}
			currentPopUpWindow = ShopBuyMoney;
		}

		// Each social reward button shows only until its PlayerPrefs flag has been set by a like.
		if(PlayerPrefs.GetInt("LikedOnFacebook",0)==0)
		{
			LikeOnFacebook.IsVisible = true;
		}else
		{
			LikeOnFacebook.IsVisible = false;
		}



		if(PlayerPrefs.GetInt("LikedOnTwitter",0)==0)
		{
			LikeOnTwitter.IsVisible = true;
		}else
		{
			LikeOnTwitter.IsVisible = false;
		}

		shopOpen = true;
	}

	public void LikeFacebook()
	{
		Application.OpenURL("https://www.facebook.com/ZallalinGames");
		PlayerPrefs.SetInt("LikedOnFacebook",1);
		Account.instance.Money+=1000;
		Account.instance.MiniSave();
		SetCredits();
		LikeOnFacebook.IsVisible = false;
	}

	public void LikeTwitter()
	{
		Application.OpenURL("https://twitter.com/gamestrimco");
		PlayerPrefs.SetInt("LikedOnTwitter",1);
		Account.instance.Money+=1000;
		Account.instance.MiniSave();
		SetCredits();
		LikeOnTwitter.IsVisible = false;
	}

	/// <summary>
	/// Switches between the money and diamond shops with no fade. The page that is switched to
	/// always starts on its first page.
	/// </summary>
	public void SwitchCurrency()
	{
		if(ShopBuyMoney.IsVisible)
		{
			ShopBuyMoney.IsVisible = false;
			ShopBuyCoins.IsVisible = true;
			ShopCoinsPage1.IsVisible = true;
			ShopCoinsPage2.IsVisible = false;
			currentPopUpWindow = ShopBuyCoins;
		}
		else
		{
			ShopBuyMoney.IsVisible = true;
			ShopBuyCoins.IsVisible = false;
			ShopMoneyPage1.IsVisible = true;
			ShopMoneyPage2.IsVisible = false;
			currentPopUpWindow = ShopBuyMoney;
		}

	}

	public void SwitchCoinsPage()
	{
		if(ShopCoinsPage1.IsVisible)
		{
			ShopCoinsPage1.IsVisible = false;
			ShopCoinsPage2.IsVisible = true;
		}
		else
		{
			ShopCoinsPage1.IsVisible = true;
			ShopCoinsPage2.IsVisible = false;
		}
	}

	public void SwitchMoneyPage()
	{
		if(ShopMoneyPage1.IsVisible)
		{
			ShopMoneyPage1.IsVisible = false;
			ShopMoneyPage2.IsVisible = true;
		}
		else
		{
			ShopMoneyPage1.IsVisible = true;
			ShopMoneyPage2.IsVisible = false;
		}
	}

	/// <summary>
	/// Crossfades to the diamond shop from the first visible window, checked in this order. If the
	/// diamond shop is the only one showing, it fades out instead; either way it is recorded as the
	/// current popup and shopOpen is set.
	/// </summary>
	public void OpenBuyCoins()
	{

		if(GoToShopForDiamonds.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(GoToShopForDiamonds,ShopBuyCoins));
		}
		else if(ShopRefillGas.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(ShopRefillGas,ShopBuyCoins));
		}
		else if(ShopBuyMoney.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(ShopBuyMoney,ShopBuyCoins));
		}
		else if(DailyRewardScreen.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(DailyRewardScreen,ShopBuyCoins));
		}
		else if(ShopBuyCoins.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(ShopBuyCoins,null));
		}
		else
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(null,ShopBuyCoins));
		}
		currentPopUpWindow = ShopBuyCoins;

		shopOpen = true;
	}

	/// <summary>
	/// Same order of checks as OpenBuyCoins, with the money shop as the target.
	/// </summary>
	public void OpenBuyMoney()
	{

		if(GoToShop.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(GoToShop,ShopBuyMoney));
		}
		else if(ShopRefillGas.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(ShopRefillGas,ShopBuyMoney));
		}
		else if(ShopBuyCoins.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(ShopBuyCoins,ShopBuyMoney));
		}
		else if(DailyRewardScreen.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(DailyRewardScreen,ShopBuyMoney));
		}
		else if(ShopBuyMoney.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(ShopBuyMoney,null));
		}
		else
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(null,ShopBuyMoney));
		}
		currentPopUpWindow = ShopBuyMoney;

		shopOpen = true;
	}

	/// <summary>
	/// Same order of checks with the fuel page as the target. The fuel price label is refilled each
	/// time the page is opened.
	/// </summary>
	public void OpenRefillGas()
	{

		if(GoToShopForFuel.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(GoToShopForFuel,ShopRefillGas));
		}
		else if(ShopBuyMoney.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(ShopBuyMoney,ShopRefillGas));
		}
		else if(ShopBuyCoins.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(ShopBuyCoins,ShopRefillGas));
		}
		else if(DailyRewardScreen.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(DailyRewardScreen,ShopRefillGas));
		}
		else if(ShopRefillGas.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(ShopRefillGas,null));
		}
		else
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(null,ShopRefillGas));
		}

		FuelPrice.Text = Account.instance.ConvertMoney(Account.instance.GetFuelPrice());
		currentPopUpWindow = ShopRefillGas;

		shopOpen = true;
	}

	public void CloseFuelShop()
	{
		StartCoroutine("OpacityAnimation",new OpacityOptions(ShopRefillGas,null));
		shopOpen = false;
	}

	public void CloseShop()
	{
		StartCoroutine("OpacityAnimation",new OpacityOptions(ShopWindow,null));
		shopOpen = false;
	}

	public void OpenRate()
	{
		StartCoroutine("OpacityAnimation",new OpacityOptions(null,RateScreen));
		currentPopUpWindow = RateScreen;
	}
	/// <summary>
	/// Setting RateCounter back to 0 means the prompt needs three more counts before startGarage
	/// shows it again. The daily reward is opened by name through Invoke after 2 seconds, once the
	/// rate window has finished fading.
	/// </summary>
	public void CloseRate()
	{
		StartCoroutine("OpacityAnimation",new OpacityOptions(RateScreen,null));
		if(currentPopUpWindow == RateScreen) currentPopUpWindow = null;

		if(DateTime.Now.DayOfYear != Account.instance.LastLoginDay && TutorialManager.instance.TutorialsCompleted)
		{
			Invoke("OpenDailyReward",2f);
		}

		PlayerPrefs.SetInt("RateCounter",0);
	}

	/// <summary>
	/// Setting "NoRate" to 1 stops startGarage from showing the rate prompt again.
	/// </summary>
	public void NeverRate()
	{
		StartCoroutine("OpacityAnimation",new OpacityOptions(RateScreen,null));
		if(currentPopUpWindow == RateScreen) currentPopUpWindow = null;
		PlayerPrefs.SetInt("NoRate",1);
	}

	/// <summary>
	/// Opens the store listing for the package name kept in the account's publication codes, then
	/// sets "NoRate" so the prompt does not come back.
	/// </summary>
	public void Rate()
	{
		Application.OpenURL("https://play.google.com/store/apps/details?id="+Account.instance.publicationCodes.PackageName);
		StartCoroutine("OpacityAnimation",new OpacityOptions(RateScreen,null));
		if(currentPopUpWindow == RateScreen) currentPopUpWindow = null;
		PlayerPrefs.SetInt("NoRate",1);
	}

	public void PlayGame()
	{
		Race();
	}

	public void Race()
	{
		LevelSelect.instance.showLevelSelect();

	}

	/// <summary>
	/// The tutorial game state is saved before the level loads so the loaded scene reads it.
	/// </summary>
	public void LoadTutorial()
	{
		Account.instance.gameState = Account.GameState.GangTutorial;
		Account.instance.Save();
		LevelSelect.instance.LoadLevel();
	}

	/// <summary>
	/// Crossfades from whichever tab panel is visible to the main menu bar. A second coroutine
	/// fades the tab bar out at the same time.
	/// </summary>
	public void ShowMenu()
	{

		if(UpgradeMenu.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(UpgradeMenu,MenuBar));
		}
		else if(CustomizeMenuScreen.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(CustomizeMenuScreen,MenuBar));
		}
		else if(CarDealerMenu.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(CarDealerMenu,MenuBar));
		}
		else if(CarsOwnedMenu.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(CarsOwnedMenu,MenuBar));
		}
		else
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(null,MenuBar));
		}

		StartCoroutine("OpacityAnimation",new OpacityOptions(TabBar,null));
		tabState = -1;
	}

	/// <summary>
	/// StopAllCoroutines halts every running fade, leaving any control that was mid-fade at the
	/// opacity it had reached, before the new panel starts fading.
	/// </summary>
	public void OpenCustomize()
	{
		StopAllCoroutines();
		ShowCustomize();
		SetDecals();
		TutorialManager.instance.CheckTutorial(MethodBase.GetCurrentMethod().Name);


	}

	public void OpenUpgrade()
	{
		StopAllCoroutines();
		ShowUpgrade();
		customizeMenu.OpenUpgrade();
		TutorialManager.instance.CheckTutorial(MethodBase.GetCurrentMethod().Name);
	}

	public void OpenCarDealer()
	{
		StopAllCoroutines();
		ShowCarDealer(Account.instance.CurrentCar);
	}

	public void OpenCarsOwned()
	{
		StopAllCoroutines();
		ShowCarsOwned();
	}

	/// <summary>
	/// Enters the customize tab from the menu bar or the owned-cars view. It records the equipped
	/// car's decal and has CustomizeMenu set up its own state.
	/// </summary>
	public void ShowCustomize()
	{
		if(MenuBar.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(MenuBar,CustomizeMenuScreen));
		}
		else if(CarsOwnedMenu.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(CarsOwnedMenu,CustomizeMenuScreen));
		}
		else
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(null,CustomizeMenuScreen));
		}

		prevDecal = Account.instance.Cars[Account.instance.CurrentCar].SelectedDecal;
		customizeMenu.OpenCustomize();
		SetTabBar(0);
	}
	
	/// <summary>
	/// Fills the stat bars and part prices for currentCar, then hides every preview bar and
	/// selection highlight so no part starts out selected.
	/// </summary>
	public void ShowUpgrade()
	{

		if(MenuBar.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(MenuBar,UpgradeMenu));
		}
		else
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(null,UpgradeMenu));
		}

		SetUpgrades();
		SetUpgradePrices();
		PowerExtra.IsVisible = false;
		TorqueExtra.IsVisible = false;
		BrakeExtra.IsVisible = false;
		NitroExtra.IsVisible = false;
		HealthExtra.IsVisible = false;

		EngineSelection.IsVisible = false;
		IntakeSelection.IsVisible = false;
		WheelSelection.IsVisible = false;
		TurboSelection.IsVisible = false;
		BodySelection.IsVisible = false;

		VehicleNameUpgrade.Text = Account.instance.Cars[currentCarSelected].Name;

		SetTabBar(1);
	}

	/// <summary>
	/// The previous car's model is hidden before the index changes; SelectCarInDealer then shows
	/// the newly chosen car and sets the buttons.
	/// </summary>
	public void ShowCarDealer(int selectCar)
	{

		if(MenuBar.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(MenuBar,CarDealerMenu));
		}
		else
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(null,CarDealerMenu));
		}

		prevCarSelected = Account.instance.CurrentCar;
		Account.instance.Cars[currentCarSelected].GarageModel.SetActive(false);
		currentCarSelected = selectCar;
		currentCar = Account.instance.Cars[currentCarSelected];
		SelectCarInDealer();

		SetTabBar(2);
	}
	/// <summary>
	/// Tutorial step for the dealer: overlays cover the top bar, tab bar, dealer and navigator, and
	/// the browse arrows are hidden. UnlockCar moves overlay 1 to 2, EquipCar moves 2 to 3, and
	/// PressPlayTab clears them all. Back does nothing while the top bar overlay is up.
	/// </summary>
	public void ShowCarDealerHelper1()
	{
		TopBarInactive.IsVisible = true;
		TabBarInactive.IsVisible = true;
		CarDealerInactive1.IsVisible = true;
		NavigatorInactive.IsVisible = true;

		CarDealerLeft.IsVisible = false;
		CarDealerRight.IsVisible = false;

	}

	/// <summary>
	/// Opens on the equipped car. A step of 0 hides and then shows that same model without moving.
	/// </summary>
	public void ShowCarsOwned()
	{

		if(MenuBar.IsVisible)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(MenuBar,CarsOwnedMenu));
		}
		else
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(null,CarsOwnedMenu));
		}

		currentPlateauIndex = Account.instance.CurrentCar;
		SelectCarInCarsOwned(0);

		SetTabBar(3);
	}

	/// <summary>
	/// ShowMenu starts its fades before the checks below. A fade coroutine runs to its first yield
	/// at once and keeps its panel visible until it has faded out, so the checks still find the tab
	/// that was open. The account is saved on the way out.
	/// </summary>
	public void BackToMain()
	{
		StopAllCoroutines();
		ShowMenu();
		TutorialManager.instance.CheckTutorial(MethodBase.GetCurrentMethod().Name);

		if(UpgradeMenu.IsVisible)
		{
			customizeMenu.CloseUpgrade();
		}
		else if(CustomizeMenuScreen.IsVisible)
		{
			customizeMenu.CloseCustomize();
			Account.Car c = Account.instance.Cars[currentCarSelected];
			c.MenuMaterial.SetTexture("_DetailAlbedoMap",Account.instance.Colors[c.CarColor]);
		}
		else if(CarDealerMenu.IsVisible)
		{
			// Leaving on a car that is locked or not equipped hides it and snaps the selection
			// back to the equipped car, whose model EquipCarInDealer shows again.
			if(!Account.instance.Cars[currentCarSelected].Unlocked || currentCarSelected != Account.instance.CurrentCar)
			{
				Account.instance.Cars[currentCarSelected].GarageModel.SetActive(false);
				currentCarSelected = Account.instance.CurrentCar;
			}
			EquipCarInDealer();
			updateImportTimer = false;
		}
		else if(CarsOwnedMenu.IsVisible)
		{
			// The plateau car is hidden and the dealer selection's model is shown again.
			DeselectCarsInCarsOwned();
			SelectCarInDealer();
		}
		Account.instance.Save();
	}

	/// <summary>
	/// Fades the tab bar in from fully transparent on every call and highlights one tab. A state
	/// outside 0 to 3 only fades the bar in and records the state.
	/// </summary>
	public void SetTabBar(int state)
	{
		StartCoroutine("OpacityAnimation",new OpacityOptions(null,TabBar));
		tabState = state;

		if(state == 0)
		{
			//Customize
			SetTabButton(TabCustomize.transform,true);
			SetTabButton(TabUpgrade.transform,false);
			SetTabButton(TabCarDealer.transform,false);
			SetTabButton(TabCarsOwned.transform,false);
		}
		else if(state == 1)
		{
			//Tuning
			SetTabButton(TabCustomize.transform,false);
			SetTabButton(TabUpgrade.transform,true);
			SetTabButton(TabCarDealer.transform,false);
			SetTabButton(TabCarsOwned.transform,false);
		}
		else if(state == 2)
		{
			//Car Dealer
			SetTabButton(TabCustomize.transform,false);
			SetTabButton(TabUpgrade.transform,false);
			SetTabButton(TabCarDealer.transform,true);
			SetTabButton(TabCarsOwned.transform,false);
		}
		else if(state == 3)
		{
			//Cars Owned
			SetTabButton(TabCustomize.transform,false);
			SetTabButton(TabUpgrade.transform,false);
			SetTabButton(TabCarDealer.transform,false);
			SetTabButton(TabCarsOwned.transform,true);
		}
	}

	/// <summary>
	/// Each tab button needs children named "Selected" and "NonSelected"; exactly one of them is
	/// visible.
	/// </summary>
	public void SetTabButton(Transform item,bool selected)
	{
		dfControl selection = item.FindChild("Selected").GetComponent<dfControl>();
		dfControl noSelection = item.FindChild("NonSelected").GetComponent<dfControl>();
		selection.IsVisible = selected;
		noSelection.IsVisible = !selected;
	}

	/// <summary>
	/// Tears down the open tab, chosen by tabState, the same way BackToMain chooses by visibility.
	/// It only fades the panel out and does not bring the menu bar back.
	/// </summary>
	public void HideTab()
	{
		if(tabState == 0)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(CustomizeMenuScreen,null));
			customizeMenu.CloseCustomize();
			Account.Car c = Account.instance.Cars[currentCarSelected];
			c.MenuMaterial.SetTexture("_DetailAlbedoMap",Account.instance.Colors[c.CarColor]);
		}
		else if(tabState == 1)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(UpgradeMenu,null));
			customizeMenu.CloseUpgrade();
		}
		else if(tabState == 2)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(CarDealerMenu,null));
			if(!Account.instance.Cars[currentCarSelected].Unlocked || currentCarSelected != Account.instance.CurrentCar)
			{
				Account.instance.Cars[currentCarSelected].GarageModel.SetActive(false);
				currentCarSelected = Account.instance.CurrentCar;
			}
			EquipCarInDealer();
			updateImportTimer = false;
		}
		else if(tabState == 3)
		{
			StartCoroutine("OpacityAnimation",new OpacityOptions(CarsOwnedMenu,null));
			DeselectCarsInCarsOwned();
			SelectCarInDealer();
		}

		if(customizeMenu.inCustomize)
			customizeMenu.Deselect();
	}

	/// <summary>
	/// A press on the tab already open does nothing. Otherwise the old tab is taken down before the
	/// new one is set up, so the car models and selection are reset first.
	/// </summary>
	public void PressCustomizeTab()
	{
		if(tabState==0)return;

		HideTab();
		ShowCustomize();
		SetDecals();
	}

	public void PressUpgradeTab()
	{
		if(tabState==1)return;

		HideTab();
		ShowUpgrade();
		customizeMenu.OpenUpgrade();
	}

	public void PressCarDealerTab()
	{
		if(tabState==2)return;

		HideTab();
		ShowCarDealer(Account.instance.CurrentCar);
	}

	public void PressCarsOwnedTab()
	{
		if(tabState == 3)return;

		HideTab();
		ShowCarsOwned();
	}

	/// <summary>
	/// Leaving for level select also clears every tutorial overlay.
	/// </summary>
	public void PressPlayTab()
	{
		HideTab();
		LevelSelect.instance.showLevelSelect();

		TopBarInactive.IsVisible = false;
		TabBarInactive.IsVisible = false;
		CarDealerInactive1.IsVisible = false;
		CarDealerInactive2.IsVisible = false;
		CarDealerInactive3.IsVisible = false;
		TabBarInactive2.IsVisible = false;
		NavigatorInactive.IsVisible = false;
	}

	/// <summary>
	/// A car in import costs a tenth of its diamond price, using integer division, so 45 diamonds
	/// becomes 4. Paying with diamonds unlocks the car at once, while paying with money starts an
	/// import.
	/// </summary>
	public void BuyCarWithDiamonds()
	{
		int diamondPrice = 0;
		if(Account.instance.Cars[currentCarSelected].inImport){
			diamondPrice  = Account.instance.Cars[currentCarSelected].DiamondPrice/10;
		}else{
			diamondPrice  = Account.instance.Cars[currentCarSelected].DiamondPrice;
		}
		if(Account.instance.Diamonds-diamondPrice >= 0)
		{
			Account.instance.Diamonds-=diamondPrice;
			UnlockCar();
			SetCredits();
			Account.instance.Save();
			TutorialManager.instance.CheckTutorial("BuyCar");
			Analytics.gua.sendEventHit("Store","BuyCarWithDiamonds");
		}
		else
		{
			OpenGoToShopForDiamonds();
		}
	}

	/// <summary>
	/// ImportedAndNotSeen is cleared again the next time SelectCarInDealer shows the car. When the
	/// dealer is visible, the buttons are refreshed and the tutorial overlay moves from step 1 to
	/// step 2.
	/// </summary>
	public void UnlockCar()
	{
		Account.instance.Cars[currentCarSelected].Unlocked = true;
		Account.instance.Cars[currentCarSelected].inImport = false;
		Account.instance.Cars[currentCarSelected].ImportedAndNotSeen = true;

		TutorialManager.instance.CheckTutorial(MethodBase.GetCurrentMethod().Name);

		if(CarDealerMenu.IsVisible)
		{
			SelectCarInDealer();
			if(CarDealerInactive1.IsVisible)
			{
				CarDealerInactive1.IsVisible = false;
				CarDealerInactive2.IsVisible = true;
			}
		}
	}

	/// <summary>
	/// Paying with money does not unlock the car. It starts the import countdown, and the car
	/// unlocks when Update finds the time has run out or when the player pays diamonds.
	/// </summary>
	public void BuyCar()
	{
		if(Account.instance.Money-currentCar.Price >= 0)
		{
			Account.instance.Money-=Account.instance.Cars[currentCarSelected].Price;
			SetCarImportTime();
			SetCredits();
			Account.instance.Save();
			TutorialManager.instance.CheckTutorial(MethodBase.GetCurrentMethod().Name);
			Analytics.gua.sendEventHit("Store","BuyCarWithoutDiamonds");
		}
		else
		{
			OpenGoToShop();
		}

	}

	/// <summary>
	/// Stores the purchase as seconds since midnight plus the day of the year. These are the two
	/// values Update's countdown reads.
	/// </summary>
	public void SetCarImportTime()
	{
		DateTime dt = DateTime.Now;
		Account.instance.Cars[currentCarSelected].boughtTime = dt.Hour*3600+dt.Minute*60+dt.Second;
		Account.instance.Cars[currentCarSelected].boughtDay = DateTime.Now.DayOfYear;
		updateImportTimer = true;
		Account.instance.Cars[currentCarSelected].inImport = true;
		SelectCarInDealer();

		MessageSystem.instance.InitMessageSystem();

	}

	/// <summary>
	/// Matches each account car to a child of the scene object named "Cars" by reference. The
	/// "Normal" model shows for unlocked cars and the "Silhouette" for locked ones.
	/// </summary>
	public void SetCarsInShowroom()
	{
		Transform parent = GameObject.Find("Cars").transform;
		for(int i = 0;i < Account.instance.Cars.Count;i++)
		{
			foreach(Transform child in parent)
			{
				if(Account.instance.Cars[i].GarageModel==child.gameObject)
				{
					GameObject Normal = child.transform.FindChild("Normal").gameObject;
					GameObject Silhouette = child.transform.FindChild("Silhouette").gameObject;
					if(Account.instance.Cars[i].Unlocked)
					{
						Normal.SetActive(true);
						Silhouette.SetActive(false);
					}
					else
					{
						Normal.SetActive(false);
						Silhouette.SetActive(true);
					}
				}
			}
		}
	}
	/// <summary>
	/// Makes the browsed car the equipped one. No save happens here; BackToMain saves when the
	/// dealer is left. Tutorial overlay step 2 moves to step 3.
	/// </summary>
	public void EquipCar()
	{
		Account.instance.CurrentCar = currentCarSelected;
		currentCar = Account.instance.Cars[Account.instance.CurrentCar];
		SelectCarInDealer();
		if(CarDealerInactive2.IsVisible)
		{
			CarDealerInactive2.IsVisible = false;
			CarDealerInactive3.IsVisible = true;
			TabBarInactive.IsVisible = false;
			TabBarInactive2.IsVisible = true;
		}
	}

	/// <summary>
	/// Moves the dealer selection back to the equipped car and redraws the dealer and top bar.
	/// </summary>
	public void EquipCarInDealer()
	{
		currentCarSelected = Account.instance.CurrentCar;
		currentCar = Account.instance.Cars[Account.instance.CurrentCar];
		SelectCarInDealer();
		Account.instance.topBar.UpdateTopBar();
	}

	/// <summary>
	/// Points the decal scroll at the equipped car's saved decal and applies it at once, so Update
	/// does not see a change.
	/// </summary>
	public void SetDecals()
	{
		DecalScroll.selectedIndex = Account.instance.Cars[Account.instance.CurrentCar].SelectedDecal;
		ChangeDecal();
	}

	/// <summary>
	/// Writes the scroll index into the car's SelectedDecal as soon as it is picked, whether bought
	/// or not. Decal 0 is free, and any other decal is owned when PlayerPrefs holds 1 under the car
	/// name + "DecalUnlocked" + the index. The price is a tenth of the car price, so a car priced
	/// 25000 shows 2500.
	/// </summary>
	private void ChangeDecal()
	{
		currentDecalSelected = DecalScroll.selectedIndex;
		Account.Car car = Account.instance.Cars[currentCarSelected];
		car.SelectedDecal = currentDecalSelected;

		if(car.SelectedDecal != 0 && PlayerPrefs.GetInt(car.Name+"DecalUnlocked"+car.SelectedDecal,0)==0)
		{
			priceDecal.Text = (car.Price/10).ToString();
			buyDecal.IsVisible = true;
		}
		else
		{
			buyDecal.IsVisible = false;
		}
	}

	/// <summary>
	/// Charges a tenth of the car price and stores the unlock under the same PlayerPrefs key
	/// ChangeDecal checks, for the decal now selected.
	/// </summary>
	public void BuyDecal()
	{
		if(Account.instance.Money -Account.instance.Cars[currentCarSelected].Price/10>= 0)
		{
			Account.instance.Money -= Account.instance.Cars[currentCarSelected].Price/10;
			PlayerPrefs.SetInt(Account.instance.Cars[currentCarSelected].Name+"DecalUnlocked"+Account.instance.Cars[currentCarSelected].SelectedDecal,1);
			BuySound();
			buyDecal.IsVisible = false;
			SetCredits();
		}
		else
		{
			OpenGoToShop();
		}
	}

	/// <summary>
	/// Moves around the owned-cars plateau, wrapping at both ends. With 5 cars, 0 - 1 becomes 4 and
	/// 4 + 1 becomes 0. The wrap checks catch only one step past either end, so callers pass -1, 0
	/// or +1.
	/// </summary>
	private void SelectCarInCarsOwned(int change)
	{
		Account.instance.Cars[currentPlateauIndex].GarageModel.SetActive(false);
		currentPlateauIndex += change;
		if(currentPlateauIndex < 0)
		{
			currentPlateauIndex = Account.instance.Cars.Count-1;
		}
		if(currentPlateauIndex == Account.instance.Cars.Count)
		{
			currentPlateauIndex = 0;
		}

		GameObject Normal = Account.instance.Cars[currentPlateauIndex].GarageModel.transform.FindChild("Normal").gameObject;
		GameObject Silhouette = Account.instance.Cars[currentPlateauIndex].GarageModel.transform.FindChild("Silhouette").gameObject;
		// Locked cars show as a silhouette here, and only unlocked cars get the customize button.
		Normal.SetActive(Account.instance.Cars[currentPlateauIndex].Unlocked);
		Silhouette.SetActive(!Account.instance.Cars[currentPlateauIndex].Unlocked);
		
		customizeButton.IsVisible = Account.instance.Cars[currentPlateauIndex].Unlocked;
		lockedButton.IsVisible = !Account.instance.Cars[currentPlateauIndex].Unlocked;


		Account.instance.Cars[currentPlateauIndex].GarageModel.SetActive(true);
	}

	public void SelectCarOwnedLeft()
	{

		SelectCarInCarsOwned(-1);
	}

	public void SelectCarOwnedRight()
	{

		SelectCarInCarsOwned(1);
	}

	private void DeselectCarsInCarsOwned()
	{
		Account.instance.Cars[currentPlateauIndex].GarageModel.SetActive(false);
	}

	/// <summary>
	/// Shows the selected car with its full model even if it is locked, unlike the owned-cars view.
	/// It sets the buttons for one of four states and fills the dealer stat bars.
	/// </summary>
	private void SelectCarInDealer()
	{


		Account.instance.Cars[currentCarSelected].GarageModel.SetActive(true);
		GameObject Normal = Account.instance.Cars[currentCarSelected].GarageModel.transform.FindChild("Normal").gameObject;
		GameObject Silhouette = Account.instance.Cars[currentCarSelected].GarageModel.transform.FindChild("Silhouette").gameObject;
		Normal.SetActive(true);
		Silhouette.SetActive(false);
		
		if(Account.instance.Cars[currentCarSelected].ImportedAndNotSeen)
		{
			Account.instance.Cars[currentCarSelected].ImportedAndNotSeen = false;
		}
		
		// The cases are: equipped, unlocked but not equipped, in import, and for sale. Only the
		// import case turns the countdown on.
		if(Account.instance.CurrentCar == currentCarSelected && Account.instance.Cars[currentCarSelected].Unlocked)
		{
			BuyButton.IsVisible = false;
			DiamondButton.IsVisible = false;
			LevelRequiredButton.IsVisible = false;
			EquipButton.IsVisible = false;
			EquippedButton.IsVisible = true;
			ImportTimer.IsVisible = false;
			updateImportTimer = false;
		}
		else if(Account.instance.Cars[currentCarSelected].Unlocked)
		{
			BuyButton.IsVisible = false;
			DiamondButton.IsVisible = false;
			LevelRequiredButton.IsVisible = false;
			EquipButton.IsVisible = true;
			EquippedButton.IsVisible = false;
			ImportTimer.IsVisible = false;
			updateImportTimer = false;
		}
		else if(Account.instance.Cars[currentCarSelected].inImport)
		{
			DiamondButton.transform.FindChild("Price").GetComponent<dfLabel>().Text = (Account.instance.Cars[currentCarSelected].DiamondPrice/10).ToString();
			// The timer label first holds the level number; Update writes the countdown over it on
			// the next frame.
			ImportTimer.transform.FindChild("Price").GetComponent<dfLabel>().Text = "Importing Car... [color #ffcc00]"+Account.instance.Cars[currentCarSelected].LevelRequired.ToString()+"[/color]";

			updateImportTimer = true;

			BuyButton.IsVisible = false;
			DiamondButton.IsVisible = true;
			LevelRequiredButton.IsVisible = false;
			EquipButton.IsVisible = false;
			EquippedButton.IsVisible = false;
			ImportTimer.IsVisible = true;
		}
		else
		{
			BuyButton.transform.FindChild("Price").GetComponent<dfLabel>().Text = Account.instance.ConvertMoney(Account.instance.Cars[currentCarSelected].Price);
			DiamondButton.transform.FindChild("Price").GetComponent<dfLabel>().Text = Account.instance.Cars[currentCarSelected].DiamondPrice.ToString();
			LevelRequiredButton.transform.FindChild("Price").GetComponent<dfLabel>().Text = "Requires level "+Account.instance.Cars[currentCarSelected].LevelRequired.ToString();
			// A car for sale can be bought with money only once the player's level reaches
			// LevelRequired. Buying with diamonds is offered either way.
			if(Account.instance.Cars[currentCarSelected].LevelRequired <= Account.instance.PlayerLevel)
			{
				BuyButton.IsVisible = true;
				LevelRequiredButton.IsVisible = false;
			}else{
				BuyButton.IsVisible = false;
				LevelRequiredButton.IsVisible = true;
			}
			DiamondButton.IsVisible = true;
			EquipButton.IsVisible = false;
			EquippedButton.IsVisible = false;
			ImportTimer.IsVisible = false;
			updateImportTimer = false;
		}

		// Each bar is b + (1 - b) * r, where b is 0.02 times the preset value and r is where the
		// car's stat sits between the account-wide start and end. The car's stat at upgrade level
		// u is its start plus u fifths of its own range. Example: preset 10 gives b = 0.2; an
		// account range of 100 to 300 and a car range of 150 to 250 at level 2 give a stat of 190,
		// so r = 90/200 = 0.45 and the value is 0.2 + 0.8 * 0.45 = 0.56.
		List<int> upgrades = new List<int>(Account.instance.UpgradePresets[Account.instance.Cars[currentCarSelected].UpgradePreset].values);

		CarDealerPower.Value = 0f+0.02f*upgrades[0]+(1f-0.02f*upgrades[0])/((Account.instance.endSpeed-Account.instance.startSpeed)/(Account.instance.Cars[currentCarSelected].StartSpeed+Account.instance.Cars[currentCarSelected].PowerUpgrade*((Account.instance.Cars[currentCarSelected].EndSpeed-Account.instance.Cars[currentCarSelected].StartSpeed)/5f)-Account.instance.startSpeed));
		CarDealerTorque.Value = 0f+0.02f*upgrades[1]+(1f-0.02f*upgrades[1])/((Account.instance.endTorque-Account.instance.startTorque)/(Account.instance.Cars[currentCarSelected].StartTorque+Account.instance.Cars[currentCarSelected].TorqueUpgrade*((Account.instance.Cars[currentCarSelected].EndTorque-Account.instance.Cars[currentCarSelected].StartTorque)/5f)-Account.instance.startTorque));
		CarDealerBrake.Value = 0f+0.02f*upgrades[2]+(1f-0.02f*upgrades[2])/((Account.instance.endBrake-Account.instance.startBrake)/(Account.instance.Cars[currentCarSelected].StartBrake+Account.instance.Cars[currentCarSelected].BrakeUpgrade*((Account.instance.Cars[currentCarSelected].EndBrake-Account.instance.Cars[currentCarSelected].StartBrake)/5f)-Account.instance.startBrake));
		CarDealerNitro.Value = 0f+0.02f*upgrades[3]+(1f-0.02f*upgrades[3])/((Account.instance.nitroEnd-Account.instance.nitroStart)/(Account.instance.Cars[currentCarSelected].StartNitro+Account.instance.Cars[currentCarSelected].NitroUpgrade*((Account.instance.Cars[currentCarSelected].EndNitro-Account.instance.Cars[currentCarSelected].StartNitro)/5f)-Account.instance.nitroStart));
		CarDealerHealth.Value = 0f+0.02f*upgrades[4]+(1f-0.02f*upgrades[4])/((Account.instance.EndHealth-Account.instance.StartHealth)/(Account.instance.Cars[currentCarSelected].StartHealth+Account.instance.Cars[currentCarSelected].HealthUpgrade*((Account.instance.Cars[currentCarSelected].EndHealth-Account.instance.Cars[currentCarSelected].StartHealth)/5f)-Account.instance.StartHealth));

		VehicleName.Text = Account.instance.Cars[currentCarSelected].Name;
	}

	public void SelectLeft()
	{
		SelectCar(-1);
	}

	public void SelectRight()
	{
		SelectCar(1);
	}

	/// <summary>
	/// Browses the dealer by one car, wrapping at both ends like SelectCarInCarsOwned. The old
	/// model is hidden before the index moves.
	/// </summary>
	public void SelectCar(int change)
	{
		Account.instance.Cars[currentCarSelected].GarageModel.SetActive(false);
		currentCarSelected += change;
		if(currentCarSelected < 0)
		{
			currentCarSelected = Account.instance.Cars.Count-1;
		}
		if(currentCarSelected == Account.instance.Cars.Count)
		{
			currentCarSelected = 0;
		}
		currentCar = Account.instance.Cars[currentCarSelected];
		SelectCarInDealer();

	}

	/// <summary>
	/// Uses the same bar formula as the dealer, applied to currentCar, for the upgrade panel's
	/// bars.
	/// </summary>
	public void SetUpgrades()
	{
		List<int> upgrades = new List<int>(Account.instance.UpgradePresets[currentCar.UpgradePreset].values);

		Power.Value = 0f+0.02f*upgrades[0]+(1f-0.02f*upgrades[0])/((Account.instance.endSpeed-Account.instance.startSpeed)/(currentCar.StartSpeed+currentCar.PowerUpgrade*((currentCar.EndSpeed-currentCar.StartSpeed)/5f)-Account.instance.startSpeed));
		Torque.Value = 0f+0.02f*upgrades[1]+(1f-0.02f*upgrades[1])/((Account.instance.endTorque-Account.instance.startTorque)/(currentCar.StartTorque+currentCar.TorqueUpgrade*((currentCar.EndTorque-currentCar.StartTorque)/5f)-Account.instance.startTorque));
		Brake.Value = 0f+0.02f*upgrades[2]+(1f-0.02f*upgrades[2])/((Account.instance.endBrake-Account.instance.startBrake)/(currentCar.StartBrake+currentCar.BrakeUpgrade*((currentCar.EndBrake-currentCar.StartBrake)/5f)-Account.instance.startBrake));
		Nitro.Value = 0f+0.02f*upgrades[3]+(1f-0.02f*upgrades[3])/((Account.instance.nitroEnd-Account.instance.nitroStart)/(currentCar.StartNitro+currentCar.NitroUpgrade*((currentCar.EndNitro-currentCar.StartNitro)/5f)-Account.instance.nitroStart));
		Health.Value = 0f+0.02f*upgrades[4]+(1f-0.02f*upgrades[4])/((Account.instance.EndHealth-Account.instance.StartHealth)/(currentCar.StartHealth+currentCar.HealthUpgrade*((currentCar.EndHealth-currentCar.StartHealth)/5f)-Account.instance.StartHealth));
	}

	/// <summary>
	/// The cost of the next level is (Price / 5 / 5) * (level + 1), with both divisions on
	/// integers. A car priced 25000 gives a step of 1000, so level 2 costs 3000 and level 4 costs
	/// 5000. The diamond label shows ConvertDiamonds of that money price. A stat at level 5 shows
	/// "Maxed", and the maxed marker moves over the selected button.
	/// </summary>
	public void SetUpgradePrices()
	{
		UpgradeMaxedSprite.IsVisible = false;
		List<int> upgrades = new List<int>(Account.instance.UpgradePresets[currentCar.UpgradePreset].values);
		int base_price = currentCar.Price / 5;

		int price = Mathf.RoundToInt(base_price/5);

		price = Mathf.RoundToInt(Mathf.RoundToInt(base_price/5)*(currentCar.PowerUpgrade+1));
		EngineUpgradeAmount.Text = currentCar.PowerUpgrade.ToString()+"/5";
		EngineUpgradeAmount.Color = new Color(0.5f,1f,1f);
		EnginePrice.Text = currentCar.PowerUpgrade<5?Account.instance.ConvertMoney(price):"Maxed";
		EngineUpgradePriceSoft.Text = Account.instance.ConvertMoney(price);
		EngineUpgradePriceHard.Text = Account.instance.ConvertDiamonds(price).ToString();
		if(CurrentSelectedUpgrade == EngineButton && currentCar.PowerUpgrade == 5)
		{
			UpgradeMaxedSprite.Position = EngineButton.Position;
			UpgradeMaxedSprite.IsVisible = true;
		}



		price = Mathf.RoundToInt(Mathf.RoundToInt(base_price/5)*(currentCar.TorqueUpgrade+1));
		IntakeUpgradeAmount.Text = currentCar.TorqueUpgrade.ToString()+"/5";
		IntakeUpgradeAmount.Color = new Color(0.5f,1f,1f);
		IntakePrice.Text = currentCar.TorqueUpgrade<5?Account.instance.ConvertMoney(price):"Maxed";
		IntakeUpgradePriceSoft.Text = Account.instance.ConvertMoney(price);
		IntakeUpgradePriceHard.Text = Account.instance.ConvertDiamonds(price).ToString();
		if(CurrentSelectedUpgrade == IntakeButton && currentCar.TorqueUpgrade == 5)
		{
			UpgradeMaxedSprite.Position = IntakeButton.Position;
			UpgradeMaxedSprite.IsVisible = true;
		}


		price = Mathf.RoundToInt(Mathf.RoundToInt(base_price/5)*(currentCar.BrakeUpgrade+1));
		WheelUpgradeAmount.Text = currentCar.BrakeUpgrade.ToString()+"/5";
		WheelUpgradeAmount.Color = new Color(0.5f,1f,1f);
		WheelPrice.Text = currentCar.BrakeUpgrade<5?Account.instance.ConvertMoney(price):"Maxed";
		WheelUpgradePriceSoft.Text = Account.instance.ConvertMoney(price);
		WheelUpgradePriceHard.Text = Account.instance.ConvertDiamonds(price).ToString();
		if(CurrentSelectedUpgrade == WheelButton && currentCar.BrakeUpgrade == 5)
		{
			UpgradeMaxedSprite.Position = WheelButton.Position;
			UpgradeMaxedSprite.IsVisible = true;
		}


		price = Mathf.RoundToInt(Mathf.RoundToInt(base_price/5)*(currentCar.NitroUpgrade+1));
		TurboUpgradeAmount.Text = currentCar.NitroUpgrade.ToString()+"/5";
		TurboUpgradeAmount.Color = new Color(0.5f,1f,1f);
		TurboPrice.Text = currentCar.NitroUpgrade<5?Account.instance.ConvertMoney(price):"Maxed";
		TurboUpgradePriceSoft.Text = Account.instance.ConvertMoney(price);
		TurboUpgradePriceHard.Text = Account.instance.ConvertDiamonds(price).ToString();
		if(CurrentSelectedUpgrade == TurboButton && currentCar.NitroUpgrade == 5)
		{
			UpgradeMaxedSprite.Position = TurboButton.Position;
			UpgradeMaxedSprite.IsVisible = true;
		}

		price = Mathf.RoundToInt(Mathf.RoundToInt(base_price/5)*(currentCar.HealthUpgrade+1));
		BodyUpgradeAmount.Text = currentCar.HealthUpgrade.ToString()+"/5";
		BodyUpgradeAmount.Color = new Color(0.5f,1f,1f);
		BodyPrice.Text = currentCar.HealthUpgrade<5?Account.instance.ConvertMoney(price):"Maxed";
		BodyUpgradePriceSoft.Text = Account.instance.ConvertMoney(price);
		BodyUpgradePriceHard.Text = Account.instance.ConvertDiamonds(price).ToString();
		if(CurrentSelectedUpgrade == BodyButton && currentCar.HealthUpgrade == 5)
		{
			UpgradeMaxedSprite.Position = BodyButton.Position;
			UpgradeMaxedSprite.IsVisible = true;
		}
	}

	public void Upgrade()
	{
		// The maxed marker is up while the selected stat is at level 5: there is nothing to buy.
		if(UpgradeMaxedSprite.IsVisible) return;

		// Works out the same cost as SetUpgradePrices for the selected part, so the charge matches
		// the label.
		int base_price = currentCar.Price / 5;

		int price = Mathf.RoundToInt(base_price/5);
		
		if(CurrentSelectedUpgrade == EngineButton)
		{
			price = Mathf.RoundToInt(Mathf.RoundToInt(base_price/5)*(currentCar.PowerUpgrade+1));
		}
		else if(CurrentSelectedUpgrade == IntakeButton)
		{
			price = Mathf.RoundToInt(Mathf.RoundToInt(base_price/5)*(currentCar.TorqueUpgrade+1));
		}
		else if(CurrentSelectedUpgrade == WheelButton)
		{
			price = Mathf.RoundToInt(Mathf.RoundToInt(base_price/5)*(currentCar.BrakeUpgrade+1));
		}
		else if(CurrentSelectedUpgrade == TurboButton)
		{
			price = Mathf.RoundToInt(Mathf.RoundToInt(base_price/5)*(currentCar.NitroUpgrade+1));
		}
		else if(CurrentSelectedUpgrade == BodyButton)
		{
			price = Mathf.RoundToInt(Mathf.RoundToInt(base_price/5)*(currentCar.HealthUpgrade+1));
		}
		
		if(Account.instance.Money-price>=0)
		{
			Account.instance.Money-=price;
			if(CurrentSelectedUpgrade == EngineButton)
			{
				currentCar.PowerUpgrade++;
			}
			else if(CurrentSelectedUpgrade == IntakeButton)
			{
				currentCar.TorqueUpgrade++;
			}
			else if(CurrentSelectedUpgrade == WheelButton)
			{
				currentCar.BrakeUpgrade++;
				// The wheel upgrade raises the hand brake together with the brake.
				currentCar.HandBrakeUpgrade++;
			}
			else if(CurrentSelectedUpgrade == TurboButton)
			{
				currentCar.NitroUpgrade++;
			}
			else if(CurrentSelectedUpgrade == BodyButton)
			{
				currentCar.HealthUpgrade++;
			}
			
			upgradeSound.Play();
			SetUpgrades();
			SetUpgradePrices();
			SetCredits();
			Account.instance.Save();
		}else
		{
			OpenGoToShop();
		}
		// The tutorial check runs whether or not the purchase went through.
		TutorialManager.instance.CheckTutorial(MethodBase.GetCurrentMethod().Name);
	}

	/// <summary>
	/// The diamond cost is ConvertDiamonds of a single price step, Price / 5 / 5, whatever the
	/// current level. A car priced 25000 costs ConvertDiamonds(1000) at every level.
	/// </summary>
	public void UpgradeWithDiamonds()
	{
		if(UpgradeMaxedSprite.IsVisible) return;
		int base_price = currentCar.Price / 5;
		
		int diamondPrice = Account.instance.ConvertDiamonds(Mathf.RoundToInt(base_price/5));
		
		if(Account.instance.Diamonds - diamondPrice>=0)
		{
			Account.instance.Diamonds -=diamondPrice;
			if(CurrentSelectedUpgrade == EngineButton)
			{
				currentCar.PowerUpgrade++;
			}
			else if(CurrentSelectedUpgrade == IntakeButton)
			{
				currentCar.TorqueUpgrade++;
			}
			else if(CurrentSelectedUpgrade == WheelButton)
			{
				currentCar.BrakeUpgrade++;
				currentCar.HandBrakeUpgrade++;
			}
			else if(CurrentSelectedUpgrade == TurboButton)
			{
				currentCar.NitroUpgrade++;
			}
			else if(CurrentSelectedUpgrade == BodyButton)
			{
				currentCar.HealthUpgrade++;
			}
			
			upgradeSound.Play();
			SetUpgrades();
			SetUpgradePrices();
			SetCredits();
			Account.instance.Save();
		}
		else
		{
			OpenGoToShopForDiamonds();
		}
		TutorialManager.instance.CheckTutorial("Upgrade");
	}

	/// <summary>
	/// Selects the body part and previews the next health level. The extra bar starts 2 pixels past
	/// the current fill and shows the gain plus 0.03. Example: width 200 and value 0.56 give a
	/// padding of 114; a next-level value of 0.64 gives 0.08 + 0.03 = 0.11. At level 5 the maxed
	/// marker is shown instead.
	/// </summary>
	public void SelectBody()
	{
		SelectUpgrade(BodyButton);
		
		if(currentCar.HealthUpgrade < 5)
		{
			BodySelection.IsVisible = true;
			List<int> upgrades = new List<int>(Account.instance.UpgradePresets[currentCar.UpgradePreset].values);

			HealthExtra.Padding.left = Mathf.RoundToInt(Health.Width*Health.Value)+2;

			float wantedValue = 0f+0.02f*upgrades[4]+(1f-0.02f*upgrades[4])/((Account.instance.EndHealth-Account.instance.StartHealth)/(currentCar.StartHealth+(currentCar.HealthUpgrade+1)*((currentCar.EndHealth-currentCar.StartHealth)/5f)-Account.instance.StartHealth))-Health.Value;
			
			HealthExtra.Value = wantedValue+0.03f;
			HealthExtra.IsVisible = true;
		}
		else
		{
			BodyPrice.Text = "Maxed";
			UpgradeMaxedSprite.Position = BodyButton.Position;
			UpgradeMaxedSprite.IsVisible = true;
		}
	}

	/// <summary>
	/// Same preview as SelectBody for the engine, using the Power bar and the speed range.
	/// </summary>
	public void SelectEngine()
	{
		SelectUpgrade(EngineButton);
		
		if(currentCar.PowerUpgrade < 5)
		{
			EngineSelection.IsVisible = true;
			List<int> upgrades = new List<int>(Account.instance.UpgradePresets[currentCar.UpgradePreset].values);

			PowerExtra.Padding.left = Mathf.RoundToInt(Power.Width*Power.Value)+2;

			float wantedValue = 0f+0.02f*upgrades[0]+(1f-0.02f*upgrades[0])/((Account.instance.endSpeed-Account.instance.startSpeed)/(currentCar.StartSpeed+(currentCar.PowerUpgrade+1)*((currentCar.EndSpeed-currentCar.StartSpeed)/5f)-Account.instance.startSpeed))-Power.Value;

			PowerExtra.Value =wantedValue+0.03f;
			PowerExtra.IsVisible = true;
		}
		else
		{
			EnginePrice.Text = "Maxed";
			UpgradeMaxedSprite.Position = EngineButton.Position;
			UpgradeMaxedSprite.IsVisible = true;
		}
	}

	/// <summary>
	/// Same preview for the intake, using the Torque bar and the torque range.
	/// </summary>
	public void SelectIntake()
	{
		SelectUpgrade(IntakeButton);
		
		if(currentCar.TorqueUpgrade < 5)
		{
			IntakeSelection.IsVisible = true;
			List<int> upgrades = new List<int>(Account.instance.UpgradePresets[currentCar.UpgradePreset].values);

			TorqueExtra.Padding.left = Mathf.RoundToInt(Torque.Width*Torque.Value)+2;

			float wantedValue = 0f+0.02f*upgrades[1]+(1f-0.02f*upgrades[1])/((Account.instance.endTorque-Account.instance.startTorque)/(currentCar.StartTorque+(currentCar.TorqueUpgrade+1)*((currentCar.EndTorque-currentCar.StartTorque)/5f)-Account.instance.startTorque))-Torque.Value;
			
			TorqueExtra.Value = wantedValue+0.03f;
			TorqueExtra.IsVisible = true;
		}
		else
		{
			IntakePrice.Text = "Maxed";
			UpgradeMaxedSprite.Position = IntakeButton.Position;
			UpgradeMaxedSprite.IsVisible = true;
		}
	}

	/// <summary>
	/// Same preview for the turbo, using the Nitro bar and the nitro range.
	/// </summary>
	public void SelectTurbo()
	{
		SelectUpgrade(TurboButton);
		
		if(currentCar.NitroUpgrade < 5)
		{
			TurboSelection.IsVisible = true;

			List<int> upgrades = new List<int>(Account.instance.UpgradePresets[currentCar.UpgradePreset].values);

			NitroExtra.Padding.left = Mathf.RoundToInt(Nitro.Width*Nitro.Value)+2;

			float wantedValue = 0f+0.02f*upgrades[3]+(1f-0.02f*upgrades[3])/((Account.instance.nitroEnd-Account.instance.nitroStart)/(currentCar.StartNitro+(currentCar.NitroUpgrade+1)*((currentCar.EndNitro-currentCar.StartNitro)/5f)-Account.instance.nitroStart))-Nitro.Value;
			
			NitroExtra.Value = wantedValue+0.03f;
			NitroExtra.IsVisible = true;
		}
		else
		{
			TurboPrice.Text = "Maxed";
			UpgradeMaxedSprite.Position = TurboButton.Position;
			UpgradeMaxedSprite.IsVisible = true;
		}
	}

	/// <summary>
	/// Same preview for the wheels, using the Brake bar and the brake range.
	/// </summary>
	public void SelectWheel()
	{
		SelectUpgrade(WheelButton);
		
		if(currentCar.BrakeUpgrade < 5)
		{
			WheelSelection.IsVisible = true;

			List<int> upgrades = new List<int>(Account.instance.UpgradePresets[currentCar.UpgradePreset].values);

			BrakeExtra.Padding.left = Mathf.RoundToInt(Brake.Width*Brake.Value)+2;

			float wantedValue = 0f+0.02f*upgrades[2]+(1f-0.02f*upgrades[2])/((Account.instance.endBrake-Account.instance.startBrake)/(currentCar.StartBrake+(currentCar.BrakeUpgrade+1)*((currentCar.EndBrake-currentCar.StartBrake)/5f)-Account.instance.startBrake))-Brake.Value;
			
			BrakeExtra.Value = wantedValue+0.03f;
			BrakeExtra.IsVisible = true;
		}
		else
		{
			WheelPrice.Text = "Maxed";
			UpgradeMaxedSprite.Position = WheelButton.Position;
			UpgradeMaxedSprite.IsVisible = true;
		}
	}

	/// <summary>
	/// Each part button needs children named "Selection" and "NonSelection". Deselecting also hides
	/// every preview bar and the maxed marker.
	/// </summary>
	public void DeselectUpgrade()
	{
		if(CurrentSelectedUpgrade!=null)
		{
			CurrentSelectedUpgrade.transform.FindChild("Selection").GetComponent<dfControl>().IsVisible = false;
			CurrentSelectedUpgrade.transform.FindChild("NonSelection").GetComponent<dfControl>().IsVisible = true;
			PowerExtra.IsVisible = false;
			TorqueExtra.IsVisible = false;
			BrakeExtra.IsVisible = false;
			NitroExtra.IsVisible = false;
			HealthExtra.IsVisible = false;
			UpgradeMaxedSprite.IsVisible = false;
			CurrentSelectedUpgrade = null;
		}
	}

	/// <summary>
	/// Only the highlight of the previous button is undone; the caller shows the new part's own
	/// selection sprite. The maxed marker is hidden so each caller can decide again.
	/// </summary>
	public void SelectUpgrade(dfButton item)
	{
		if(CurrentSelectedUpgrade!=null)
		{
			CurrentSelectedUpgrade.transform.FindChild("Selection").GetComponent<dfControl>().IsVisible = false;
			CurrentSelectedUpgrade.transform.FindChild("NonSelection").GetComponent<dfControl>().IsVisible = true;
			PowerExtra.IsVisible = false;
			TorqueExtra.IsVisible = false;
			BrakeExtra.IsVisible = false;
			NitroExtra.IsVisible = false;
			HealthExtra.IsVisible = false;
		}
		UpgradeMaxedSprite.IsVisible = false;
		CurrentSelectedUpgrade = item;
	}

	/// <summary>
	/// Lets code outside this class start a fade on the same coroutine name, so StopAllCoroutines
	/// also halts those fades.
	/// </summary>
	public void OpacityAnimationHandler(OpacityOptions parameters)
	{
		StartCoroutine("OpacityAnimation",parameters);
	}
	/// <summary>
	/// Fades from out and then fades to in, one after the other. Either one may be null. Several of
	/// these can run at once on different controls.
	/// </summary>
	private IEnumerator OpacityAnimation(OpacityOptions parameters)
	{
		dfControl from = parameters.from;
		dfControl to = parameters.to;

		// The step is fixed from the first frame's deltaTime, so each fade lasts about 0.3 seconds
		// only at a steady frame rate. At 60 fps the step is about 0.056, or roughly 18 frames per
		// direction.
		float speed = Time.deltaTime/0.3f;
		if(from!=null)
		{
			// Forcing from visible and opaque keeps the panel on screen for the whole fade.
			// Callers that check IsVisible right after starting a fade still see the old panel.
			from.IsVisible = true;
			from.Opacity = 1f;
			while(from.Opacity >= 0.01f)
			{
				from.Opacity-=speed;
				yield return new WaitForEndOfFrame();
			}
			// Opacity goes back to 1 after hiding, so a later direct IsVisible = true shows the
			// control fully.
			from.IsVisible = false;
			from.Opacity = 1f;
		}
		if(to!=null)
		{
			to.Opacity = 0f;
			to.IsVisible = true;
			while(to.Opacity <= 0.99f)
			{
				to.Opacity+=speed;
				yield return new WaitForEndOfFrame();
			}
			// The last step can stop just short of 1 or go past it, so opacity is set to exactly
			// 1.
			to.Opacity = 1f;
		}
		yield return null;
	}

	private class BarAnimationOptions
	{
		public Transform item;
		public bool inverse;
		public bool horizontal;
		public bool endOfAnimation; 
		public float speed;
		
		public BarAnimationOptions(Transform _item, bool _inverse, bool _horizontal, bool _endOfAnimation, float _speed = 1f)
		{
			item = _item;
			inverse = _inverse;
			horizontal = _horizontal;
			endOfAnimation = _endOfAnimation;
			speed = _speed;
		}
	}

	private class PopUpOptions
	{
		public dfSprite item;
		public bool inverse;
		public PopUpOptions(dfSprite _item, bool _inverse)
		{
			item = _item;
			inverse = _inverse;
		}
	}

	/// <summary>
	/// Parameters for one OpacityAnimation: the control to fade out and the control to fade in.
	/// Pass null for either to fade in one direction only.
	/// </summary>
	public class OpacityOptions
	{
		public dfControl from;
		public dfControl to;
		
		public OpacityOptions(dfControl _from, dfControl _to)
		{
			from= _from;
			to = _to;
		}
	}
}
