// Stand-in for the AdMob ad plug-in: logs what it is asked and shows nothing.
using UnityEngine;

public class AdmobAd
{
	private static AdmobAd instance;

	public static AdmobAd Instance()
	{
		if (instance == null)
			instance = new AdmobAd();
		return instance;
	}

	public void Init(string adUnitId)
	{
		Debug.Log("AdmobAd: Init(" + adUnitId + ")");
	}

	public void LoadInterstitialAd(bool isHiddenUponLoad)
	{
		Debug.Log("AdmobAd: LoadInterstitialAd(" + isHiddenUponLoad + ")");
	}

	public void ShowInterstitialAd()
	{
		Debug.Log("AdmobAd: ShowInterstitialAd()");
	}
}
