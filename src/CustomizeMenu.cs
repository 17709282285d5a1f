using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Drives the garage customize and upgrade views: zooms the camera to a part, previews variations
/// and charges Account money for installs. Only one part kind is zoomed at a time. Choosing another
/// zooms out first, then runs the queued selection.
/// </summary>
public class CustomizeMenu : MonoBehaviour{
	/// <summary>
	/// Assigned in SetCustomize, so null until that runs.
	/// </summary>
	public static CustomizeMenu instance;

	// Script of the current car
	public CustomizableCar thisCar;
	
	// Arrow to select wheels, automatically applied
	public dfFollowObject WheelArrows;
	
	// Arrow to select the body color
	public dfFollowObject ColorArrows;
	
	// Arrow to select a spoiler
	public dfFollowObject SpoilerArrows;
	
	// Arrow to select a neon
	public dfFollowObject NeonArrows;
	
	// Button to open wheel arrows
	public dfFollowObject WheelButton;
	
	// Button to open color arrows
	public dfFollowObject ColorButton;

	// Button to open spoiler arrows
	public dfFollowObject SpoilerButton;
	
	// Button to open neon arrows
	public dfFollowObject NeonButton;

	#region Upgrade Menu
	// Button for engine
	public dfFollowObject EngineButton;

	// Button for intake
	public dfFollowObject IntakeButton;

	// Button for brake
	public dfFollowObject BrakeButton;

	// Nitro button
	public dfFollowObject NitroButton;

	// Body button
	public dfFollowObject BodyButton;
	#endregion

	#region Moving Camera
	// Camera that will move to different places
	public Transform thisCamera;

	// These are the world coordinates of the menu camera (original coordinates)
	Vector3 lastPos;
	/// <summary>
	/// Euler angles of the return point; restored per axis with LerpAngle, so wrap values such as
	/// 359 are handled.
	/// </summary>
	Vector3 lastRot;
	#endregion

	// Bools that will keep track of what the customize menu is doing
	// If open == true, the customize menu is open and showing
	public bool open;
	// In customize means that camera is zoomed in on a button
	public bool inCustomize;
	// Upgrade means it's applying upgrades instead of customization
	public bool inUpgrade;

	// Button that is shown when an item can be bought
	public dfButton installButton;

	// Price of installing
	int price;

	// When it's moving the camera this is true
	bool inAnimation;

	// Delegate that will be called after returning to the normal screen
	delegate void FollowUpAnimation();
	/// <summary>
	/// Holds at most one queued selection; a newer Select call while zoomed replaces it.
	/// </summary>
	FollowUpAnimation followUpAnimation;

	// Currently paint that is selected for each part
	int currentPaintSelected;

	// These will keep track whether untill an install button is pressed an a change is made
	// When curIndex != prevIndex the player has selected a part, which he will need to purchase
	int prevIndex = 99;
	/// <summary>
	/// 99 marks that nothing is selected. Select calls overwrite both indices from the saved
	/// values, and Deselect puts 99 back.
	/// </summary>
	int curIndex = 99;

	// Contains which has been selected last (number corresponds to the function on the buttons)
	int selectedState = -1;
	
	// Use this for initialization
	// When opening customize menu, set it up properly
	public void SetCustomize(){
		// Assigned here, not in Awake, so instance stays null until the garage calls SetCustomize.
		instance = this;
		// Get the current car
		var car = Account.instance.Cars [Account.instance.CurrentCar];
		// Check which color is equipped, and set the starting menu color to that
		currentPaintSelected = car.CarColor;
		// Seeds the scroll with the equipped color so both sides match and Update does not repaint
		// until the player scrolls.
		Garage.instance.CarPaintScroll.selectedIndex = currentPaintSelected;
	}

	/// <summary>
	/// A palette scroll change only repaints the menu material through ChangeColor; paying for it
	/// goes through BuyColor.
	/// </summary>
	void Update(){
		// If the menu is open
		if(open){
			// Runs every frame while open, so each button re-attaches to whichever part of its
			// kind is nearest the camera.
			SetLabels();
			// And the selected color is different from the color currently selected
			if (currentPaintSelected != Garage.instance.CarPaintScroll.selectedIndex) {
				// Update the color
				ChangeColor ();
			}
		}
	}


	// When selecting a new paint color it will neatly update it
	public void ChangeColor(){
		// Set the current palette to be the new selected color
		currentPaintSelected = Garage.instance.CarPaintScroll.selectedIndex;
		// Get the current car
		var car = Account.instance.Cars [Account.instance.CurrentCar];
		// Verander de materiaal op de goede auto
		car.MenuMaterial.SetTexture("_DetailAlbedoMap", Account.instance.Colors[currentPaintSelected]);
	}
	#region Open
	
	// Open the customize menu
	public void OpenCustomize(){
		SetCustomize();
		// This will open the upgrades for customizing
		inUpgrade = false;
		// Set everything up beautifully
		SetCustomizeObjects();
	}

	// Open the upgrades menu, v v fast
	public void OpenUpgrade(){
		// Open upgrade
		inUpgrade = true;
		// Setup upgrades
		SetCustomizeObjects();
	}

	// Set it up!!!
	public void SetCustomizeObjects(){
		// Get thiscustomizable car
		thisCar = Account.instance.Cars [Account.instance.CurrentCar].GarageModel.GetComponent<CustomizableCar> ();
		// Apply all current customize values (the selected ones) to the car
		thisCar.SetCar (Account.instance.Cars[Account.instance.CurrentCar].customizeValues);



		// Because per car numbers can change, we have to do it dynamically
		// Get the price of installing, this can be changed per car
		price = 1000;
		// Set the install text properly
		installButton.Text = "INSTALL " + price;
		// Stays hidden until a Next/Previous call lands on a variation other than prevIndex.
		installButton.IsVisible = false;
		// Set all the labels to be where they should be, should be moved automatically when changing camera
		SetLabels ();
		// It's not installing anything that is free yet
		WheelArrows.GetComponent<dfControl> ().IsVisible = false;
		// Arrows start hidden so Install's visibility checks cannot match a set left visible from
		// an earlier opening.
		NeonArrows.GetComponent<dfControl> ().IsVisible = false;
		SpoilerArrows.GetComponent<dfControl> ().IsVisible = false;
		ColorArrows.GetComponent<dfControl> ().IsVisible = false;
		
		// It has not selected an upgrade yet
		selectedState = -1;

		// Open the customize menu
		open = true;
	}

	// Set the new positions of the labels
	public void SetLabels(){
		// Is it customizing instead of upgrading????
		if(inUpgrade){
			// Maximum range till labels don't become visible
			float maxRange = 7;

			// If the car HAS an engine
			if(thisCar.Engine.Count > 0){
				// Select the closest to put a scroll menu on
				thisCar.currentEngine  = SelectClosest(thisCar.Engine);
				// Check if the maximum range is within visiblity range
				if(Vector3.Distance(thisCamera.position, thisCar.currentEngine.Item.transform.position) < maxRange){
					// Make the button visible
					EngineButton.gameObject.SetActive(true);
					// currentEngine is re-picked every frame as the nearest engine. On equal
					// distance the earlier list entry wins. SelectEngine zooms to whichever engine
					// was nearest at click time.
					EngineButton.attach = thisCar.currentEngine.Item;
					// Called after attach so the button follows the newly picked part.
					EngineButton.SetObject();
				}
				else{
					// Make the button invisible
					EngineButton.gameObject.SetActive(false);
				}
			}
			else{
				// The button shouldn't be visible when there is no engine
				EngineButton.gameObject.SetActive(false);
			}
			// Same as with the engine, just for the intake
			if(thisCar.Intake.Count > 0){
				// Select the closest intake to put a scroll menu on
				thisCar.currentIntake  = SelectClosest(thisCar.Intake);
				// Check if the maximum range is within visiblity range
				if(Vector3.Distance(thisCamera.position, thisCar.currentIntake.Item.transform.position) < maxRange){
					// Make the button visible
					IntakeButton.gameObject.SetActive(true);
					IntakeButton.attach = thisCar.currentIntake.Item;
					IntakeButton.SetObject();
				}
				else{
					// Make the button invisible
					IntakeButton.gameObject.SetActive(false);
				}
			}
			else{
				// The button shouldn't be visible when there is no intake
				IntakeButton.gameObject.SetActive(false);
			}

			// Same as with the intake, just for the Brake
			if(thisCar.Brake.Count > 0){
				// Select the closest Brake to put a scroll menu on
				thisCar.currentBrake  = SelectClosest(thisCar.Brake);
				// Check if the maximum range is within visiblity range
				if(Vector3.Distance(thisCamera.position, thisCar.currentBrake.Item.transform.position) < maxRange){
					// Make the button visible
					BrakeButton.gameObject.SetActive(true);
					BrakeButton.attach = thisCar.currentBrake.Item;
					BrakeButton.SetObject();
				}
				else{
					// Make the button invisible
					BrakeButton.gameObject.SetActive(false);
				}
			}
			else{
				// The button shouldn't be visible when there is no Brake
				BrakeButton.gameObject.SetActive(false);
			}

			// Same as with the Brake, just for the Nitro
			if(thisCar.Nitro.Count > 0){
				// Select the closest Nitro to put a scroll menu on
				thisCar.currentNitro  = SelectClosest(thisCar.Nitro);
				// Check if the maximum range is within visiblity range
				if(Vector3.Distance(thisCamera.position, thisCar.currentNitro.Item.transform.position) < maxRange){
					// Make the button visible
					NitroButton.gameObject.SetActive(true);
					NitroButton.attach = thisCar.currentNitro.Item;
					NitroButton.SetObject();
				}
				else{
					// Make the button invisible
					NitroButton.gameObject.SetActive(false);
				}
			}
			else{
				// The button shouldn't be visible when there is no Nitro
				NitroButton.gameObject.SetActive(false);
			}

			// Same as with the Nitro, just for the Body
			if(thisCar.Body.Count > 0){
				// Select the closest Body to put a scroll menu on
				thisCar.currentBody  = SelectClosest(thisCar.Body);
				// Check if the maximum range is within visiblity range
				if(Vector3.Distance(thisCamera.position, thisCar.currentBody.Item.transform.position) < maxRange){
					// Make the button visible
					BodyButton.gameObject.SetActive(true);
					BodyButton.attach = thisCar.currentBody.Item;
					BodyButton.SetObject();
				}
				else{
					// Make the button invisible
					BodyButton.gameObject.SetActive(false);
				}
			}
			else{
				// The button shouldn't be visible when there is no Body
				BodyButton.gameObject.SetActive(false);
			}



		}
		else{
			// Maximum range till labels don't become visible
			float maxRange = 7;

			// If the car HAS wheels
			if(thisCar.Wheels.Count > 0){
				// Select the closest to put a scroll menu on
				thisCar.currentWheel  = SelectClosest(thisCar.Wheels);
				// Check if the maximum range is within visiblity range
				if(Vector3.Distance(thisCamera.position, thisCar.currentWheel.Item.transform.position) < maxRange){
					// Make the button visible
					WheelButton.gameObject.SetActive(true);
					// SelectWheel and the wheel Next/Previous calls read currentWheel, so it has
					// to be picked here before they run.
					WheelButton.attach = thisCar.currentWheel.Item;
					WheelButton.SetObject();
				}
				else{
					// Make the button invisible
					WheelButton.gameObject.SetActive(false);
				}
			}
			else{
				// The button shouldn't be visible when there are no wheels
				WheelButton.gameObject.SetActive(false);
			}

			// Same as Wheel
			if(thisCar.Spoilers.Count > 0){
				// Select the closest to put a scroll menu on
				thisCar.currentSpoiler  = SelectClosest(thisCar.Spoilers);
				// Check if the maximum range is within visiblity range
				if(Vector3.Distance(thisCamera.position, thisCar.currentSpoiler.Item.transform.position) < maxRange){
					// Make the button visible
					SpoilerButton.gameObject.SetActive(true);
					SpoilerButton.attach = thisCar.currentSpoiler.Item;
					SpoilerButton.SetObject();
				}
				else{
					// Make the button invisible
					SpoilerButton.gameObject.SetActive(false);
				}
			}
			else{
				// The button shouldn't be visible when there are no Spoilers
				SpoilerButton.gameObject.SetActive(false);
			}

			// Same as Spoiler just for Neon
			if(thisCar.Neon.Count > 0){
				// Select the closest to put a scroll menu on
				thisCar.currentNeon  = SelectClosest(thisCar.Neon);
				// Check if the maximum range is within visiblity range
				if(Vector3.Distance(thisCamera.position, thisCar.currentNeon.Item.transform.position) < maxRange){
					// Make the button visible
					NeonButton.gameObject.SetActive(true);
					NeonButton.attach = thisCar.currentNeon.Item;
					NeonButton.SetObject();
				}
				else{
					// Make the button invisible
					NeonButton.gameObject.SetActive(false);
				}
			}
			else{
				// The button shouldn't be visible when there are no Neons
				NeonButton.gameObject.SetActive(false);
			}
		}
	}

	// This function takes a list of carparts and returns the part that is closest
	public CustomizableCar.CarPart SelectClosest(List<CustomizableCar.CarPart> items){
		// The current closest part
		CustomizableCar.CarPart currentClosest = null;
		// Iterate through all the carparts
		for(int i = 0; i < items.Count; i++){
			// If there is no current closest or the current closest is further away from the camera than the current part
			if(currentClosest == null || Vector3.Distance(thisCamera.position, currentClosest.Item.transform.position) > Vector3.Distance(thisCamera.position, items[i].Item.transform.position)){
				// Set this part as the closest part
				currentClosest = items[i];
			}
		}
		// Return the closest part
		return currentClosest;
	}
	#endregion
	#region Close

	// Close the current upgrade menu
	public void CloseUpgrade(){
		// The menu is now longer open, so make them disappear
		open = false;
	}

	// Close a customize menu
	public void CloseCustomize(){
		// The current customize values are already applied to the car, but it stores all selected ones in this list
		// So we save it to the account
		Account.instance.Cars [Account.instance.CurrentCar].customizeValues = thisCar.customizeValues;
		// You can no longer see as there is no menu
		open = false;
	}
	#endregion

	#region Upgrades
	
	// Select an engine display
	public void SelectEngine(){
		// If it's currently in an animation, or if the selected state is already the engine state
		if(inAnimation || selectedState == 0){
			// Reselecting the upgrade already zoomed to is ignored. The customize Select calls
			// have no such check, so they zoom out and back in.
			return;
		}
		// If it's currently an another customize buttons
		if(inCustomize){
			// Set a follow-up animation
			followUpAnimation = SelectEngine;
			// Deselect the current animation
			Deselect();
		}
		else{
			// Set the state as selected
			selectedState = 0;
			// We are currently in a customize mode
			inCustomize = true;
			// Start a camera animation going to where it should be
			StartCoroutine(CameraAnimation(thisCar.currentEngine.CamPosition.position, thisCar.currentEngine.CamPosition.eulerAngles));
			
			// Fade out all the follow objects
			FadeFollowObjects (true);

			Garage.instance.SelectEngine();
		}
		
	}

	// Select an intake display
	public void SelectIntake(){
		// If it's currently in an animation, or if the selected state is already the Intake state
		if(inAnimation || selectedState == 1){
			// Same guard for state 1; while zoomed elsewhere, the intake selection is queued and
			// runs after the zoom-out.
			return;
		}
		// If it's currently an another customize buttons
		if(inCustomize){
			// Set a follow-up animation
			followUpAnimation = SelectIntake;
			// Deselect the current animation
			Deselect();
		}
		else{
			// Set the state as selected
			selectedState = 1;
			// We are currently in a customize mode
			inCustomize = true;
			// Start a camera animation going to where it should be
			StartCoroutine(CameraAnimation(thisCar.currentIntake.CamPosition.position, thisCar.currentIntake.CamPosition.eulerAngles));
			
			// Fade out all the follow objects
			FadeFollowObjects (true);

			Garage.instance.SelectIntake();
		}
		
	}

	// Select an Brake display
	public void SelectBrake(){
		// If it's currently in an animation, or if the selected state is already the Brake state
		if(inAnimation || selectedState == 2){
			return;
		}
		// If it's currently an another customize buttons
		if(inCustomize){
			// Set a follow-up animation
			followUpAnimation = SelectBrake;
			// Deselect the current animation
			Deselect();
		}
		else{
			// Set the state as selected
			selectedState = 2;
			// We are currently in a customize mode
			inCustomize = true;
			// Start a camera animation going to where it should be
			StartCoroutine(CameraAnimation(thisCar.currentBrake.CamPosition.position, thisCar.currentBrake.CamPosition.eulerAngles));
			
			// Fade out all the follow objects
			FadeFollowObjects (true);

			Garage.instance.SelectWheel();
		}
		
	}

	// Select an Nitro display
	public void SelectNitro(){
		// If it's currently in an animation, or if the selected state is already the Nitro state
		if(inAnimation || selectedState == 3){
			// Same guard for state 3.
			return;
		}
		// If it's currently an another customize buttons
		if(inCustomize){
			// Set a follow-up animation
			followUpAnimation = SelectNitro;
			// Deselect the current animation
			Deselect();
		}
		else{
			// Set the state as selected
			selectedState = 3;
			// We are currently in a customize mode
			inCustomize = true;
			// Start a camera animation going to where it should be
			StartCoroutine(CameraAnimation(thisCar.currentNitro.CamPosition.position, thisCar.currentNitro.CamPosition.eulerAngles));
			
			// Fade out all the follow objects
			FadeFollowObjects (true);

			Garage.instance.SelectTurbo();
		}
		
	}

	// Select an Body display
	public void SelectBody(){
		// If it's currently in an animation, or if the selected state is already the Body state
		if(inAnimation || selectedState == 4){
			// Same guard for state 4.
			return;
		}
		// If it's currently an another customize buttons
		if(inCustomize){
			// Set a follow-up animation
			followUpAnimation = SelectBody;
			// Deselect the current animation
			Deselect();
		}
		else{
			// Set the state as selected
			selectedState = 4;
			// We are currently in a customize mode
			inCustomize = true;
			// Start a camera animation going to where it should be
			StartCoroutine(CameraAnimation(thisCar.currentBody.CamPosition.position, thisCar.currentBody.CamPosition.eulerAngles));
			
			// Fade out all the follow objects
			FadeFollowObjects (true);

			Garage.instance.SelectBody();
		}
		
	}
	#endregion
	#region Animations
	#region State Selecters
	// Selecting a new wheel
	public void SelectWheel(){
		// If it's currently busy animating an object
		if(inAnimation){
			// Sorry
			return;
		}
		// If it's currently an another customize buttons
		if(inCustomize){
			// Set a follow-up animation
			followUpAnimation = SelectWheel;
			// Deselect the current animation
			Deselect();
		}
		else{
			// We are currently in a customize mode
			inCustomize = true;
			// Start a camera animation going to where it should be
			StartCoroutine(CameraAnimation(thisCar.currentWheel.CamPosition.position, thisCar.currentWheel.CamPosition.eulerAngles));
			// Set the arrow button above the correct object
			WheelArrows.attach = thisCar.currentWheel.Item;
			// Begin follow the object
			WheelArrows.SetObject();

			// Fade out all the follow objects
			FadeFollowObjects (true);

			// The wheel arrows should be animated to appear on opacity
			StartCoroutine(OpacityAnimation(WheelArrows.GetComponent<dfControl>(), false));

			// Set the prev index to the current wheel
			prevIndex = thisCar.customizeValues.Wheel;
			// Current is still the same
			curIndex = prevIndex;

			// And fade out the paint bar
			StartCoroutine(OpacityAnimation(Garage.instance.PaintBar, true));
		}
	}
	
	/// <summary>
	/// Precondition: curIndex already holds a valid variation index, which SelectWheel sets from
	/// the saved value. Every part in Wheels is switched with the same index, so each needs at
	/// least as many variations as currentWheel. Wraps forward: with 3 variations, 2 goes to 0.
	/// </summary>
	public void NextWheel(){
		// Current index, so it doesn't have to be calculated every time
		int newWheel = curIndex;
		// For all the cars wheel parts
		foreach(CustomizableCar.CarPart part in thisCar.Wheels){
			// Disable the current variation
			part.Variations[newWheel].SetActive(false);
		}
		// If it has reached it's maximum variation index
		if(newWheel + 1 == thisCar.currentWheel.Variations.Count){
			// go back to the first
			newWheel = 0;
		}
		else{
			// Select the next wheel instead
			newWheel++;
		}
		// For all the wheel parts
		foreach(CustomizableCar.CarPart part in thisCar.Wheels){
			// Select the new variation
			part.Variations[newWheel].SetActive(true);
		}
		// Save the current index
		curIndex = newWheel;
		// If the current wheel equals the wheel before it
		installButton.IsVisible = newWheel == prevIndex ? false : true;
	}
	
	// See previous, wheel is basically a reverse of NextWheel
	public void PreviousWheel(){
		// Same preconditions as NextWheel; only the direction differs.
		int newWheel = curIndex;
		foreach(CustomizableCar.CarPart part in thisCar.Wheels){
			part.Variations[newWheel].SetActive(false);
		}
		// Wraps backward: with 3 variations, 0 goes to 2.
		if(newWheel - 1 < 0){
			newWheel = thisCar.currentWheel.Variations.Count - 1;
		}
		else{
			newWheel--;
		}
		foreach(CustomizableCar.CarPart part in thisCar.Wheels){
			part.Variations[newWheel].SetActive(true);
		}
		
		// The install button shows only while the preview differs from the index held at zoom-in
		// or at the last install.
		curIndex = newWheel;
		// If the current wheel equals the wheel before it
		installButton.IsVisible = newWheel == prevIndex ? false : true;
	}
	
	// Selecting a new Neon
	public void SelectNeon(){
		// If it's currently busy animating an object
		if(inAnimation){
			// Sorry
			return;
		}
		// If it's currently an another customize buttons
		if(inCustomize){
			// Set a follow-up animation
			followUpAnimation = SelectNeon;
			// Deselect the current animation
			Deselect();
		}
		else{
			// We are currently in a customize mode
			inCustomize = true;
			// Start a camera animation going to where it should be
			StartCoroutine(CameraAnimation(thisCar.currentNeon.CamPosition.position, thisCar.currentNeon.CamPosition.eulerAngles));
			
			// Set the arrow button above the correct object
			NeonArrows.attach = thisCar.currentNeon.Item;
			// Begin follow the object
			NeonArrows.SetObject();
			
			// Fade out all the follow objects
			FadeFollowObjects (true);
			
			// The neon arrows should be animated to appear on opacity
			StartCoroutine(OpacityAnimation(NeonArrows.GetComponent<dfControl>(), false));
			
			// Set the prev index to the current Neon
			prevIndex = thisCar.customizeValues.Neon;
			// Current is still the same
			curIndex = prevIndex;
			
			// And fade out the paint bar
			StartCoroutine(OpacityAnimation(Garage.instance.PaintBar, true));
		}
	}
	
	/// <summary>
	/// Same rules as NextWheel for the neon parts: curIndex comes from SelectNeon, every neon part
	/// needs as many variations as currentNeon, and the last index wraps to 0.
	/// </summary>
	public void NextNeon(){
		// Current index, so it doesn't have to be calculated every time
		int newNeon = curIndex;
		// For all the cars Neon parts
		foreach(CustomizableCar.CarPart part in thisCar.Neon){
			// Disable the current variation
			part.Variations[newNeon].SetActive(false);
		}
		// If it has reached it's maximum variation index
		if(newNeon + 1 == thisCar.currentNeon.Variations.Count){
			// go back to the first
			newNeon = 0;
		}
		else{
			// Select the next Neon instead
			newNeon++;
		}
		// For all the Neon parts
		foreach(CustomizableCar.CarPart part in thisCar.Neon){
			// Select the new variation
			part.Variations[newNeon].SetActive(true);
		}
		// Save the current index
		curIndex = newNeon;
		// If the current Neon equals the Neon before it
		installButton.IsVisible = newNeon == prevIndex ? false : true;
	}
	
	// See previous, Neon is basically a reverse of NextNeon
	public void PreviousNeon(){
		// Reverse of NextNeon; 0 wraps to Variations.Count - 1.
		int newNeon = curIndex;
		foreach(CustomizableCar.CarPart part in thisCar.Neon){
			part.Variations[newNeon].SetActive(false);
		}
		if(newNeon - 1 < 0){
			newNeon = thisCar.currentNeon.Variations.Count - 1;
		}
		else{
			newNeon--;
		}
		foreach(CustomizableCar.CarPart part in thisCar.Neon){
			part.Variations[newNeon].SetActive(true);
		}
		
		curIndex = newNeon;
		// If the current Neon equals the Neon before it
		installButton.IsVisible = newNeon == prevIndex ? false : true;
	}
	
	// Selecting a new Spoiler
	public void SelectSpoiler(){
		// If it's currently busy animating an object
		if(inAnimation){
			// Sorry
			return;
		}
		// If it's currently an another customize buttons
		if(inCustomize){
			// Set a follow-up animation
			followUpAnimation = SelectSpoiler;
			// Deselect the current animation
			Deselect();
		}
		else{
			// We are currently in a customize mode
			inCustomize = true;
			// Start a camera animation going to where it should be
			StartCoroutine(CameraAnimation(thisCar.currentSpoiler.CamPosition.position, thisCar.currentSpoiler.CamPosition.eulerAngles));
			// Set the arrow button above the correct object
			SpoilerArrows.attach = thisCar.currentSpoiler.Item;
			// Begin follow the object
			SpoilerArrows.SetObject();
			
			// Fade out all the follow objects
			FadeFollowObjects (true);
			
			// The spoiler arrows should be animated to appear on opacity
			StartCoroutine(OpacityAnimation(SpoilerArrows.GetComponent<dfControl>(), false));
			
			// Set the prev index to the current Spoiler
			prevIndex = thisCar.customizeValues.Spoiler;
			// Current is still the same
			curIndex = prevIndex;
			
			// And fade out the paint bar
			StartCoroutine(OpacityAnimation(Garage.instance.PaintBar, true));
		}
	}
	
	/// <summary>
	/// Same rules as NextWheel; one index is shared by every spoiler part.
	/// </summary>
	public void NextSpoiler(){
		// Current index, so it doesn't have to be calculated every time
		int newSpoiler = curIndex;
		// For all the cars Spoiler parts
		foreach(CustomizableCar.CarPart part in thisCar.Spoilers){
			// Disable the current variation
			part.Variations[newSpoiler].SetActive(false);
		}
		// If it has reached it's maximum variation index
		if(newSpoiler + 1 == thisCar.currentSpoiler.Variations.Count){
			// go back to the first
			newSpoiler = 0;
		}
		else{
			// Select the next Spoiler instead
			newSpoiler++;
		}
		// For all the Spoiler parts
		foreach(CustomizableCar.CarPart part in thisCar.Spoilers){
			// Select the new variation
			part.Variations[newSpoiler].SetActive(true);
		}
		// Save the current index
		curIndex = newSpoiler;
		// If the current Spoiler equals the Spoiler before it
		installButton.IsVisible = newSpoiler == prevIndex ? false : true;
	}
	
	// See previous, Spoiler is basically a reverse of NextSpoiler
	public void PreviousSpoiler(){
		// Reverse of NextSpoiler; 0 wraps to the last variation.
		int newSpoiler = curIndex;
		foreach(CustomizableCar.CarPart part in thisCar.Spoilers){
			part.Variations[newSpoiler].SetActive(false);
		}
		if(newSpoiler - 1 < 0){
			newSpoiler = thisCar.currentSpoiler.Variations.Count - 1;
		}
		else{
			newSpoiler--;
		}
		foreach(CustomizableCar.CarPart part in thisCar.Spoilers){
			part.Variations[newSpoiler].SetActive(true);
		}
		
		curIndex = newSpoiler;
		// If the current Spoiler equals the Spoiler before it
		installButton.IsVisible = newSpoiler == prevIndex ? false : true;
	}
	
	// Selecting a new body color
	public void SelectColor(){
		// If it's currently busy animating an object
		if(inAnimation){
			// Sorry
			return;
		}
		// If it's currently an another customize buttons
		if(inCustomize){
			// Set a follow-up animation
			followUpAnimation = SelectColor;
			// Deselect the current animation
			Deselect();
		}
		else{
			// We are currently in a customize mode
			inCustomize = true;
			// Start a camera animation going to where it should be
			StartCoroutine(CameraAnimation(thisCar.currentColor.CamPosition.position, thisCar.currentColor.CamPosition.eulerAngles));
			// Set the arrow button above the correct object
			ColorArrows.attach = thisCar.currentColor.Item;
			// Begin follow the object
			ColorArrows.SetObject();
			
			// Fade out all the follow objects
			FadeFollowObjects (true);
			
			// The color arrows should be animated to appear on opacity
			StartCoroutine(OpacityAnimation(ColorArrows.GetComponent<dfControl>(), false));
			
			// Set the prev index to the current color
			prevIndex = thisCar.customizeValues.CarColor;
			// Current is still the same
			curIndex = prevIndex;
		}
	}
	
	/// <summary>
	/// Same rules as NextWheel for the BodyColor parts; curIndex comes from SelectColor.
	/// </summary>
	public void NextColor(){
		// Current index, so it doesn't have to be calculated every time
		int newColor = curIndex;
		// For all the cars color parts
		foreach(CustomizableCar.CarPart part in thisCar.BodyColor){
			// Disable the current variation
			part.Variations[newColor].SetActive(false);
		}
		// If it has reached it's maximum variation index
		if(newColor + 1 == thisCar.currentColor.Variations.Count){
			// go back to the first
			newColor = 0;
		}
		else{
			// Select the next color instead
			newColor++;
		}
		// For all the color parts
		foreach(CustomizableCar.CarPart part in thisCar.BodyColor){
			// Select the new variation
			part.Variations[newColor].SetActive(true);
		}
		// Save the current index
		curIndex = newColor;
		// If the current color equals the color before it
		installButton.IsVisible = newColor == prevIndex ? false : true;
	}
	
	// See previous, color is basically a reverse of NextColor
	public void PreviousColor(){
		// Reverse of NextColor; 0 wraps to the last variation.
		int newColor = curIndex;
		foreach(CustomizableCar.CarPart part in thisCar.BodyColor){
			part.Variations[newColor].SetActive(false);
		}
		if(newColor - 1 < 0){
			newColor = thisCar.currentColor.Variations.Count - 1;
		}
		else{
			newColor--;
		}
		foreach(CustomizableCar.CarPart part in thisCar.BodyColor){
			part.Variations[newColor].SetActive(true);
		}
		
		curIndex = newColor;
		// If the current color equals the color before it
		installButton.IsVisible = newColor == prevIndex ? false : true;
	}
	
	// Buying a color separately using color palette (without zoom in on car)
	public void BuyColor(){
		// Works on the palette index without zooming in. The price here is a local 1000, separate
		// from the field Install charges; a balance exactly equal to it is accepted and leaves 0.
		var car = Account.instance.Cars[Account.instance.CurrentCar];
		// Calculate the price
		int price = 1000;
		// If the player has >= money than it costs to install
		if(Account.instance.Money - price >= 0){
			// If it's the same color, it shouldn't allow spending the money
			if(car.CarColor == currentPaintSelected){
				// Abort
				return;
			}
			// Lower his money
			Account.instance.Money -= price;
			Garage.instance.SetCredits();

			// Make the current palette the used one
			car.CarColor = currentPaintSelected;
            Garage.instance.buySound.Play();
		}
		// He doesn't have enough cash
		else{
			// Open a splash saying he doesn't have enough money
			Garage.instance.OpenGoToShop();
		}
		// The same-color early return skips this check; the not-enough-money branch still reaches
		// it.
		TutorialManager.instance.CheckTutorial("Install");
	}

	// Install all the currently selected parts
	public void Install(){
		// If the player has >= money than it costs to install
		if(Account.instance.Money - price >= 0){
			// Lower his money
			Account.instance.Money -= price;
			// Make the current index a new previous index
			// Set it as such for all things that can be bought to install
			prevIndex = curIndex;
			// The first visible arrow set, checked in wheel, neon, spoiler, color order, decides which
			// saved slot receives the bought index. An arrow still fading out counts as visible,
			// because OpacityAnimation clears IsVisible only at the end.
			if(WheelArrows.GetComponent<dfControl>().IsVisible){
				// prevIndex now equals curIndex, so later Next/Previous calls show the install
				// button only for a different variation.
				thisCar.customizeValues.Wheel = prevIndex;
			}
			else if(NeonArrows.GetComponent<dfControl>().IsVisible){
				thisCar.customizeValues.Neon = prevIndex;
			}
			else if(SpoilerArrows.GetComponent<dfControl>().IsVisible){
				thisCar.customizeValues.Spoiler = prevIndex;
			}
			else if(ColorArrows.GetComponent<dfControl>().IsVisible){
				thisCar.customizeValues.CarColor = prevIndex;
			}
			// Save everything
			Garage.instance.SetCredits();
			// Runs after the slot write, so whatever Save persists already holds the new index.
			Account.instance.Save();

            Garage.instance.buySound.Play();
			// The cost can no longer be shown
			installButton.IsVisible = false;

			// Analytics event
			Analytics.gua.sendEventHit("Store", "CustomizePart", null, 0);

			// The reflected method name is "Install", the same key BuyColor passes.
			TutorialManager.instance.CheckTutorial(System.Reflection.MethodBase.GetCurrentMethod().Name);
			
		}
		// He doesn't have enough money
		else{
			// Tell him to get some money
			Garage.instance.OpenGoToShop();
		}
	}

	// Fade in or out the follow objects
	public void FadeFollowObjects(bool fadeOut){
		// If it's the upgrade menu
		if (inUpgrade) {
			// Set all the correct buttons and make them fade out
			StartCoroutine (OpacityAnimation (EngineButton.GetComponent<dfControl> (), fadeOut));
			// Each control fades in its own coroutine, so all fades run together.
			StartCoroutine (OpacityAnimation (IntakeButton.GetComponent<dfControl> (), fadeOut));
			StartCoroutine (OpacityAnimation (BrakeButton.GetComponent<dfControl> (), fadeOut));
			StartCoroutine (OpacityAnimation (NitroButton.GetComponent<dfControl> (), fadeOut));
			StartCoroutine (OpacityAnimation (BodyButton.GetComponent<dfControl> (), fadeOut));
		}
		// It's the customize menu
		else {
			// Set all the correct buttons and make them fade out
			StartCoroutine (OpacityAnimation (WheelButton.GetComponent<dfControl> (), fadeOut));
			StartCoroutine (OpacityAnimation (SpoilerButton.GetComponent<dfControl> (), fadeOut));
			StartCoroutine (OpacityAnimation (NeonButton.GetComponent<dfControl> (), fadeOut));
			StartCoroutine (OpacityAnimation (ColorButton.GetComponent<dfControl> (), fadeOut));
			// And fade out the arrows that were shown
			if(!fadeOut){
				// Passing !fadeOut (true here) fades any open arrow set out while the buttons
				// above fade back in; hidden arrows are left alone.
				if (WheelArrows.GetComponent<dfControl> ().IsVisible) {
					StartCoroutine (OpacityAnimation (WheelArrows.GetComponent<dfControl> (), !fadeOut));
				}
				if (SpoilerArrows.GetComponent<dfControl> ().IsVisible) {
					StartCoroutine (OpacityAnimation (SpoilerArrows.GetComponent<dfControl> (), !fadeOut));
				}
				if (NeonArrows.GetComponent<dfControl> ().IsVisible) {
					StartCoroutine (OpacityAnimation (NeonArrows.GetComponent<dfControl> (), !fadeOut));
				}
				if (ColorArrows.GetComponent<dfControl> ().IsVisible) {
					StartCoroutine (OpacityAnimation (ColorArrows.GetComponent<dfControl> (), !fadeOut));
				}
			}
		}
	}

	// Deselect what the player has selected, undo all his unpurchased changes etc.
	// Reset the menu so he can zoom out of it
	public void Deselect(){
		// Make sure everything is stopped
		StopAllCoroutines ();
		// For all the wheels in the car
		foreach (CustomizableCar.CarPart part in thisCar.Wheels) {
			// For all the variations of that part
			for (int i = 0; i < part.Variations.Count; i++) {
				// If it matches up with the saved value in the car
				if (i == thisCar.customizeValues.Wheel) {
					// Set it to enabled
					part.Variations [i].SetActive (true);
				}
				// If it doesn't
				else {
					// Turn it off
					part.Variations [i].SetActive (false);
				}
			}
		}
		// Repeat the same for all the spoilers
		foreach (CustomizableCar.CarPart part in thisCar.Spoilers) {
			// For all the variations of that part
			for (int i = 0; i < part.Variations.Count; i++) {
				// If it matches up with the saved value in the car
				if (i == thisCar.customizeValues.Spoiler) {
					// Set it to enabled
					part.Variations [i].SetActive (true);
				}
				// If it doesn't
				else {
					// Turn it off
					part.Variations [i].SetActive (false);
				}
			}
		}
		// Repeat the same for all the Neons
		foreach (CustomizableCar.CarPart part in thisCar.Neon) {
			// For all the variations of that part
			for (int i = 0; i < part.Variations.Count; i++) {
				// If it matches up with the saved value in the car
				if (i == thisCar.customizeValues.Neon) {
					// Set it to enabled
					part.Variations [i].SetActive (true);
				}
				// If it doesn't
				else {
					// Turn it off
					part.Variations [i].SetActive (false);
				}
			}
		}
		// Set the selected index to the original index
		curIndex = 99;
		// Set the previous index to the original index
		prevIndex = 99;
		// Set the selected state to the original state
		selectedState = -1;
		// Get the current car
		var car = Account.instance.Cars [Account.instance.CurrentCar];
		// Verander de materiaal op de goede auto
		car.MenuMaterial.SetTexture("_DetailAlbedoMap", Account.instance.Colors[car.CarColor]);
		// Hide install button again
		installButton.IsVisible = false;
		// Now go to the correct camera position in the normal world position
		StartCoroutine (DeselectAnimation ());
		// Make the paint bar visible again
		StartCoroutine (OpacityAnimation (Garage.instance.PaintBar, false));
	}
	
	/// <summary>
	/// Leaves customize mode only after the whole camera move back to lastPos has finished.
	/// </summary>
	IEnumerator DeselectAnimation(){
		// Do the same things as deselecting an upgrade
		if(inUpgrade){
			// Only the upgrade view also notifies Garage on the way out.
			Garage.instance.DeselectUpgrade();
		}
		// Fade back in the follow objects
		FadeFollowObjects(false);
		// Start a camera animation going to where it should be
		yield return StartCoroutine(CameraAnimation(lastPos, lastRot));
		// We are no longer in a customize mode
		inCustomize = false;
		// Runs only after inCustomize is cleared and CameraAnimation has reset inAnimation, so the
		// queued Select call passes both guards and zooms in instead of queueing itself again.
		if(followUpAnimation != null){
			followUpAnimation();
			// Cleared after the call, so a queued selection fires once.
			followUpAnimation = null;
		}
	}
	#endregion
	#endregion
	
	

	/// <summary>
	/// With fadeOut, opacity starts at 0.85 and IsVisible is cleared only when the fade ends.
	/// Without it, IsVisible is set first and opacity rises from 0. Any IsVisible check made during
	/// the fade sees the state from before it finishes.
	/// </summary>
	IEnumerator OpacityAnimation(dfControl item, bool fadeOut){
		// If object should fade out
		if(fadeOut){
			// Set the starting opacity to 85%
			item.Opacity = 0.85f;
			// Take 0.6 seconds to make it fade
			while(item.Opacity >= 0.01f){
				// Opacity moves by deltaTime / 0.6 per frame, a full 0-to-1 change in 0.6 s. From
				// 0.85 to below 0.01 takes about 0.5 s, e.g. about 31 frames at 60 fps with a step
				// of about 0.028.
				float speed = Time.deltaTime / 0.6f;
				item.Opacity -= speed;
				yield return new WaitForEndOfFrame();
			}
			// Make it invisible afterwards
			item.IsVisible = false;
			yield return null;
		}
		// The object should get visible
		else{
			// Set the starting opacity ta 0%
			item.Opacity = 0;
			// Now make it it visible
			item.IsVisible = true;
			// Again over 0.6 seconds untill it's 85%
			while(item.Opacity <= 0.84f){
				// Same per-frame step as the fade-out; stops once opacity passes 0.84.
				float speed = Time.deltaTime / 0.6f;
				item.Opacity += speed;
				yield return new WaitForEndOfFrame();
			}
			yield return null;
		}
	}

	
	// Camera animations to zoom in on a specific object or set it back again
	IEnumerator CameraAnimation(Vector3 toPos, Vector3 toRot){
		// Make no other animation
		inAnimation = true;
		// Return position is the current position without animation
		lastPos = thisCamera.position;
		// Every call, the zoom-out one too, overwrites the return point with wherever the camera
		// starts this move.
		lastRot = thisCamera.eulerAngles;
		
		Vector3 startPos = thisCamera.position;
		Vector3 endPos = toPos;
		// If the camera already sits within 0.1 of toPos, the loop body never runs and the
		// rotation is left as it was.
		float elapsedTime = 0;
		
		Vector3 startRot = thisCamera.eulerAngles;
		Vector3 endRot = toRot;
		
		// It will take at least 1 FULL second
		float speed = 1;
		
		// Untill it's in position
		while(Vector3.Distance(thisCamera.position, endPos) > 0.1f){
			// Lerp the rotation and positions to create a smooth movement
			thisCamera.position = Vector3.Lerp(startPos, endPos, Mathf.Sin(elapsedTime/speed * Mathf.PI * 0.5f));
			// LerpAngle takes the short way round on each axis, so 350° to 10° turns 20° through 0
			// instead of 340° back. The easing factor is sin(t·π/2): at t = 0.5 s about 0.71 of
			// the way, at 1 s the full way.
			float angleX = Mathf.LerpAngle(startRot.x, endRot.x, Mathf.Sin(elapsedTime/speed * Mathf.PI * 0.5f));
			float angleY = Mathf.LerpAngle(startRot.y, endRot.y, Mathf.Sin(elapsedTime/speed * Mathf.PI * 0.5f));
			float angleZ = Mathf.LerpAngle(startRot.z, endRot.z, Mathf.Sin(elapsedTime/speed * Mathf.PI * 0.5f));
			thisCamera.eulerAngles = new Vector3(angleX, angleY, angleZ);

			// Get the elapsed time and return
			elapsedTime += Time.deltaTime;
			// One step per frame; inAnimation stays true, blocking every Select call, until the
			// distance drops to 0.1 or less.
			yield return new WaitForEndOfFrame();
		}
		// Animation complete
		inAnimation = false;
		yield return null;
	}
}
