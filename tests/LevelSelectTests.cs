/*
 * Tests the level-select screen reached from the garage: which gangs open for a career level, the
 * career and police mode panels, the ladder of nodes and its drag scrolling, boss smack talk, the
 * one-time purchase screen and starting a race for fuel. OpenLevelSelect saves a career level for
 * a veteran, loads the garage and taps Race, so most tests start from the same opened screen. Done
 * reads a gang button's first child as its done marker. Stars prints each star's fill to two
 * decimals. Nodes turns each ladder node's visible sprites into one letter.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelSelectTests : GameTest
{
	/// <summary>
	/// The level is saved before the garage loads, so the opened screen reflects it; one second is
	/// run after the tap before the screen is looked up.
	/// </summary>
	static LevelSelect OpenLevelSelect(int careerLevel)
	{
		Veteran();
		PlayerPrefs.SetInt("LevelCareer", careerLevel);
		Load("Garage");
		Tap("Garage.Race");
		Run(1);
		return Find<LevelSelect>();
	}

	static dfControl Done(dfButton gang) { return gang.transform.GetChild(0).GetComponent<dfControl>(); }

	static string Stars(LevelSelect select) { return string.Join(" ", select.Stars.Select(s => s.Value.ToString("0.00"))); }

	// S selected, U unlocked, L locked, per node.
	static string Nodes(Ladder ladder)
	{
		// A node that shows its locked sprite together with the unlocked or selected one, or that
		// shows none of the three, prints ?, so any such mix fails an expected string made only of
		// S, U and L.
		return string.Concat(ladder.ladderNodes.Select(n => n.Locked.IsVisible ? (n.Unlocked.IsVisible || n.Selected.IsVisible ? "?" : "L")
			: n.Selected.IsVisible ? "S" : n.Unlocked.IsVisible ? "U" : "?"));
	}

	[Fact]
	public void RaceOpensLevelSelectWithTheGangsUpToTheCareerGroup()
	{
		// Level 5 is in the second gang: the first is done, the second open.
		LevelSelect select = OpenLevelSelect(5);
		Assert.False(Find<Garage>().GarageUI.IsVisible);
		Assert.True(select.LevelSelectUI.IsVisible);
		Assert.True(select.CareerGangs[0].IsEnabled);
		Assert.True(Done(select.CareerGangs[0]).IsVisible);
		Assert.True(select.CareerGangs[1].IsEnabled);
		Assert.False(Done(select.CareerGangs[1]).IsVisible);
		// At level 4, the first gang's boss, the second gang is still locked.
		Tap("LevelSelect.hideLevelSelect");
		Run(1);
		// The level is changed on the live account and the screen is reopened through PlayGame, so
		// the gang buttons must be refreshed on each opening and not only at load.
		Account.instance.LevelCareer = 4;
		Tap("Garage.PlayGame");
		Run(1);
		Assert.True(select.CareerGangs[0].IsEnabled);
		Assert.False(Done(select.CareerGangs[0]).IsVisible);
		Assert.False(select.CareerGangs[1].IsEnabled);
	}

	[Fact]
	public void LeavingLevelSelectClosesTheLadderFirstAndEscapeBacksOutOnceASecond()
	{
		Veteran();
		Load("Garage");
		Garage garage = Find<Garage>();
		LevelSelect select = Find<LevelSelect>();
		Tap("Garage.OpenUpgrade");
		Run(1);
		Tap("Garage.PressPlayTab");
		Run(1);
		Assert.True(select.LevelSelectUI.IsVisible);
		Tap("LevelSelect.SelectCareer");
		Run(1);
		// The first hide only closes the ladder that SelectCareer opened and goes back to mode
		// selection; the second hide leaves for the garage UI and menu bar.
		Tap("LevelSelect.hideLevelSelect");
		Run(1);
		Assert.False(select.ladder.thisSprite.IsVisible);
		Assert.True(select.ModeSelection.IsVisible);
		Assert.True(select.LevelSelectUI.IsVisible);
		Tap("LevelSelect.hideLevelSelect");
		Run(1);
		Assert.False(select.LevelSelectUI.IsVisible);
		Assert.True(garage.GarageUI.IsVisible);
		Assert.True(garage.MenuBar.IsVisible);
	}

	[Fact]
	public void SelectCareerShowsTheGangChallengeAndOpensTheLadder()
	{
		LevelSelect select = OpenLevelSelect(4);
		Tap("LevelSelect.SelectCareer");
		Run(1);
		// MaxLevel 25 gives five levels a star.
		Assert.Equal("0.80 0.00 0.00 0.00 0.00", Stars(select));
		Assert.Equal("300", select.ModeReward.Text);
		// Level 4 is the first gang's boss.
		Assert.Equal("Gang Challenge: Street Kings", select.ModeName.Text);
		Assert.Equal("Level: [color #ffcc00]4[/color]", select.ModeLevel.Text);
		Assert.True(select.GangPortraits[0].IsVisible);
		Assert.False(select.GangPortraits[1].IsVisible);
		Assert.False(select.PolicePortrait.IsVisible);
		Assert.Equal(Account.GameState.BossRace, Account.instance.gameState);
		Assert.True(select.CareerGlow.IsVisible);
		Assert.True(select.ladder.thisSprite.IsVisible);
		Assert.False(select.ModeSelection.IsVisible);
		// The levels between bosses are gang races.
		Account.instance.LevelCareer = 6;
		Tap("LevelSelect.SelectCareer");
		Assert.Equal(Account.GameState.GangRace, Account.instance.gameState);
	}

	[Fact]
	public void PoliceModesFillFromTheirOwnLevelsAndMoveTheGlow()
	{
		// The timed and marked levels are saved apart from career level 8, and each police mode's
		// panel reads its own level.
		PlayerPrefs.SetInt("LevelTimed", 3);
		PlayerPrefs.SetInt("LevelMarked", 13);
		LevelSelect select = OpenLevelSelect(8);
		Tap("LevelSelect.SelectCareer");
		Run(1);
		Tap("LevelSelect.hideLevelSelect");
		Run(1);
		Tap("LevelSelect.SelectTimedRace");
		Assert.Equal("Timed Race", select.ModeName.Text);
		// Timed level 3 fills 3 of 5 on the first star, 0.60; marked level 13 later fills two
		// stars and 3 of 5 on the third.
		Assert.Equal("0.60 0.00 0.00 0.00 0.00", Stars(select));
		Assert.Equal("250", select.ModeReward.Text);
		Assert.Equal("Level: [color #ffcc00]3[/color]", select.ModeLevel.Text);
		Assert.True(select.PolicePortrait.IsVisible);
		Assert.False(select.GangPortraits[1].IsVisible);
		Assert.Equal(Account.GameState.TakedownRace, Account.instance.gameState);
		Assert.True(select.TimedRaceGlow.IsVisible);
		Assert.False(select.CareerGlow.IsVisible);

		Tap("LevelSelect.SelectMarkedMan");
		Assert.Equal("Marked Man", select.ModeName.Text);
		Assert.Equal("1.00 1.00 0.60 0.00 0.00", Stars(select));
		Assert.Equal("750", select.ModeReward.Text);
		Assert.Equal("Level: [color #ffcc00]13[/color]", select.ModeLevel.Text);
		Assert.True(select.PolicePortrait.IsVisible);
		Assert.Equal(Account.GameState.MarkedMan, Account.instance.gameState);
		Assert.True(select.MarkedManGlow.IsVisible);
		Assert.False(select.TimedRaceGlow.IsVisible);
	}

	[Fact]
	public void TheLadderSelectsTheCareerLevelAndScrollsToIt()
	{
		Veteran();
		PlayerPrefs.SetInt("LevelCareer", 4);
		Load("Garage");
		Ladder ladder = Find<Ladder>();
		// Career level 4 selects the fourth of twelve nodes, with three unlocked before it and
		// eight locked after it.
		Assert.Equal("UUUSLLLLLLLL", Nodes(ladder));
		// Node 4 sits at 600 in a 2400 wide container: -(600 - 2400 / 6.78).
		Assert.Equal(-246.02, ladder.Container.Position.x, 2);
		// Past the last node: the last is selected and the scroll stops at -1400.
		ladder.SetLadder(20);
		Assert.Equal("UUUUUUUUUUUS", Nodes(ladder));
		Assert.Equal(-1400f, ladder.Container.Position.x);
		// Level 1 selects the first node, locks the rest, and the scroll clamps at 0 on the left.
		ladder.SetLadder(1);
		Assert.Equal("SLLLLLLLLLLL", Nodes(ladder));
		Assert.Equal(0f, ladder.Container.Position.x);
	}

	[Fact]
	public void DraggingTheLadderMovesItPastFivePixelsWithinItsBounds()
	{
		OpenLevelSelect(4);
		Tap("LevelSelect.SelectCareer");
		Run(1);
		dfControl container = Find<Ladder>().Container;
		Vector2 start = container.Position;
		// A 4-pixel drag stays under the threshold and leaves the container still; a -300, -50
		// drag moves it along x only; -3000 and +5000 are clamped to -1400 and 0.
		Program.Input("drag Container 4 0");
		Assert.Equal(start.x, container.Position.x);
		Program.Input("drag Container -300 -50");
		Assert.Equal(start.x - 300, container.Position.x);
		Assert.Equal(start.y, container.Position.y);
		Program.Input("drag Container -3000 0");
		Assert.Equal(-1400f, container.Position.x);
		Program.Input("drag Container 5000 0");
		Assert.Equal(0f, container.Position.x);
	}

	// Level 12 is the third gang's boss: the host has a gang for every career level.
	[Theory]
	[InlineData(4)]
	[InlineData(12)]
	public void PlayRaceOnABossLevelShowsThatGangsSmackTalkFirst(int level)
	{
		LevelSelect select = OpenLevelSelect(level);
		Tap("LevelSelect.SelectCareer");
		Run(1);
		Tap("LevelSelect.PlayRace");
		Run(1);
		// Gangs take four levels each, so (level - 1) / 4 gives index 0 for level 4 and 2 for
		// level 12; only that one talk may show.
		dfSprite talk = select.BossSmackTalk[(level - 1) / 4];
		Assert.True(talk.IsVisible);
		Assert.Single(select.BossSmackTalk, t => t.IsVisible);
		// The smack talk shows over the tutorial container; closing it hides both and opens the
		// one-time purchase screen in their place.
		Assert.True(TutorialManager.instance.GarageTutorialContainer.IsVisible);
		Assert.False(select.OneTimePurchaseScreen.IsVisible);
		Tap("LevelSelect.CloseSmackTalk");
		Run(1);
		Assert.False(talk.IsVisible);
		Assert.False(TutorialManager.instance.GarageTutorialContainer.IsVisible);
		Assert.True(select.OneTimePurchaseScreen.IsVisible);
	}

	[Fact]
	public void TheOneTimePurchaseScreenSellsEachItemOnceForEnoughMoney()
	{
		LevelSelect select = OpenLevelSelect(2);
		Tap("LevelSelect.SelectCareer");
		Run(1);
		Tap("LevelSelect.PlayRace");
		Run(1);
		Assert.True(select.OneTimePurchaseScreen.IsVisible);
		dfButton first = select.OneTimePurchaseItems[0];
		// A fifth of the Falcon's 5000.
		Assert.Equal("1.000", first.transform.FindChild("Buy").FindChild("Price").GetComponent<dfLabel>().Text);
		Assert.Equal("Nitro Tank x2", Child(first, "Reward"));
		Assert.Equal("Nitro Refill x2", Child(select.OneTimePurchaseItems[1], "Reward"));
		Assert.True(select.OneTimePurchaseItems[1].IsVisible);
		// At career level 2 only the first two items are visible.
		Assert.False(select.OneTimePurchaseItems[2].IsVisible);
		Assert.False(select.OneTimePurchaseItems[3].IsVisible);

		// Money equal to the price shown is enough.
		Account.instance.Money = 1000;
		// Buying item 1 with exactly its price sets the account to 0, disables the item's button
		// and updates the top bar at once.
		Tap("LevelSelect.PurchaseOptions", "1");
		Assert.True(Account.instance.OneTimePurchases[1].Bought);
		Assert.Equal(0, Account.instance.Money);
		Assert.False(select.OneTimePurchaseItems[1].IsEnabled);
		Assert.Equal("0", Find<TopBar>().Credits.Text);

		// With no money left, item 0 stays unbought and enabled, and the garage's go-to-shop
		// pop-up opens instead.
		Tap("LevelSelect.PurchaseOptions", "0");
		Run(1);
		Assert.False(Account.instance.OneTimePurchases[0].Bought);
		Assert.Equal(0, Account.instance.Money);
		Assert.True(first.IsEnabled);
		Assert.True(Find<Garage>().GoToShop.IsVisible);
	}

	[Fact]
	public void StartGameNeedsFuelThenSavesAndLoadsTheChosenRace()
	{
		// With 0 fuel, StartGame opens the fuel shop pop-up and the garage stays loaded.
		PlayerPrefs.SetInt("Fuel", 0);
		OpenLevelSelect(1);
		Garage garage = Find<Garage>();
		Tap("LevelSelect.SelectTimedRace");
		Tap("LevelSelect.StartGame");
		Run(1);
		Assert.True(garage.GoToShopForFuel.IsVisible);
		Assert.Equal("Garage", Application.loadedLevelName);

		// The last unit still starts the race. The tap alone, so the loading screen is seen before
		// the frame that loads World.
		Account.instance.Fuel = 1;
		Program.Tap("LevelSelect.StartGame");
		Assert.True(garage.LoadingScreen.IsVisible);
		Assert.Equal("Catch the Criminal", garage.LoadingScreenModeDescription.Text);
		Assert.Equal("Perform a takedown to arrest your enemies", garage.LoadingScreenDescription.Text);
		// The fuel is saved as 0 on the tap itself, before World loads.
		Assert.Equal(0, PlayerPrefs.GetInt("Fuel", -1));
		Run(0.1f);
		Assert.Equal("World", Application.loadedLevelName);
		Assert.Equal(Account.GameState.TakedownRace, Find<Account>().gameState);
		// The race spends no more.
		Assert.Equal(0, Account.instance.Fuel);
	}

	[Fact]
	public void StartCareerFromTutorialStartsTheGangTutorialRace()
	{
		Veteran();
		Load("Garage");
		// The tutorial entry point is checked a tenth of a second after the tap, by the account's
		// state.
		Tap("LevelSelect.StartCareerFromTutorial");
		Run(0.1f);
		Assert.Equal(Account.GameState.GangTutorial, Find<Account>().gameState);
	}
}
