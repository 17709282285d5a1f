/*
 * Types a dfLabel's text out one character at a time in unscaled time. ShowText takes the label's
 * current text as the source and clears it, and then the coroutine adds one character per step.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TutorialText : MonoBehaviour {
	public dfLabel TextToShow;
	private string text;
	private char[] textlist;
	float speed = 0.03f;
	public void ShowText()
	{
		textlist = TextToShow.Text.ToCharArray();
		text = string.Empty;
		StartCoroutine(TextAnimation());
	}
	IEnumerator TextAnimation()
	{
		for (int i = 0; i < textlist.Length; i++) {
			text = text.Insert (i,textlist[i].ToString());
			TextToShow.Text = text;
			// Spaces add no wait, periods wait 0.21 s and other characters 0.03 s, so "Hi." takes
			// 0.27 s.
			if (textlist[i].ToString() == " ")
			{
				continue;
			}
			else if(textlist[i].ToString() == ".")
			{
				yield return StartCoroutine(WaitUnscaled(speed * 7));
			}
			else
			{
				yield return StartCoroutine(WaitUnscaled(speed));
			}

		}
		yield return 0;
	}
	// Unscaled time, so the text goes on while a panel pauses the race.
	IEnumerator WaitUnscaled(float seconds)
	{
		float startTime = Time.unscaledTime;
		while (startTime + seconds > Time.unscaledTime)
			yield return null;
	}
}
