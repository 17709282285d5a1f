// Stand-in for the Google Universal Analytics plug-in: logs each event it is asked to send.
using UnityEngine;

public static class Analytics
{
	public static GoogleUniversalAnalytics gua = new GoogleUniversalAnalytics();
}

public class GoogleUniversalAnalytics
{
	public void sendEventHit(string eventCategory, string eventAction, string eventLabel = null, int eventValue = -1)
	{
		string hit = "Analytics event: category=" + eventCategory + ", action=" + eventAction;
		if (eventLabel != null)
			hit += ", label=" + eventLabel;
		if (eventValue >= 0)
			hit += ", value=" + eventValue;
		Debug.Log(hit);
	}
}
