/*
 * Sets account, car, settings and tutorial progress on the live instances, saves once, then
 * reloads the Title scene and checks that each value comes back on the freshly created Account and
 * TutorialManager. The values are chosen to differ from one another, so a swapped or missed field
 * shows up as a wrong position in the compared arrays.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SaveTests : GameTest
{
	[Fact]
	public void ProgressIsSavedAndLoaded()
	{
		Load("Title");
		Account account = Account.instance;
		account.Money = 1234;
		account.Fuel = 7;
		account.Diamonds = 12;
		account.LevelCareer = 5;
		account.LevelTimed = 3;
		account.LevelMarked = 2;
		account.PlayerLevel = 4;
		account.Experience = 30;
		account.CurrentCar = 2;
		account.gameState = Account.GameState.MarkedMan;
		account.settings.muteMusic = true;
		account.settings.useControls = false;
		// Only index 1 is changed, and the checks below read that same index from the reloaded
		// list.
		Account.Car car = account.Cars[1];
		car.PowerUpgrade = 3;
		car.TorqueUpgrade = 2;
		car.BrakeUpgrade = 1;
		car.HealthUpgrade = 4;
		car.NitroUpgrade = 5;
		car.Unlocked = true;
		car.CarColor = 2;
		car.customizeValues.Wheel = 2;
		car.customizeValues.Spoiler = 1;
		car.customizeValues.Neon = 1;
		car.SelectedDecal = 3;
		TutorialManager tutorials = TutorialManager.instance;
		tutorials.tutorialState = 2;
		// Only one entry of each tutorial list is touched. The reload therefore expects {0, 1, 0}
		// and {false, false, true}, with the other entries keeping their defaults.
		tutorials.Tutorials[1].state = 1;
		tutorials.StandAloneTutorials[2].completed = true;
		// Account.Save is the only save call, so the tutorial assertions after the reload also
		// depend on what reaches storage by this point.
		account.Save();

		Load("Title");
		Account loaded = Account.instance;
		// A different instance proves the values below came back through storage and not from the
		// object that was edited.
		Assert.NotSame(account, loaded);
		// The nine fields are packed in the same order as the literals, so one assertion checks
		// them all and a failure reports the whole row.
		Assert.Equal(new[] { 1234, 7, 12, 5, 3, 2, 4, 30, 2 }, new[] { loaded.Money, loaded.Fuel, loaded.Diamonds, loaded.LevelCareer, loaded.LevelTimed, loaded.LevelMarked, loaded.PlayerLevel, loaded.Experience, loaded.CurrentCar });
		Assert.Equal(Account.GameState.MarkedMan, loaded.gameState);
		Assert.True(loaded.settings.muteMusic);
		Assert.False(loaded.settings.useControls);
		Account.Car back = loaded.Cars[1];
		// The five upgrades are compared as floats, in the order power, torque, brake, health,
		// nitro.
		Assert.Equal(new float[] { 3, 2, 1, 4, 5 }, new float[] { back.PowerUpgrade, back.TorqueUpgrade, back.BrakeUpgrade, back.HealthUpgrade, back.NitroUpgrade });
		Assert.True(back.Unlocked);
		Assert.Equal(new[] { 2, 2, 1, 1 }, new[] { back.CarColor, back.customizeValues.Wheel, back.customizeValues.Spoiler, back.customizeValues.Neon });
		// The decal was never unlocked, so the save puts it back to 0.
		Assert.Equal(0, back.SelectedDecal);
		// The manager is fetched again because the reload replaced the earlier instance, as it did
		// for Account.
		tutorials = TutorialManager.instance;
		Assert.Equal(2, tutorials.tutorialState);
		Assert.Equal(new[] { 0, 1, 0 }, tutorials.Tutorials.Select(t => t.state));
		Assert.Equal(new[] { false, false, true }, tutorials.StandAloneTutorials.Select(t => t.completed));
	}
}
