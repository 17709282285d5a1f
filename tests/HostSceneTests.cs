/*
 * Tests the garage camera's orbit and the camera lines of the program's show output. Each test
 * starts from a veteran profile set up in the constructor. CameraLines keeps the show output lines
 * that begin with "camera ", with trailing whitespace trimmed. LooksAt passes when a camera's
 * forward vector is within 2 degrees of the direction to a target.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The host's scenes: the garage camera's orbit, the cameras in show.
/// </summary>
public class HostSceneTests : GameTest
{
	public HostSceneTests() { Veteran(); }

	static string[] CameraLines()
	{
		return Program.Show().Split('\n').Select(l => l.TrimEnd()).Where(l => l.StartsWith("camera ")).ToArray();
	}

	static bool LooksAt(Transform camera, Vector3 target) { return Vector3.Angle(camera.forward, target - camera.position) < 2; }

	[Fact]
	public void TheGarageCameraOrbitsTheCarAndZoomsToAWheel()
	{
		Load("Garage");
		Transform camera = Find<Garage>().garageCam.transform;
		Vector3 car = Account.instance.Cars[0].GarageModel.transform.position;
		Vector3 before = camera.position;
		// A 50-pixel sideways touch must keep the camera's distance to the car, to three decimals,
		// while moving it more than 0.3, so the camera orbits rather than pans.
		Program.Input("touch 50 0");
		Assert.Equal(Vector3.Distance(before, car), Vector3.Distance(camera.position, car), 3);
		Assert.True(Vector3.Distance(before, camera.position) > 0.3f);
		Assert.True(LooksAt(camera, car));
		// Up to the pitch limit (GarageTests), still on the car.
		for (int i = 0; i < 16; i++)
			Program.Input("touch 0 -200");
		Assert.True(LooksAt(camera, car));

		// Selecting the wheel in the customize menu moves the camera to within 2.5 of the wheel
		// and aims it there; 1.5 seconds are run to let the move finish.
		Tap("Garage.OpenCustomize");
		Run(1);
		Tap("CustomizeMenu.SelectWheel");
		Run(1.5f);
		Vector3 wheel = Account.instance.Cars[0].GarageModel.GetComponent<CustomizableCar>().currentWheel.Item.transform.position;
		Assert.True(Vector3.Distance(camera.position, wheel) < 2.5f);
		Assert.True(LooksAt(camera, wheel));
	}

	[Fact]
	public void ShowEndsWithALineForEachEnabledCamera()
	{
		Load("Garage");
		Assert.Equal(new[] { "camera GarageCamera at (0.0, 2.7, -5.9) pitch 25 yaw 0" }, CameraLines());
		// The race camera follows the car; the fly-past camera is off.
		PlayerPrefs.SetInt("GameState", (int)Account.GameState.GangRace);
		// The saved GameState picks the mode World loads in; after 3.5 seconds only the race
		// camera still has a line.
		Load("World");
		Run(3.5f);
		Assert.Equal(new[] { "camera RaceCamera at (0.0, 4.5, -46.5) pitch 22 yaw 0" }, CameraLines());
	}
}
