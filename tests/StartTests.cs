/*
 * Checks that tapping the title screen hides Play, shows the Loading graphic and rotates it, and
 * that a short run then makes Garage the active level. A second test seeds PlayerPrefs directly
 * and checks that the Garage top bar and vehicle name show those values.
 */
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	[Fact]
	public void TapToPlayLoadsTheGarage()
	{
		Veteran();
		Load("Title");
		LoadGarage title = Find<LoadGarage>();
		// The angle is read before the tap, so a different angle afterwards shows the Loading
		// graphic turned.
		float angle = title.Loading.transform.eulerAngles.z;
		Tap("LoadGarage.OnMouseDown");
		Assert.False(title.Play.IsVisible);
		Assert.True(title.Loading.IsVisible);
		Assert.NotEqual(angle, title.Loading.transform.eulerAngles.z);
		Run(0.1f);
		Assert.Equal("Garage", Application.loadedLevelName);
		Assert.NotNull(Find<Garage>());
	}

	[Fact]
	public void TheGarageOpensWithTheSavedAccount()
	{
		Veteran(1234, 6);
		PlayerPrefs.SetInt("Fuel", 7);
		PlayerPrefs.SetInt("PlayerLevel", 2);
		PlayerPrefs.SetInt("CurrentCar", 1);
		// The unlock flag is keyed by the car's name followed by "Unlocked".
		PlayerPrefs.SetInt(Scenes.CarNames[1] + "Unlocked", 1);
		Load("Garage");
		TopBar bar = Find<TopBar>();
		// Fuel is shown as the count over 10, so a stored 7 reads "7/10".
		Assert.Equal("7/10", bar.FuelBar.Text);
		// Veteran's two arguments reappear as credits and diamonds; 1234 is formatted with a
		// period as the thousands separator.
		Assert.Equal("1.234", bar.Credits.Text);
		Assert.Equal("6", bar.Diamonds.Text);
		Assert.Equal("2", bar.LevelText.Text);
		Assert.Equal(Scenes.CarNames[1], Find<Garage>().VehicleName.Text);
		Assert.True(Find<Garage>().EquippedButton.IsVisible);
	}
}
