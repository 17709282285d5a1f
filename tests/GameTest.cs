using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test runs on a fresh engine with a save file of its own, and builds its scenes with the
/// host's scene code.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly List<string> log = new List<string>();
	readonly string prefsFile = Path.GetTempFileName();

	// The banner request reaches the stand-in ad server, as in the host.
	static GameTest()
	{
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + HouseAdServer.Start(0));
	}

	protected GameTest()
	{
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("en-US");
		Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", prefsFile);
		EngineHost.Reset();
		EngineHost.output = log.Add;
		UnityEngine.Random.seed = 1;
		Scenes.Register();
	}

	public void Dispose()
	{
		EngineHost.Reset();
		File.Delete(prefsFile);
	}

	/// <summary>
	/// A player past the tutorials and tips who has seen today's reward and needs no offer.
	/// </summary>
	protected static void Veteran(int money = 50000, int diamonds = 50)
	{
		PlayerPrefs.SetInt("tutorialState", 3);
		for (int i = 0; i < 3; i++)
			PlayerPrefs.SetInt("StandAloneTutorials" + i + "Completed", 1);
		PlayerPrefs.SetInt("LastLoginDay", DateTime.Now.DayOfYear);
		PlayerPrefs.SetInt("Money", money);
		PlayerPrefs.SetInt("Diamonds", diamonds);
		PlayerPrefs.SetInt("CurrentCar", 0);
		PlayerPrefs.SetInt(Scenes.CarNames[0] + "Unlocked", 1);
	}

	protected static void Load(string scene)
	{
		EngineHost.LoadScene(scene);
		EngineHost.Frame();
	}

	protected static void Run(float seconds) { EngineHost.Run(seconds); }

	/// <summary>
	/// A tap as the host makes it, then one frame.
	/// </summary>
	protected static void Tap(string binding, params string[] args) { Program.Input((binding + " " + string.Join(" ", args)).Trim()); }

	protected static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

	protected static dfControl Control(string name) { return GameObject.Find(name).GetComponent<dfControl>(); }

	protected static bool Shown(dfControl control)
	{
		for (Transform t = control.transform; t != null; t = t.parent)
			if (t.GetComponent<dfControl>() != null && !t.GetComponent<dfControl>().IsVisible)
				return false;
		return true;
	}

	protected static string Label(string name) { return GameObject.Find(name).GetComponent<dfLabel>().Text; }

	protected static string Child(dfControl control, string child) { return control.transform.FindChild(child).GetComponent<dfLabel>().Text; }
}
