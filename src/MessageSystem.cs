using UnityEngine;

/// <summary>
/// Shows a countdown for the car being imported, only while the menu bar is visible.
/// </summary>
public class MessageSystem : MonoBehaviour
{
	public static MessageSystem instance;
	
	public dfButton Message;
	public dfLabel Name;
	public dfLabel Timer;
	public dfLabel Completed;
	
	bool showTimer;
	
	Account.Car importCar;
	
	public void StartMessageSystem()
	{
		instance = this;
		InitMessageSystem();
	}
	
	void Update ()
	{
		if (showTimer == true)
		{
			if (Garage.instance.MenuBar.IsVisible == true)
			{
				if (Message.IsVisible == false)
					Message.IsVisible = true;
				
				System.DateTime timeNow = System.DateTime.Now;
				// Seconds since midnight of the bought day: 14:05:30 on that day gives 50730, and
				// each day since adds 86400. boughtTime is compared in the same unit.
				float timeN = Account.DaysSince(importCar.boughtDay) * 86400 + (timeNow.Hour * 3600) + (timeNow.Minute * 60) + timeNow.Second;
				
				float import = (importCar.boughtTime + importCar.ImportTime) - timeN;
				
				// Finished once bought time plus import time is reached, on any day.
				if ((importCar.boughtTime + importCar.ImportTime) <= timeN)
				{
				    TimerCompleted();
				    return;
				}
				
				// For example, 125 seconds left shows as "2:05".
				Timer.Text = "[color #ffcc00]" + string.Format("{0:0}:{1:00}", Mathf.Floor(import/60), Mathf.Floor(import%60)) + "[/color]";
			}
		}
	}
	
	public void InitMessageSystem()
	{
		// Only the first car with inImport set is tracked.
		for (int i = 0; i < Account.instance.Cars.Count; i++)
		{
			if (Account.instance.Cars[i].inImport == true)
			{
				importCar = Account.instance.Cars[i];
				
				Name.Text = "Importing \n" + importCar.Name;
				showTimer = true;
				Message.IsVisible = true;
				
				Completed.IsVisible = false;
				Timer.IsVisible = true;
				break;
			}
		}
		
		// Always hidden here. Update shows it once the menu bar is visible and a timer is running.
		Message.IsVisible = false;
	}
	
	public void TimerCompleted()
	{
		showTimer = false;
		Completed.IsVisible = true;
		Timer.IsVisible = false;
	}
	
	public void GoToCar()
	{
		Garage.instance.ShowCarDealer(Account.instance.Cars.IndexOf(importCar));
	}
}
