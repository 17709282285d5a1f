/*
 * Runs the start screen. Start registers the static instance, starts the tutorial manager and runs
 * the tutorial check for this screen. A click hides Play, shows Loading, plays the button sound
 * and loads the Garage scene. The two tutorial methods instead set a tutorial game state, save and
 * load the World scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

public class LoadGarage : MonoBehaviour
{
	public static LoadGarage instance;
	
	public dfButton Play;
	public dfSprite Loading;
	public AudioSource Button;
	
	void Start ()
	{
		instance = this;
		
		(FindObjectOfType(typeof(TutorialManager)) as TutorialManager).StartTutorialManager();
		
		CheckTutorial();
	}

	public void CheckTutorial()
	{
		// GetCurrentMethod().Name gives "CheckTutorial" here, so renaming this method changes
		// which tutorial check runs.
		TutorialManager.instance.CheckTutorial((System.Reflection.MethodInfo.GetCurrentMethod().Name));
	}
	
	public void PlayButton ()
	{
		Button.Play();
	}
	
	public void LoadTutorialNew ()
	{	
		Account.instance.gameState = Account.GameState.GangTutorial;
		Account.instance.Save();
		
		Play.IsVisible = false;
        Loading.IsVisible = true;
        StartCoroutine(loadTut());
	}
	
	public void LoadTutorial ()
	{	
		Account.instance.gameState = Account.GameState.TutorialCatchTheCriminal;
		Account.instance.Save();
		
		Play.IsVisible = false;
        Loading.IsVisible = true;
        StartCoroutine(loadTut());
	}
	
	public void OnMouseDown( dfControl control, dfMouseEventArgs mouseEvent )
    {
  	    Play.IsVisible = false;
        Loading.IsVisible = true;
        PlayButton();
        StartCoroutine(loadlevel());
    }

	IEnumerator loadlevel()
	{
        AsyncOperation async = Application.LoadLevelAsync("Garage");
        yield return async;
	}
	
	IEnumerator loadTut()
	{
        AsyncOperation async = Application.LoadLevelAsync("World");
        yield return async;
	}
}
