/*
 * Drives the level-select screen: mode choice, mode stats, the career ladder, one-time purchases
 * and the start of a race. startLevelSelect hides every panel and builds the ladder from
 * Account.instance.LevelCareer. Each Select method fills the description panel, star bars and
 * reward for one mode and sets Account.instance.gameState. PlayRace and the loading text in
 * loadlevel read that state later. Panel changes go through
 * Garage.instance.OpacityAnimationHandler with a from control and a to control. StartGame spends
 * one fuel and loads the World scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

public class LevelSelect : MonoBehaviour
{
	public static LevelSelect instance;
	
	public dfSprite LevelSelectUI;
	
	public dfSprite ModeSelection;
	public Ladder ladder;
	
	/// <summary>
	/// escapeCooldown and escapeStart allow Escape to act at most once per second, since GetKey
	/// stays true on every frame the key is held.
	/// </summary>
	private float escapeCooldown = 1f;
	private float escapeStart;
	
	public dfSprite ModeDescription;
	public dfLabel ModeName;
	public dfLabel ModeExplanation;
	public dfSprite ModeStats;
	public dfLabel ModeRank;
	public dfProgressBar ModeProgression;
	
	public List<dfProgressBar> Stars = new List<dfProgressBar>();
	
	public dfLabel ModeReward;
	public dfLabel ModeCost;
	public dfLabel ModeLevel;
	
	public List<dfSprite> GangPortraits = new List<dfSprite>();
	public dfSprite PolicePortrait;
	
	public dfSprite CareerGlow;
	public dfSprite TimedRaceGlow;
	public dfSprite MarkedManGlow;
	
	private dfSprite currentGlow;
	
	public bool TimedRaceUnlocked;
	public bool MarkedManUnlocked;
	
	public dfSprite OneTimePurchaseScreen;
	public List<dfButton> OneTimePurchaseItems = new List<dfButton>();
	
	public List<dfButton> CareerGangs = new List<dfButton>();
	
	public List<dfSprite> BossSmackTalk = new List<dfSprite>();

	public void startLevelSelect ()
	{
		instance = this;
		
		LevelSelectUI.IsVisible = false;
		OneTimePurchaseScreen.IsVisible = false;
		ModeDescription.IsVisible = false;
		ModeStats.IsVisible = false;
		CareerGlow.IsVisible = false;
		TimedRaceGlow.IsVisible = false;
		MarkedManGlow.IsVisible = false;
		currentGlow = null;
		
		for (int i = 0; i < BossSmackTalk.Count; i ++)
		{
			BossSmackTalk[i].IsVisible = false;
		}
		
		ladder.thisSprite.IsVisible = false;
		ModeSelection.IsVisible = true;
		ladder.SetLadder(Account.instance.LevelCareer);
	}

	void Update()
	{
		if (Input.GetKey(KeyCode.Escape) && LevelSelectUI.IsVisible == true
			&& escapeStart + escapeCooldown < Time.time)
		{
			escapeStart = Time.time;
			// Escape backs out one step: from the ladder to mode selection, otherwise out of level
			// select.
			if (ladder.thisSprite.IsVisible == true)
				hideLadder();
			else {
				hideLevelSelect ();
			}
		}
	}
	
	public void showLadder ()
	{
		Garage.instance.OpacityAnimationHandler(new Garage.OpacityOptions(ModeSelection, ladder.thisSprite));
	}
	
	public void hideLadder ()
	{
		Garage.instance.OpacityAnimationHandler(new Garage.OpacityOptions(ladder.thisSprite, ModeSelection));
	}
	
	public void showLevelSelect ()
	{
		Garage.instance.OpacityAnimationHandler(new Garage.OpacityOptions(Garage.instance.GarageUI, LevelSelectUI));
		
		// Career levels come in groups of four: levels 1-4 are group 0 and 5-8 are group 1, so
		// level 6 gives 5 / 4 = 1 by integer division.
		int activeGangGroup = Mathf.FloorToInt(((Account.instance.LevelCareer-1) / 4));
		
		for (int i = 0; i < CareerGangs.Count; i ++)
		{
			// Gangs up to the active group are enabled, and their first child control is shown
			// only for groups before the active one. Later gangs are disabled with that child
			// hidden.
			if (i <= activeGangGroup)
			{	
				CareerGangs[i].Enable();
				
				if (i != activeGangGroup)
				{	
					CareerGangs[i].transform.GetChild(0).GetComponent<dfControl>().IsVisible = true;
				}
				else
				{	
					CareerGangs[i].transform.GetChild(0).GetComponent<dfControl>().IsVisible = false;
				}
			}
			else
			{	
				CareerGangs[i].Disable();
				CareerGangs[i].transform.GetChild(0).GetComponent<dfControl>().IsVisible = false;
			}
		}
		
		// The tutorial check is keyed by this method's name, so renaming showLevelSelect changes
		// which check runs.
		TutorialManager.instance.CheckTutorial((System.Reflection.MethodInfo.GetCurrentMethod().Name));
	}
	
	public void hideLevelSelect ()
	{
		if (ladder.thisSprite.IsVisible == true)
		{
			hideLadder();
		}
		else
		{
			Garage.instance.BackToGarage();
		}
	}

	public void LoadLevel()
	{
		Garage.instance.OpacityAnimationHandler(new Garage.OpacityOptions(null, Garage.instance.LoadingScreen));
		StartCoroutine(loadlevel());
	}

	IEnumerator loadlevel()
	{
		// States not handled by these three checks leave the loading labels as they were.
		if (Account.instance.gameState == Account.GameState.BossRace ||
		    Account.instance.gameState == Account.GameState.GangRace ||
		    Account.instance.gameState == Account.GameState.GangTutorial)
		{
			Garage.instance.LoadingScreenModeDescription.Text = "Race";
			Garage.instance.LoadingScreenDescription.Text = "Race against AI and finish first place!";
		}
		
		if (Account.instance.gameState == Account.GameState.MarkedMan)
		{
			Garage.instance.LoadingScreenModeDescription.Text = "Prisoner Transport";
			Garage.instance.LoadingScreenDescription.Text = "Cross the finish line alive!";
		}
		
		if (Account.instance.gameState == Account.GameState.TakedownRace)
		{
			Garage.instance.LoadingScreenModeDescription.Text = "Catch the Criminal";
			Garage.instance.LoadingScreenDescription.Text = "Perform a takedown to arrest your enemies";
		}
		 
			Account.instance.Save();
        AsyncOperation async = Application.LoadLevelAsync("World");
        yield return async;
	}
	
	public void ResetGangPortraits ()
	{
		PolicePortrait.IsVisible = false;
		
		foreach (dfSprite portrait in GangPortraits)
		{
			portrait.IsVisible = false;
		}
	}
	
	public void SelectCareer ()
	{
		int groupWithinGang = 0;
		
		// Gives the level's position inside its group of four: level 1 gives 0 and level 8 gives 7
		// % 4 = 3. Values of 0 or below use LevelCareer % 4 directly.
		if (Account.instance.LevelCareer == 1)
			groupWithinGang = 0;
		else if (Account.instance.LevelCareer > 0)
			groupWithinGang = (Account.instance.LevelCareer - 1) % 4;
		else
			groupWithinGang = (Account.instance.LevelCareer) % 4;
		
		// Star bars: the level as a fraction of MaxLevel is scaled by MaxLevel / 5, and each of
		// the five bars takes the next unit, clamped to 0..1. With MaxLevel 50 and level 23, max
		// is 10 and value is 4.6, so bars 0-3 are full and bar 4 reads 0.6.
		int max = Account.instance.MaxLevel / 5;
		float value = (max * (Account.instance.LevelCareer*1f/Account.instance.MaxLevel));
		for (int i = 0; i < 5; i++)
		{
			Stars[i].Value = Mathf.Clamp(value,0,1);
			value -= 1;
		}
		
		int reward = (Account.instance.baseReward + Account.instance.RewardPerLevel*Account.instance.LevelCareer);
		ModeReward.Text = Account.instance.ConvertMoney(reward);
		
		// Name and portrait use the same group index as showLevelSelect, clamped to the list
		// bounds, so levels past the last group keep showing the last gang.
		ModeName.Text = "Gang Challenge: " + Account.instance.Career[Mathf.Clamp(Mathf.FloorToInt((Account.instance.LevelCareer-1)/4),0,Account.instance.Career.Count-1)].Name;
		ModeExplanation.Text = "Win races against a gang and challenge the leader to advance your career!";
		
		if (ModeDescription.IsVisible == false)
		{
			ModeDescription.IsVisible = true;
	        ModeStats.IsVisible = true;
		}
		
		if (currentGlow != null)
			currentGlow.IsVisible = false;
		
		currentGlow = CareerGlow;
		currentGlow.IsVisible = true;
		
		// The first three levels of each group are gang races; the fourth is the boss race.
		if (groupWithinGang < 3)
			Account.instance.gameState = Account.GameState.GangRace;
		else if (groupWithinGang == 3)
			Account.instance.gameState = Account.GameState.BossRace;
		
		ModeLevel.Text = "Level: [color #ffcc00]" + Account.instance.LevelCareer+ "[/color]";
		
		ResetGangPortraits();
		GangPortraits[Mathf.Clamp(Mathf.FloorToInt(((Account.instance.LevelCareer-1)/4)),0,GangPortraits.Count-1)].IsVisible = true;
		
		showLadder();
	}
	
	public void SelectTimedRace ()
	{
		ModeName.Text = "Timed Race";
		ModeExplanation.Text = "Race against the clock!";
		
		// Same star calculation as SelectCareer, taken from LevelTimed.
		int max = Account.instance.MaxLevel / 5;
		float value = (max * (Account.instance.LevelTimed*1f/Account.instance.MaxLevel));
		for (int i = 0; i < 5; i++)
		{
			Stars[i].Value = Mathf.Clamp(value,0,1);
			value -= 1;
		}
		
		int reward = (Account.instance.baseReward + Account.instance.RewardPerLevel*Account.instance.LevelTimed);
		ModeReward.Text = Account.instance.ConvertMoney(reward);
		
		if (ModeDescription.IsVisible == false)
		{
			ModeDescription.IsVisible = true;
	        ModeStats.IsVisible = true;
		}
		
		if (currentGlow != null)
			currentGlow.IsVisible = false;
		
		currentGlow = TimedRaceGlow;
		currentGlow.IsVisible = true;
		
		// Timed Race is started as a takedown race, so loadlevel shows the Catch the Criminal text
		// for it.
		Account.instance.gameState = Account.GameState.TakedownRace;
		
		ResetGangPortraits();
		PolicePortrait.IsVisible = true;
		
		ModeLevel.Text = "Level: [color #ffcc00]" + Account.instance.LevelTimed+ "[/color]";
	}
	
	public void SelectMarkedMan ()
	{
		ModeName.Text = "Marked Man";
		ModeExplanation.Text = "Cross the finish line alive!";
		
		int max = Account.instance.MaxLevel / 5;
		float value = (max * (Account.instance.LevelMarked*1f/Account.instance.MaxLevel));
		for (int i = 0; i < 5; i++)
		{
			Stars[i].Value = Mathf.Clamp(value,0,1);
			value -= 1;
		}
		
		int reward = (Account.instance.baseReward + Account.instance.RewardPerLevel*Account.instance.LevelMarked);
		ModeReward.Text = Account.instance.ConvertMoney(reward);
		
		if (ModeDescription.IsVisible == false)
		{
			ModeDescription.IsVisible = true;
	        ModeStats.IsVisible = true;
		}
		
		if (currentGlow != null)
			currentGlow.IsVisible = false;
		
		currentGlow = MarkedManGlow;
		currentGlow.IsVisible = true;
		
		// Marked Man shows the police portrait, as Timed Race does.
		Account.instance.gameState = Account.GameState.MarkedMan;
		
		ResetGangPortraits();
		PolicePortrait.IsVisible = true;
		
		ModeLevel.Text = "Level: [color #ffcc00]" + Account.instance.LevelMarked+ "[/color]";
	}
	
	public void StartCareerFromTutorial()
	{
		Account.instance.gameState = Account.GameState.GangTutorial;
		StartGame();
	}
	
	public void PlayRace()
	{
    	// Boss races first show the active group's smack-talk panel; CloseSmackTalk later hides it
    	// and opens the purchase screen. Other modes go straight to the purchase screen.
    	if (Account.instance.gameState == Account.GameState.BossRace)
    	{
    	    TutorialManager.instance.GarageTutorialContainer.IsVisible = true;
    	    // BossSmackTalk needs one entry for each gang group, because this index is not
    	    // clamped.
    	    int activeGangGroup = Mathf.FloorToInt(((Account.instance.LevelCareer-1) / 4));
    	    Garage.instance.OpacityAnimationHandler(new Garage.OpacityOptions(null, BossSmackTalk[activeGangGroup]));
    	} else {
    	    OpenOneTimPurchaseScreen();
    	}
	}
	
    public void CloseSmackTalk()
    {
        int activeGangGroup = Mathf.FloorToInt(((Account.instance.LevelCareer-1) / 4));
	    Garage.instance.OpacityAnimationHandler(new Garage.OpacityOptions(BossSmackTalk[activeGangGroup], null));
	    
	    Garage.instance.OpacityAnimationHandler(new Garage.OpacityOptions(TutorialManager.instance.GarageTutorialContainer, null));
	    
	    OpenOneTimPurchaseScreen();
    }
	
	public void OpenOneTimPurchaseScreen()
	{
        Garage.instance.OpacityAnimationHandler(new Garage.OpacityOptions(null, OneTimePurchaseScreen));
		
		// Each item shown costs a fifth of the current car's price, so a car priced 12500 gives
		// 2500. Slots beyond the account's one-time purchases are hidden.
		for (int i = 0; i < OneTimePurchaseItems.Count; i++)
		{
			if (i < Account.instance.OneTimePurchases.Count)
			{
				OneTimePurchaseItems[i].transform.FindChild("Buy").transform.FindChild("Price").GetComponent<dfLabel>().Text = Account.instance.ConvertMoney(Account.instance.Cars[Account.instance.CurrentCar].Price/5);
				OneTimePurchaseItems[i].transform.FindChild("Reward").GetComponent<dfLabel>().Text = Account.instance.OneTimePurchases[i].Name;
			}
			else
			{
				OneTimePurchaseItems[i].IsVisible = false;
			}
		}
	}

	public void StartGame()
	{
		//Start the race!
		if (Account.instance.Fuel - 1 >= 0)
		{
			Account.instance.Save();
			
			Account.instance.Fuel -= 1;
			LoadLevel();
		}
		else
		{
			Garage.instance.OpenGoToShopForFuel();
		}
	}
	
	public void PurchaseOptions(int item)
	{
		// Uses the same fifth of the current car's price that OpenOneTimPurchaseScreen shows, and
		// money exactly equal to the price is enough. item must be a valid index in both
		// OneTimePurchases and OneTimePurchaseItems.
		if (Account.instance.Money - Account.instance.Cars[Account.instance.CurrentCar].Price/5 >= 0)
		{
			Account.instance.OneTimePurchases[item].Bought = true;
			Account.instance.Money -= Account.instance.Cars[Account.instance.CurrentCar].Price/5;

			Garage.instance.BuySound();
			
			// Disabling the button stops the item from being bought again on this screen.
			OneTimePurchaseItems[item].Disable();
			
			Account.instance.topBar.UpdateTopBar();
		}
		else
		{
			Garage.instance.OpenGoToShop();
		}
	}
	
	/// <summary>
	/// The four wrappers let buttons call PurchaseOptions with the fixed indices 0 to 3.
	/// </summary>
	public void PurchaseOption1()
	{
		PurchaseOptions(0);
	}
	
	public void PurchaseOption2()
	{
		PurchaseOptions(1);
	}
	
	public void PurchaseOption3()
	{
		PurchaseOptions(2);
	}
	
	public void PurchaseOption4()
	{
		PurchaseOptions(3);
	}
}
