using UnityEngine;
using System.Collections.Generic;

public class CustomizableCar : MonoBehaviour {
	/// <summary>
	/// Its Wheel, Neon, Spoiler and CarColor indices choose which Variations entry is active in
	/// every part of that kind.
	/// </summary>
	public Account.CustomizeValues customizeValues;

	[System.Serializable]
	public class CarPart {
		/// <summary>
		/// Distance from the camera to Item's position picks the nearest part of a kind, and the
		/// menu buttons and arrows attach to Item.
		/// </summary>
		public GameObject Item;
		// The camera position that should be used when customizing this part
		public Transform CamPosition;

		// Possible variations this part has
		public List<GameObject> Variations = new List<GameObject>();

		public dfControl ScrollBar;

	}

	// Select any of these objects (camera position, scroll buttons etc.)
	// to switch between the different parts
	public CarPart currentColor;
	/// <summary>
	/// Reassigned every frame while the menu is open to the list entry nearest the camera.
	/// </summary>
	public CarPart currentExhaust;
	public CarPart currentNeon;
	public CarPart currentSpoiler;
	public CarPart currentWheel;

	public CarPart currentEngine;
	public CarPart currentIntake;
	public CarPart currentBrake;
	public CarPart currentNitro;
	public CarPart currentBody;


	// Any colors the body can have, if there is never more than 1 the color can not be changed
	public List<CarPart> BodyColor = new List<CarPart>();
	// Change the exhaust
	public List<CarPart> Exhaust = new List<CarPart>();
	// Add a neon under the car
	public List<CarPart> Neon = new List<CarPart>();
	// Changes the spoilers
	public List<CarPart> Spoilers = new List<CarPart>();
	// Change the wheels
	public List<CarPart> Wheels = new List<CarPart>();

	/// <summary>
	/// Upgrade lists; only the nearest entry of each kind gets a button.
	/// </summary>
	public List<CarPart> Engine = new List<CarPart>();
	public List<CarPart> Intake = new List<CarPart>();
	public List<CarPart> Brake = new List<CarPart>();
	public List<CarPart> Nitro = new List<CarPart>();
	public List<CarPart> Body = new List<CarPart>();

	/// <summary>
	/// Stores the values the menu previews against and writes purchases into.
	/// </summary>
	public void SetCar(Account.CustomizeValues values){
		customizeValues = values;
	}
}
