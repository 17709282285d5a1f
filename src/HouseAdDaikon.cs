/*
 * Fetches a house banner ad and shows it on a web sprite. Start reads the placement code from the
 * scene's Account and starts loadbanner. loadbanner requests the ad, keeps its click URL in
 * bannerurl, downloads the image into bannerimg, then starts setTexture to fade the sprite in.
 * Click does nothing until bannerurl is set; after that, LoadSite opens the returned link only
 * when IsWebLink accepts it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class HouseAdDaikon : MonoBehaviour
{
	public dfWebSprite thisSprite;
	
	private string bannerurl;
	private Texture2D bannerimg;
	
	private string id;
	
    private void Start()
    {
		if (thisSprite == null)
        {
		    thisSprite = GetComponent<dfWebSprite>();
		}
		
		// An Account must exist in the scene; without one the cast gives null and the member
		// access here throws.
		id = (FindObjectOfType(typeof(Account)) as Account).publicationCodes.houseAd;
		
		StartCoroutine(loadbanner());
    }

	IEnumerator loadbanner()
	{
	    WWW www = new WWW("http://ads.example/md.request.php?s="+ id +"&o=YOUR_AD_SERVER_ID&rt=android_app&u=Mozilla&o2=null&t=0&connection_type=null&listads=&c.mraid=1&sdk=banner&u_wv=MozillaAndroid");
		
		yield return www;
		
    	// The reply is split on "-vg-": part 1 is kept as the click URL and part 2 is fetched as
    	// the 300x250 image. A failed request or a reply with no ad has no such parts: no banner.
    	string[] arr = www.text.Split(new string[] { "-vg-" }, StringSplitOptions.None);
		if (arr.Length < 3)
			yield break;
		bannerurl = arr[1];
		
		www = new WWW(arr[2]);
		bannerimg = new Texture2D(300, 250, TextureFormat.RGB24, false);
		
		yield return www;
		
		www.LoadImageIntoTexture(bannerimg);
		
		StartCoroutine(setTexture());
		
		yield return null;
	}

	IEnumerator setTexture()
	{
		thisSprite.Opacity = 0f;
		thisSprite.Texture = bannerimg;
		
		// speed is fixed from the first frame's deltaTime, so the fade lasts about 0.3 s only
		// while frame times stay steady: at 60 fps the step is about 0.056, and it takes roughly
		// 18 frames to pass 0.99.
		float speed = Time.deltaTime / 0.3f;

		while (thisSprite.Opacity <= 0.99f)
        {
            thisSprite.Opacity += speed;
		    yield return new WaitForEndOfFrame();
        }
		
		// Snaps to full opacity, since the last step can stop anywhere between 0.99 and just over
		// 1.
		thisSprite.Opacity = 1f;
		
		yield return null;
    }

	public void Click()
	{
		if (!string.IsNullOrEmpty(bannerurl))
			StartCoroutine(LoadSite());
	}

	IEnumerator LoadSite()
	{
		// The click URL is requested again with givelink=1 appended; the reply body, not this URL,
		// is the destination that gets opened.
		WWW www = new WWW(bannerurl+"&givelink=1");
		yield return www;

		if (IsWebLink(www.text))
			Application.OpenURL(www.text);
	}

	private static bool IsWebLink(string link)
	{
		Uri uri;
		// Only absolute http or https addresses pass. Empty text, relative paths and other schemes
		// return false, so nothing is opened.
		if (string.IsNullOrEmpty(link) || !Uri.TryCreate(link.Trim(), UriKind.Absolute, out uri))
			return false;
		return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
	}
}
