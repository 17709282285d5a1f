/*
 * Drives the garage scene through the same taps, scrolls and key presses the host takes, then
 * checks the UI, the Account state and the saved PlayerPrefs after each. Each test starts from
 * Veteran's saved profile, changes single keys, and calls StartGarage again to see what a fresh
 * load makes of them, so saved state carries from one load to the next within a test. Checks that
 * depend on the time compare against DateTime.Now through Today and Now, and allow for one clock
 * tick with AssertClock. Screens that fade get Run(1) or Run(1.5f) before their visibility is
 * checked.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class GarageTests : GameTest
{
	/// <summary>
	/// Day of the year, 1 to 366, the form in which LastLoginDay and the bought days are saved and
	/// compared.
	/// </summary>
	static int Today() { return DateTime.Now.DayOfYear; }

	/// <summary>
	/// Seconds since local midnight: at 14:05:09 it gives 14*3600 + 5*60 + 9 = 50709, the same
	/// scale as the saved specialStartTime.
	/// </summary>
	static int Now() { DateTime t = DateTime.Now; return t.Hour * 3600 + t.Minute * 60 + t.Second; }

	// A countdown label at seconds left, allowing for a clock second that ticks meanwhile.
	static void AssertClock(int left, string text)
	{
		// Minutes and zero-padded seconds inside a colour tag: 300 gives "[color
		// #ffcc00]5:00[/color]", 61 gives "1:01", and minutes are not capped, so 86400 gives
		// "1440:00".
		Func<int, string> clock = s => string.Format("[color #ffcc00]{0}:{1:00}[/color]", s / 60, s % 60);
		// EndsWith lets a prefix such as "Importing Car... " stand before the clock; the text
		// itself is the failure message.
		Assert.True(text.EndsWith(clock(left)) || text.EndsWith(clock(left - 1)), text);
	}

	/// <summary>
	/// Goes through Program.Input like Tap, but with the host's scroll command and an item index
	/// for the coverflow named.
	/// </summary>
	static void Scroll(string coverflow, int index) { Program.Input("scroll " + coverflow + " " + index); }

	/// <summary>
	/// The back key as the host sends it; the escape test shows how far each press steps back.
	/// </summary>
	static void Escape() { Program.Input("key Escape"); }

	// Loads the garage and lets its pop-ups fade in.
	static Garage StartGarage()
	{
		Load("Garage");
		// One second lets the pop-ups that open on load, such as the daily reward, offers and the
		// rate prompt, finish fading in before visibility is checked.
		Run(1);
		// Found after the load, so each call returns the new scene's Garage; the tests reassign
		// their garage after every StartGarage.
		return Find<Garage>();
	}

	// A tap that opens a screen, then the fade.
	static void Open(string binding, params string[] args)
	{
		Tap(binding, args);
		Run(1);
	}

	/// <summary>
	/// A daily-reward day holds child controls named after its states, such as Collected and
	/// NotCollected; this reads whether the one named is visible.
	/// </summary>
	static bool Slot(dfControl day, string state) { return day.transform.FindChild(state).GetComponent<dfControl>().IsVisible; }

	/// <summary>
	/// The paint is read as the menu material's _DetailAlbedoMap texture, which the paint test
	/// compares by reference with Account.instance.Colors.
	/// </summary>
	static Texture Paint(Account.Car car) { return car.MenuMaterial.GetTexture("_DetailAlbedoMap"); }

	static string DealerBars(Garage g)
	{
		// The five dealer bars in the order Power, Torque, Brake, Nitro, Health, each to two
		// decimals, as in "0.40 0.28 0.28 0.28 0.40" for the Viper; the base class sets en-US, so
		// the decimal point is a dot.
		return string.Join(" ", new[] { g.CarDealerPower, g.CarDealerTorque, g.CarDealerBrake, g.CarDealerNitro, g.CarDealerHealth }.Select(b => b.Value.ToString("0.00")));
	}

	[Fact]
	public void DailyRewardFollowsTheLoginStreak()
	{
		Veteran();
		// A login yesterday with two days collected, so this start earns the third.
		PlayerPrefs.SetInt("LastLoginDay", Today() - 1);
		PlayerPrefs.SetInt("CurrentDailyReward", 2);
		Garage garage = StartGarage();
		Assert.True(garage.DailyRewardScreen.IsVisible);
		Assert.True(garage.DailyRewardEarned.IsVisible);
		Assert.False(garage.DailyRewardLost.IsVisible);
		Assert.False(garage.DailyRewardMax.IsVisible);
		for (int i = 0; i < 7; i++)
		{
			// With CurrentDailyReward raised to 3, days 0 to 2 show Collected and days 3 to 6
			// NotCollected.
			Assert.Equal(i < 3, Slot(garage.DailyRewards[i], "Collected"));
			Assert.Equal(i >= 3, Slot(garage.DailyRewards[i], "NotCollected"));
		}
		Assert.Equal(3, PlayerPrefs.GetInt("CurrentDailyReward"));
		Assert.Equal(Today(), PlayerPrefs.GetInt("LastLoginDay"));
		// Closing hides the screen only after its fade, hence the second of frames before the
		// check.
		Tap("Garage.CloseDailyReward");
		Run(1);
		Assert.False(garage.DailyRewardScreen.IsVisible);

		// At the full streak the next day pays the bonus.
		PlayerPrefs.SetInt("LastLoginDay", Today() - 1);
		// A streak already at 7 stays at 7 and pays the bonus: Veteran's 50000 becomes 55000.
		PlayerPrefs.SetInt("CurrentDailyReward", 7);
		garage = StartGarage();
		Assert.True(garage.DailyRewardMax.IsVisible);
		Assert.Equal(55000, PlayerPrefs.GetInt("Money"));
		Assert.Equal(7, PlayerPrefs.GetInt("CurrentDailyReward"));
		Assert.True(Slot(garage.DailyRewards[6], "Collected"));

		// Days missed cost one day of the streak.
		PlayerPrefs.SetInt("LastLoginDay", Today() - 3);
		// Two days missed take the streak from 4 to 3, with the lost panel instead of the earned
		// or max one, so slot 2 is the last Collected.
		PlayerPrefs.SetInt("CurrentDailyReward", 4);
		garage = StartGarage();
		Assert.True(garage.DailyRewardLost.IsVisible);
		Assert.False(garage.DailyRewardEarned.IsVisible);
		Assert.False(garage.DailyRewardMax.IsVisible);
		Assert.Equal(3, PlayerPrefs.GetInt("CurrentDailyReward"));
		Assert.True(Slot(garage.DailyRewards[2], "Collected"));
		Assert.True(Slot(garage.DailyRewards[3], "NotCollected"));

		// A last login later in the year than today was last year.
		PlayerPrefs.SetInt("LastLoginDay", Today() + 1);
		// Today()+1 is read as a day of the previous year, so it counts as a broken streak.
		garage = StartGarage();
		Assert.True(garage.DailyRewardLost.IsVisible);
		// The saved day is still brought up to today.
		Assert.Equal(Today(), PlayerPrefs.GetInt("LastLoginDay"));
	}

	[Fact]
	public void LowFundsOpenTheFirstOfferPage()
	{
		// 500 money brings up the offer, and each start adds one to SpecialOfferCounter, here from
		// 0 in the fresh save file to 1.
		Veteran(500);
		Garage garage = StartGarage();
		Assert.True(garage.SpecialOffers.IsVisible);
		Assert.True(garage.SpecialPage1.IsVisible);
		Assert.False(garage.SpecialPage2.IsVisible);
		Assert.Equal(1, PlayerPrefs.GetInt("SpecialOfferCounter"));
		// Enough money but few diamonds.
		Veteran(5000, 4);
		// Veteran rewrites money and diamonds but not SpecialOfferCounter, so the count goes on to
		// 2.
		garage = StartGarage();
		Assert.True(garage.SpecialPage1.IsVisible);
		Assert.Equal(2, PlayerPrefs.GetInt("SpecialOfferCounter"));
		// With the default 50000 money and 50 diamonds no offer shows, yet the counter still rises
		// to 3.
		Veteran();
		garage = StartGarage();
		Assert.False(garage.SpecialOffers.IsVisible);
		Assert.Equal(3, PlayerPrefs.GetInt("SpecialOfferCounter"));
	}

	[Fact]
	public void TheThirdStartRunsAFiveMinuteOffer()
	{
		Veteran();
		// A counter of 3 makes this start run the timed offer: page 2 opens, the counter goes back
		// to 0 and InSpecial is set.
		PlayerPrefs.SetInt("SpecialOfferCounter", 3);
		Garage garage = StartGarage();
		Assert.True(garage.SpecialPage2.IsVisible);
		Assert.False(garage.SpecialPage1.IsVisible);
		Assert.True(garage.SpecialPage2Button.IsVisible);
		Assert.Equal(0, PlayerPrefs.GetInt("SpecialOfferCounter"));
		Assert.Equal(1, PlayerPrefs.GetInt("InSpecial"));
		// The start is saved as seconds since midnight; the range allows one second between the
		// load and the check.
		Assert.InRange(PlayerPrefs.GetInt("specialStartTime"), Now() - 1, Now());
		// Five minutes is 300 seconds, shown as 5:00 on both the page and the timer button.
		AssertClock(300, garage.SpecialTimeLeft.Text);
		AssertClock(300, garage.SpecialTimerButtonLabel.Text);

		// A later start while it runs goes on counting from the saved start.
		PlayerPrefs.SetInt("specialStartTime", Now() - 100);
		// With 100 seconds gone, 300 - 100 = 200 shows as 3:20, and the page stays closed until
		// its button opens it.
		garage = StartGarage();
		Assert.True(garage.SpecialPage2Button.IsVisible);
		Assert.False(garage.SpecialOffers.IsVisible);
		AssertClock(200, garage.SpecialTimerButtonLabel.Text);
		Open("Garage.OpenSpecialOfferPage2");
		Assert.True(garage.SpecialPage2.IsVisible);
		AssertClock(200, garage.SpecialTimeLeft.Text);

		// Five minutes after the start the offer ends.
		garage.specialStartTime -= 200;
		// Moving the in-memory start back another 200 seconds puts it 300 seconds in the past, so
		// within a second of frames the button hides and InSpecial is cleared.
		Run(1);
		Assert.False(garage.SpecialPage2Button.IsVisible);
		Assert.False(garage.SpecialOffers.IsVisible);
		Assert.Equal(0, PlayerPrefs.GetInt("InSpecial"));
	}

	[Fact]
	public void RatePromptAfterThreeRacesUntilRatedOrRefused()
	{
		Veteran();
		// Two races is one short of the prompt.
		PlayerPrefs.SetInt("RateCounter", 2);
		Garage garage = StartGarage();
		Assert.False(garage.RateScreen.IsVisible);

		// At 3 the prompt shows on start.
		PlayerPrefs.SetInt("RateCounter", 3);
		garage = StartGarage();
		Assert.True(garage.RateScreen.IsVisible);
		Tap("Garage.Rate");
		// The store link is checked through the line the host writes to the log.
		Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=com.example.racing", log);
		Run(1);
		Assert.False(garage.RateScreen.IsVisible);
		// Once rated, a later start shows no prompt.
		garage = StartGarage();
		Assert.False(garage.RateScreen.IsVisible);

		// With NoRate cleared the prompt comes back, and NeverRate saves the flag as 1.
		PlayerPrefs.SetInt("NoRate", 0);
		garage = StartGarage();
		Tap("Garage.NeverRate");
		Assert.Equal(1, PlayerPrefs.GetInt("NoRate"));

		// Closed on a day whose reward is unseen (midnight passed), it resets the count and
		// opens the reward two seconds later.
		PlayerPrefs.SetInt("NoRate", 0);
		garage = StartGarage();
		// LastLoginDay is changed only in memory, after the load has handled today's reward, so
		// the check made on closing is what sees the new day.
		Account.instance.LastLoginDay = Today() - 1;
		Tap("Garage.CloseRate");
		Assert.Equal(0, PlayerPrefs.GetInt("RateCounter"));
		// At 1.5 seconds the reward is still closed and by 2.5 it is open, which brackets the
		// two-second delay.
		Run(1.5f);
		Assert.False(garage.DailyRewardScreen.IsVisible);
		Run(1);
		Assert.True(garage.DailyRewardScreen.IsVisible);
		Assert.False(garage.RateScreen.IsVisible);
	}

	[Fact]
	public void DealerShowsEachCarWithItsButtonsAndStats()
	{
		Veteran();
		Garage garage = StartGarage();
		// The dealer opens on the equipped car 0, the Falcon, with Equipped shown instead of a
		// price.
		Open("Garage.OpenCarDealer");
		Assert.Equal("Falcon", garage.VehicleName.Text);
		Assert.True(garage.EquippedButton.IsVisible);

		// SelectRight moves to index 1.
		Tap("Garage.SelectRight");
		Assert.Equal("Viper", garage.VehicleName.Text);
		Assert.True(garage.BuyButton.IsVisible);
		Assert.False(garage.LevelRequiredButton.IsVisible);
		// Prices use a dot as the thousands separator: 10000 shows as "10.000".
		Assert.Equal("10.000", Child(garage.BuyButton, "Price"));
		Assert.Equal("100", Child(garage.DiamondButton, "Price"));
		Assert.Equal("0.40 0.28 0.28 0.28 0.40", DealerBars(garage));
		// Only the shown car's garage model is active.
		Assert.True(Account.instance.Cars[1].GarageModel.activeSelf);
		Assert.False(Account.instance.Cars[0].GarageModel.activeSelf);

		// Level 1 is below the Titan's level 3.
		Tap("Garage.SelectRight");
		Assert.Equal("Titan", garage.VehicleName.Text);
		Assert.False(garage.BuyButton.IsVisible);
		Assert.True(garage.LevelRequiredButton.IsVisible);
		Assert.Equal("Requires level 3", Child(garage.LevelRequiredButton, "Price"));
		Assert.True(garage.DiamondButton.IsVisible);
		Assert.Equal("0.55 0.46 0.46 0.37 0.50", DealerBars(garage));

		// From the last car, index 2, SelectRight wraps to 0, and SelectLeft from 0 wraps back to
		// 2.
		Tap("Garage.SelectRight");
		Assert.Equal("Falcon", garage.VehicleName.Text);
		Tap("Garage.SelectLeft");
		Assert.Equal("Titan", garage.VehicleName.Text);

		// At the required level the car can be bought.
		Account.instance.PlayerLevel = 3;
		// The test leaves the Titan and comes back to it so that its buttons are worked out again
		// with the new level.
		Tap("Garage.SelectLeft");
		Tap("Garage.SelectRight");
		Assert.True(garage.BuyButton.IsVisible);
		Assert.False(garage.LevelRequiredButton.IsVisible);
	}

	[Fact]
	public void BuyingWithMoneyImportsTheCar()
	{
		// 9000 is below the Viper's 10000, so the shop prompt opens and neither the money nor the
		// import state changes.
		Veteran(9000);
		Garage garage = StartGarage();
		Open("Garage.OpenCarDealer");
		Tap("Garage.SelectRight");
		Tap("Garage.BuyCar");
		Assert.True(garage.GoToShop.IsVisible);
		Assert.Equal(9000, Account.instance.Money);
		Assert.False(Account.instance.Cars[1].inImport);

		Veteran();
		// With 50000, buying costs 10000 and starts an import instead of unlocking; the flag is
		// saved under the car's name followed by inImport.
		garage = StartGarage();
		Open("Garage.OpenCarDealer");
		Tap("Garage.SelectRight");
		Tap("Garage.BuyCar");
		Assert.Equal(40000, PlayerPrefs.GetInt("Money"));
		Assert.Equal(1, PlayerPrefs.GetInt("ViperinImport"));
		Assert.False(Account.instance.Cars[1].Unlocked);
		Assert.True(garage.ImportTimer.IsVisible);
		// The import runs 60 seconds here, shown as 1:00 after the label's prefix.
		AssertClock(60, Child(garage.ImportTimer, "Price"));
		Assert.StartsWith("Importing Car... ", Child(garage.ImportTimer, "Price"));

		MessageSystem messages = Find<MessageSystem>();
		Assert.False(Shown(messages.Message));
		// The import message shows only after the dealer is left for the main screen and its fade
		// has run.
		Tap("Garage.BackToMain");
		Run(1);
		Assert.True(Shown(messages.Message));
		Assert.Equal("Importing \nViper", messages.Name.Text);
		AssertClock(60, messages.Timer.Text);

		// A two-day import bought yesterday at this time still has a day to go.
		PlayerPrefs.SetInt("ViperboughtDay", Today() - 1);
		garage = StartGarage();
		// ImportTime is set after the load, so the two-day span only affects the dealer's
		// countdown: 2 * 86400 minus the one day gone leaves 86400 seconds, shown as 1440:00.
		Account.instance.Cars[1].ImportTime = 2 * 86400;
		Open("Garage.OpenCarDealer");
		Tap("Garage.SelectRight");
		AssertClock(86400, Child(garage.ImportTimer, "Price"));
		Assert.False(Account.instance.Cars[1].Unlocked);
		// Bought on a later day of the year than today: last year, so it is in.
		PlayerPrefs.SetInt("ViperboughtDay", Today() + 1);
		StartGarage();
		Assert.True(Find<MessageSystem>().Completed.IsVisible);
		// Back to today, so the next case turns on the bought time alone.
		PlayerPrefs.SetInt("ViperboughtDay", Today());

		// A start after the import time.
		PlayerPrefs.SetFloat("ViperboughtTime", PlayerPrefs.GetFloat("ViperboughtTime", 0) - 60);
		// With the saved bought time moved 60 seconds earlier, the one-minute import is already
		// over when the garage loads.
		garage = StartGarage();
		messages = Find<MessageSystem>();
		Assert.True(messages.Completed.IsVisible);
		Assert.False(messages.Timer.IsVisible);
		// Going to the car from the completed message opens the dealer on that car, now unlocked
		// and ready to equip.
		Open("MessageSystem.GoToCar");
		Assert.Equal("Viper", garage.VehicleName.Text);
		Assert.True(Account.instance.Cars[1].Unlocked);
		Assert.True(garage.EquipButton.IsVisible);
	}

	[Fact]
	public void BuyingWithDiamondsUnlocksAtOnceForATenthDuringImport()
	{
		// The Viper costs 100 diamonds outright, more than the 50 held, so the diamond shop prompt
		// opens.
		Veteran(50000, 50);
		Garage garage = StartGarage();
		Open("Garage.OpenCarDealer");
		Tap("Garage.SelectRight");
		Tap("Garage.BuyCarWithDiamonds");
		Assert.True(garage.GoToShopForDiamonds.IsVisible);
		Assert.Equal(50, Account.instance.Diamonds);
		Assert.False(Account.instance.Cars[1].Unlocked);

		// Once the import has been started with money, the diamond price drops to a tenth, 100 to
		// 10, and paying it unlocks the car at once: 50 - 10 = 40.
		Tap("Garage.BuyCar");
		Assert.Equal("10", Child(garage.DiamondButton, "Price"));
		Tap("Garage.BuyCarWithDiamonds");
		Assert.Equal(40, PlayerPrefs.GetInt("Diamonds"));
		Assert.Equal(1, PlayerPrefs.GetInt("ViperUnlocked"));
		Assert.True(garage.EquipButton.IsVisible);
		Assert.False(garage.DiamondButton.IsVisible);
	}

	[Fact]
	public void TheEquippedCarIsSavedAndRaced()
	{
		Veteran();
		PlayerPrefs.SetInt("ViperUnlocked", 1);
		Garage garage = StartGarage();
		Open("Garage.OpenCarDealer");
		Tap("Garage.SelectRight");
		Assert.True(garage.EquipButton.IsVisible);
		// Equipping changes CurrentCar in memory only; the saved value stays 0 until leaving the
		// dealer writes it.
		Tap("Garage.EquipCar");
		Assert.True(garage.EquippedButton.IsVisible);
		Assert.Equal(1, Account.instance.CurrentCar);
		Assert.Equal(0, PlayerPrefs.GetInt("CurrentCar"));
		Tap("Garage.BackToMain");
		Assert.Equal(1, PlayerPrefs.GetInt("CurrentCar"));
	}

	[Fact]
	public void CarsOwnedShowsCustomizeOnlyForOwnedCars()
	{
		Veteran();
		PlayerPrefs.SetInt("ViperUnlocked", 1);
		Garage garage = StartGarage();
		Open("Garage.OpenCarsOwned");
		Assert.True(Account.instance.Cars[0].GarageModel.activeSelf);
		Assert.True(garage.customizeButton.IsVisible);
		Assert.False(garage.lockedButton.IsVisible);
		// The owned carousel steps through every car in order and wraps; the Titan at index 2 is
		// not owned, so it shows the locked button instead of customize.
		Tap("Garage.SelectCarOwnedRight");
		Assert.True(Account.instance.Cars[1].GarageModel.activeSelf);
		Assert.False(Account.instance.Cars[0].GarageModel.activeSelf);
		Assert.True(garage.customizeButton.IsVisible);
		Tap("Garage.SelectCarOwnedRight");
		Assert.False(garage.customizeButton.IsVisible);
		Assert.True(garage.lockedButton.IsVisible);
		Tap("Garage.SelectCarOwnedRight");
		Assert.True(Account.instance.Cars[0].GarageModel.activeSelf);
		Tap("Garage.SelectCarOwnedLeft");
		Assert.True(Account.instance.Cars[2].GarageModel.activeSelf);
		Assert.False(Account.instance.Cars[0].GarageModel.activeSelf);
	}

	[Fact]
	public void UpgradesPreviewChargeAndMaxOut()
	{
		Veteran();
		PlayerPrefs.SetInt("ViperUnlocked", 1);
		// The Viper is equipped with torque already at 4 of 5, so one more torque upgrade maxes
		// it.
		PlayerPrefs.SetInt("CurrentCar", 1);
		PlayerPrefs.SetInt("ViperTorqueUpgrade", 4);
		Garage garage = StartGarage();
		Open("Garage.OpenUpgrade");
		string[][] parts = { new[] { "Engine", "Power" }, new[] { "Intake", "Torque" }, new[] { "Wheel", "Brake" }, new[] { "Turbo", "Nitro" }, new[] { "Body", "Health" } };
		// Each pair is a button name and its stat name; selecting a part shows its own selection
		// and only that stat's Extra preview.
		foreach (string[] part in parts)
		{
			Tap("Garage.Select" + part[0]);
			Assert.True(Control(part[0] + "Selection").IsVisible);
			foreach (string[] other in parts)
				Assert.Equal(other == part, Control(other[1] + "Extra").IsVisible);
		}
		// Power at level 0 costs 400 and torque at level 4 costs 2.000.
		Assert.Equal("400", Label("EnginePrice"));
		Assert.Equal("2.000", Label("IntakePrice"));

		Tap("Garage.SelectEngine");
		float power = garage.Power.Value;
		// One upgrade with money costs 400: 50000 - 400 = 49600, the level reads 1/5 and the next
		// price 800.
		Tap("Garage.Upgrade");
		Assert.Equal(49600, PlayerPrefs.GetInt("Money"));
		Assert.Equal(1, PlayerPrefs.GetInt("ViperPowerUpgrade"));
		Assert.Equal("1/5", Label("EngineUpgradeAmount"));
		Assert.Equal("800", Label("EnginePrice"));
		Assert.True(garage.Power.Value > power);
		// The diamond route costs one diamond, 50 to 49, and raises the same stat to 2.
		Tap("Garage.UpgradeWithDiamonds");
		Assert.Equal(49, PlayerPrefs.GetInt("Diamonds"));
		Assert.Equal(2, PlayerPrefs.GetInt("ViperPowerUpgrade"));

		Tap("Garage.SelectIntake");
		// Torque from 4 to 5 costs 2000: 49600 - 2000 = 47600, after which the price reads Maxed.
		Tap("Garage.Upgrade");
		Assert.Equal(47600, Account.instance.Money);
		Assert.Equal("Maxed", Label("IntakePrice"));
		Assert.True(garage.UpgradeMaxedSprite.IsVisible);
		// A maxed stat sells nothing more.
		Tap("Garage.Upgrade");
		Tap("Garage.UpgradeWithDiamonds");
		Assert.Equal(47600, Account.instance.Money);
		Assert.Equal(49, Account.instance.Diamonds);
		Assert.Equal(5, Account.instance.Cars[1].TorqueUpgrade);

		// Too little money or diamonds asks for the shop.
		Account.instance.Money = 100;
		Account.instance.Diamonds = 0;
		// Body has no upgrade yet; each currency that falls short opens its own shop prompt and
		// the level stays 0.
		Tap("Garage.SelectBody");
		Tap("Garage.Upgrade");
		Assert.True(garage.GoToShop.IsVisible);
		Tap("Garage.UpgradeWithDiamonds");
		Assert.True(garage.GoToShopForDiamonds.IsVisible);
		Assert.Equal(0, Account.instance.Cars[1].HealthUpgrade);
	}

	[Fact]
	public void CustomizingPartsZoomsPreviewsAndInstalls()
	{
		Veteran();
		StartGarage();
		// The camera and the Falcon's model are taken before customize opens, and the same objects
		// are checked throughout.
		CustomizeMenu menu = Find<CustomizeMenu>();
		Transform camera = menu.thisCamera;
		CustomizableCar car = Account.instance.Cars[0].GarageModel.GetComponent<CustomizableCar>();
		Open("Garage.OpenCustomize");
		// After 1.5 seconds each part has the camera within 0.1 of its own CamPosition and shows
		// its arrows, but no install button while the owned variation is shown; Wheel is left
		// selected for the steps after the loop.
		foreach (string part in new[] { "Neon", "Spoiler", "Wheel" })
		{
			Tap("CustomizeMenu.Select" + part);
			Run(1.5f);
			CustomizableCar.CarPart shown = part == "Neon" ? car.currentNeon : part == "Spoiler" ? car.currentSpoiler : car.currentWheel;
			Assert.True(Vector3.Distance(camera.position, shown.CamPosition.position) <= 0.1f, part);
			Assert.True(Control(part + "Arrows").IsVisible);
			Assert.False(menu.installButton.IsVisible);
			if (part != "Wheel")
			{
				Tap("CustomizeMenu.Deselect");
				Run(1.5f);
			}
		}

		// True when every wheel has variation v active and it is the only active one.
		Func<int, bool> wheelsShow = v => car.Wheels.TrueForAll(w => w.Variations[v].activeSelf && w.Variations.FindAll(g => g.activeSelf).Count == 1);
		// From the owned variation 0, PreviousWheel wraps to 2, and install shows only while a
		// variation not owned is on.
		Tap("CustomizeMenu.PreviousWheel");
		Assert.True(wheelsShow(2));
		Assert.True(menu.installButton.IsVisible);
		Tap("CustomizeMenu.NextWheel");
		Assert.True(wheelsShow(0));
		Assert.False(menu.installButton.IsVisible);
		Tap("CustomizeMenu.NextWheel");
		// Installing variation 1 costs 1000, 50000 to 49000, and saves it under FalconWheel.
		Tap("CustomizeMenu.Install");
		Assert.Equal(49000, PlayerPrefs.GetInt("Money"));
		Assert.Equal(1, PlayerPrefs.GetInt("FalconWheel"));
		Assert.False(menu.installButton.IsVisible);

		// Leaving the part puts back what is owned.
		Tap("CustomizeMenu.NextWheel");
		// Browsing on to 2 and then deselecting puts back the installed 1.
		Assert.True(wheelsShow(2));
		Tap("CustomizeMenu.Deselect");
		Assert.True(wheelsShow(1));
		Run(1.5f);
		Assert.False(menu.inCustomize);

		// The next start shows the saved wheels.
		StartGarage();
		// The model is looked up again because StartGarage builds a new scene.
		car = Account.instance.Cars[0].GarageModel.GetComponent<CustomizableCar>();
		Assert.True(wheelsShow(1));
	}

	[Fact]
	public void PaintPreviewsAtOnceAndBuyingKeepsIt()
	{
		Veteran();
		// The saved colour 1 is applied to the Falcon on load.
		PlayerPrefs.SetInt("FalconCarColor", 1);
		StartGarage();
		Account.Car falcon = Account.instance.Cars[0];
		Assert.Same(Account.instance.Colors[1], Paint(falcon));
		Open("Garage.OpenCustomize");
		// The palette opens on the car's own colour, which costs nothing.
		Tap("CustomizeMenu.BuyColor");
		Assert.Equal(50000, Account.instance.Money);
		// Scrolling shows colour 2 straight away without charging; buying it costs 1000, and
		// buying the same colour again charges nothing.
		Scroll("CarPaintScroll", 2);
		Assert.Same(Account.instance.Colors[2], Paint(falcon));
		Tap("CustomizeMenu.BuyColor");
		Assert.Equal(49000, Account.instance.Money);
		Assert.Equal(2, falcon.CarColor);
		Tap("CustomizeMenu.BuyColor");
		Assert.Equal(49000, Account.instance.Money);

		// Scrolling to 0 only previews; leaving puts back the bought colour 2 and saves it.
		Scroll("CarPaintScroll", 0);
		Assert.Same(Account.instance.Colors[0], Paint(falcon));
		Tap("Garage.BackToMain");
		Assert.Same(Account.instance.Colors[2], Paint(falcon));
		Assert.Equal(2, PlayerPrefs.GetInt("FalconCarColor"));
		// Customize opens again on the car's own colour.
		Run(1);
		Open("Garage.OpenCustomize");
		Assert.Equal(2, Garage.instance.CarPaintScroll.selectedIndex);
		Assert.Same(Account.instance.Colors[2], Paint(falcon));
	}

	[Fact]
	public void DecalsShowTheirPriceUntilBought()
	{
		Veteran();
		// Decal 2 is saved as owned, decal 1 is bought here and decal 3 stays for sale, while
		// index 0 asks for no purchase in this test.
		PlayerPrefs.SetInt("FalconDecalUnlocked2", 1);
		Garage garage = StartGarage();
		Open("Garage.OpenCustomize");
		Assert.False(garage.buyDecal.IsVisible);
		Scroll("DecalScroll", 1);
		Assert.True(Shown(garage.priceDecal));
		// Decal 1 costs 500: 50000 - 500 = 49500, saved as FalconDecalUnlocked1.
		Assert.Equal("500", garage.priceDecal.Text);
		Tap("Garage.BuyDecal");
		Assert.Equal(49500, Account.instance.Money);
		Assert.Equal(1, PlayerPrefs.GetInt("FalconDecalUnlocked1"));
		Assert.False(garage.buyDecal.IsVisible);
		Scroll("DecalScroll", 3);
		Assert.True(garage.buyDecal.IsVisible);
		Scroll("DecalScroll", 2);
		Assert.False(garage.buyDecal.IsVisible);
		Scroll("DecalScroll", 3);
		Scroll("DecalScroll", 0);
		Assert.False(garage.buyDecal.IsVisible);

		// A decal chosen but not bought is not kept; a bought one is, and customize opens on it.
		Scroll("DecalScroll", 3);
		// Leaving while showing the unbought decal 3 saves 0, the decal in use before.
		Tap("Garage.BackToMain");
		Assert.Equal(0, PlayerPrefs.GetInt("FalconDecal"));
		Run(1);
		Open("Garage.OpenCustomize");
		Assert.Equal(0, garage.DecalScroll.selectedIndex);
		Assert.False(garage.buyDecal.IsVisible);
		Scroll("DecalScroll", 1);
		Tap("Garage.BackToMain");
		Assert.Equal(1, PlayerPrefs.GetInt("FalconDecal"));
		Run(1);
		Open("Garage.OpenCustomize");
		Assert.Equal(1, garage.DecalScroll.selectedIndex);
		Assert.False(garage.buyDecal.IsVisible);
	}

	[Fact]
	public void PartsPaintAndDecalsNeedTheMoney()
	{
		// 400 is short of each purchase tried here, decal 2, colour 2 and the next spoiler; each
		// opens the shop prompt and nothing is spent or saved.
		Veteran(400);
		PlayerPrefs.SetInt("FalconCarColor", 0);
		Garage garage = StartGarage();
		Open("Garage.OpenCustomize");
		Scroll("DecalScroll", 2);
		Tap("Garage.BuyDecal");
		Assert.True(garage.GoToShop.IsVisible);
		Assert.Equal(0, PlayerPrefs.GetInt("FalconDecalUnlocked2"));
		// The prompt is closed and has faded out before the next purchase is tried.
		Tap("Garage.CloseGoToShop");
		Run(1);
		Scroll("CarPaintScroll", 2);
		Tap("CustomizeMenu.BuyColor");
		Assert.True(garage.GoToShop.IsVisible);
		Assert.Equal(0, Account.instance.Cars[0].CarColor);
		Tap("Garage.CloseGoToShop");
		Run(1);
		Tap("CustomizeMenu.SelectSpoiler");
		Run(1.5f);
		Tap("CustomizeMenu.NextSpoiler");
		Tap("CustomizeMenu.Install");
		Assert.True(garage.GoToShop.IsVisible);
		Assert.Equal(0, Account.instance.Cars[0].customizeValues.Spoiler);
		Assert.Equal(400, Account.instance.Money);
	}

	[Fact]
	public void LeavingTheDealerGoesBackToTheEquippedCar()
	{
		Veteran();
		Garage garage = StartGarage();
		Open("Garage.OpenCarDealer");
		// SelectLeft from the Falcon wraps to the Titan at index 2; leaving the dealer shows the
		// equipped car again.
		Tap("Garage.SelectLeft");
		Tap("Garage.BackToMain");
		Assert.False(Account.instance.Cars[2].GarageModel.activeSelf);
		Assert.True(Account.instance.Cars[0].GarageModel.activeSelf);
		// Customize prices the equipped Falcon's decals, not the Titan's.
		Run(1);
		Open("Garage.OpenCustomize");
		Scroll("DecalScroll", 1);
		Assert.Equal("500", garage.priceDecal.Text);
	}

	[Fact]
	public void ShopPagesSwitchAndBackClosesThem()
	{
		Veteran();
		// With Fuel at 7 the refill price reads 150.
		PlayerPrefs.SetInt("Fuel", 7);
		Garage garage = StartGarage();
		// Tap passes "False" on as a second word of the OpenShop input line.
		Open("Garage.OpenShop", "False");
		Assert.True(garage.ShopBuyMoney.IsVisible);
		Assert.True(garage.LikeOnFacebook.IsVisible);
		Assert.True(garage.LikeOnTwitter.IsVisible);
		Tap("Garage.SwitchMoneyPage");
		Assert.True(garage.ShopMoneyPage2.IsVisible);
		Assert.False(garage.ShopMoneyPage1.IsVisible);
		// SwitchCurrency moves from the money shop to the coins one, which opens on its first
		// page.
		Tap("Garage.SwitchCurrency");
		Assert.True(garage.ShopBuyCoins.IsVisible);
		Assert.False(garage.ShopBuyMoney.IsVisible);
		Assert.True(garage.ShopCoinsPage1.IsVisible);
		Tap("Garage.SwitchCoinsPage");
		Assert.True(garage.ShopCoinsPage2.IsVisible);
		// Back closes the shop from its second coins page.
		Tap("Garage.Back");
		Run(1);
		Assert.False(garage.ShopBuyCoins.IsVisible);

		Tap("Garage.OpenShopDiamonds");
		Run(1);
		Assert.True(garage.ShopBuyCoins.IsVisible);
		// The refill screen replaces the coins shop rather than opening over it.
		Tap("Garage.OpenRefillGas");
		Run(1);
		Assert.False(garage.ShopBuyCoins.IsVisible);
		Assert.True(garage.ShopRefillGas.IsVisible);
		Assert.Equal("150", garage.FuelPrice.Text);
		Tap("Garage.Back");
		Run(1);
		Assert.False(garage.ShopRefillGas.IsVisible);
	}

	[Fact]
	public void SocialButtonsPayOnceAndHide()
	{
		Veteran();
		Garage garage = StartGarage();
		Open("Garage.OpenShop", "False");
		// Each like logs its link and pays 1000 once: 50000 to 51000 to 52000.
		Tap("Garage.LikeFacebook");
		Assert.Equal(51000, PlayerPrefs.GetInt("Money"));
		Tap("Garage.LikeTwitter");
		Assert.Contains(log, l => l.StartsWith("OpenURL: https://www.facebook.com/"));
		Assert.Contains(log, l => l.StartsWith("OpenURL: https://twitter.com/"));
		Assert.Equal(52000, PlayerPrefs.GetInt("Money"));
		Assert.False(garage.LikeOnFacebook.IsVisible);
		Assert.False(garage.LikeOnTwitter.IsVisible);
		Tap("Garage.Back");
		Run(1);
		Open("Garage.OpenShop", "False");
		Assert.False(garage.LikeOnFacebook.IsVisible);
		Assert.False(garage.LikeOnTwitter.IsVisible);

		// The votes on the earn-money screen share the flags with the shop's buttons.
		PlayerPrefs.SetInt("LikedOnFacebook", 0);
		// With both flags cleared, the earn-money votes pay again: 52000 + 2000 = 54000.
		PlayerPrefs.SetInt("LikedOnTwitter", 0);
		garage = StartGarage();
		// The log is cleared so that only the votes' two links are counted, Facebook first, then
		// Twitter.
		log.Clear();
		Open("Garage.OpenEarnMoney");
		Tap("Garage.FacebookVote");
		Tap("Garage.TwitterVote");
		Assert.Collection(log.FindAll(l => l.StartsWith("OpenURL")), l => Assert.StartsWith("OpenURL: https://www.facebook.com/", l), l => Assert.StartsWith("OpenURL: https://twitter.com/", l));
		Assert.Equal(54000, PlayerPrefs.GetInt("Money"));
		Assert.False(garage.Facebook.IsVisible);
		Assert.False(garage.Twitter.IsVisible);
		Tap("Garage.CloseEarnMoney");
		Run(1);
		// The shop's buttons follow the flags that the votes set.
		Open("Garage.OpenShop", "False");
		Assert.False(garage.LikeOnFacebook.IsVisible);
		Assert.False(garage.LikeOnTwitter.IsVisible);
	}

	[Fact]
	public void EscapeStepsBackOncePerSecondThenOffersToQuit()
	{
		Veteran();
		Garage garage = StartGarage();
		Open("Garage.OpenCustomize");
		Tap("CustomizeMenu.SelectWheel");
		Run(1.5f);
		// Shop over customize over a selected wheel leaves three layers to back out of.
		Open("Garage.OpenShop", "False");
		// Two presses in a row close only the shop, since the second falls within the one-second
		// wait.
		Escape();
		Escape();
		Run(1);
		Assert.False(garage.ShopBuyMoney.IsVisible);
		Assert.True(garage.customizeMenu.inCustomize);
		// The next press deselects the wheel, which takes the 1.5-second camera move.
		Escape();
		Run(1.5f);
		Assert.False(garage.customizeMenu.inCustomize);
		Assert.True(garage.CustomizeMenuScreen.IsVisible);
		Escape();
		Run(1);
		Assert.False(garage.CustomizeMenuScreen.IsVisible);
		Assert.True(garage.MenuBar.IsVisible);

		// From level select one press goes back to the garage.
		Tap("Garage.PlayGame");
		Run(1);
		Escape();
		Run(1);
		Assert.False(LevelSelect.instance.LevelSelectUI.IsVisible);
		Assert.True(garage.GarageUI.IsVisible);
		// On the garage's main screen a press opens the quit screen.
		Escape();
		Run(1);
		Assert.True(garage.QuitScreen.IsVisible);

		// Quitting writes the in-memory money to the saved prefs and sets the host's quitting
		// flag.
		Account.instance.Money = 12345;
		Tap("Garage.QuitGame");
		Assert.True(EngineHost.quitting);
		Assert.Equal(12345, PlayerPrefs.GetInt("Money"));
	}

	[Fact]
	public void LinksEndGameEarnMoneyAndShowroom()
	{
		Veteran();
		PlayerPrefs.SetInt("ViperUnlocked", 1);
		Garage garage = StartGarage();
		// Both buttons open the developer page on the store, so two such lines are logged.
		Tap("Garage.MoreGames");
		Tap("Garage.ShowRelatedGames");
		Assert.Equal(2, log.FindAll(l => l.StartsWith("OpenURL: https://play.google.com/store/apps/developer?id=")).Count);

		Open("Garage.OpenEndGameScreen");
		Assert.True(garage.EndGameScreen.IsVisible);
		Tap("Garage.CloseEndGameScreen");
		Run(1);
		Assert.False(garage.EndGameScreen.IsVisible);
		// Closing the end-game screen saves EndGame as 1.
		Assert.Equal(1, PlayerPrefs.GetInt("EndGame"));

		Open("Garage.OpenEarnMoney");
		Assert.True(garage.EarnMoney.IsVisible);
		Tap("Garage.CloseEarnMoney");
		Run(1);
		Assert.False(garage.EarnMoney.IsVisible);

		// The owned cars, here the Falcon and the Viper, show their Normal model, and the locked
		// Titan shows its Silhouette.
		Tap("Garage.SetCarsInShowroom");
		for (int i = 0; i < 3; i++)
		{
			Transform model = Account.instance.Cars[i].GarageModel.transform;
			Assert.Equal(i < 2, model.FindChild("Normal").gameObject.activeSelf);
			Assert.Equal(i == 2, model.FindChild("Silhouette").gameObject.activeSelf);
		}
	}

	/// <summary>
	/// One moving touch at mid width and height y for a single frame; touches are then cleared, so
	/// later frames see none.
	/// </summary>
	static void Touch(float y, float dx, float dy)
	{
		EngineHost.SetTouches(new Touch { position = new Vector2(Screen.width / 2, y), deltaPosition = new Vector2(dx, dy), phase = TouchPhase.Moved });
		EngineHost.Frame();
		EngineHost.SetTouches();
	}

	[Fact]
	public void GarageCameraTurnsWithADragInTheMiddleBand()
	{
		Veteran();
		StartGarage();
		Transform camera = Find<TouchCameraOrbit>().transform;
		float yaw = camera.eulerAngles.y;
		// A 100-pixel horizontal drag in the middle band turns the yaw by 4 degrees.
		Touch(Screen.height / 2, 100, 0);
		Assert.Equal(4, Mathf.DeltaAngle(yaw, camera.eulerAngles.y), 3);
		// The bottom fifth and top eleventh do not turn it.
		yaw = camera.eulerAngles.y;
		// One touch in each band that does not turn the camera.
		Touch(Screen.height / 10, 100, 0);
		Touch(Screen.height - 20, 100, 0);
		Assert.Equal(0, Mathf.DeltaAngle(yaw, camera.eulerAngles.y), 3);
		// Without a touch it turns 3 degrees a second, the way the last drag went.
		Run(1);
		// Over one second of frames it turns 3 degrees in the drag's direction, checked to one
		// decimal place.
		Assert.Equal(3, Mathf.DeltaAngle(yaw, camera.eulerAngles.y), 1);

		// Twenty drags down keep the pitch between 20 and 88 degrees after each frame, and twenty
		// drags up bring it to the 20-degree floor.
		for (int i = 0; i < 20; i++)
		{
			Touch(Screen.height / 2, 0, -100);
			Assert.InRange(camera.eulerAngles.x, 20, 88.001f);
		}
		for (int i = 0; i < 20; i++)
			Touch(Screen.height / 2, 0, 100);
		Assert.Equal(20, camera.eulerAngles.x, 3);

		// Still while a part is customized.
		Open("Garage.OpenCustomize");
		Tap("CustomizeMenu.SelectWheel");
		Run(1.5f);
		// Compared as printed strings, so values that agree to the printed precision count as
		// still.
		Vector3 held = camera.eulerAngles;
		Touch(Screen.height / 2, 100, 100);
		Run(1);
		Assert.Equal(held.ToString(), camera.eulerAngles.ToString());
	}
}
