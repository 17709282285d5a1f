using System.Threading;
using UnityEngine;
using Xunit;

public class HouseAdTests : GameTest
{
	[Fact]
	public void TheBannerFadesInAndItsClickOpensTheLink()
	{
		Veteran();
		Load("Garage");
		HouseAdDaikon ad = Find<HouseAdDaikon>();
		dfWebSprite banner = ad.GetComponent<dfWebSprite>();
		// Before the answer is in, a click does nothing.
		Tap("HouseAdDaikon.Click");
		// Each pass sleeps 10 ms, so 3000 passes wait 30 s or more: the first HTTP request can be slow.
		for (int i = 0; i < 3000 && (banner.Texture == null || banner.Opacity < 1); i++)
		{
			Thread.Sleep(10);
			EngineHost.Frame();
		}
		// The server's image, not the game's 300x250 placeholder.
		Assert.NotNull(banner.Texture);
		Assert.Equal(64, banner.Texture.width);
		Assert.Equal(32, banner.Texture.height);
		Assert.Equal(1f, banner.Opacity);
		Assert.DoesNotContain(log, l => l.StartsWith("OpenURL"));

		Tap("HouseAdDaikon.Click");
		for (int i = 0; i < 3000 && !log.Contains("OpenURL: https://ads.example/landing?id=house-1"); i++)
		{
			Thread.Sleep(10);
			EngineHost.Frame();
		}
		Assert.Contains("OpenURL: https://ads.example/landing?id=house-1", log);

		// A link that is not an absolute http or https address is not opened.
		HouseAdServer.links["house-1"] = "javascript:alert(1)";
		Tap("HouseAdDaikon.Click");
		for (int i = 0; i < 50; i++)
		{
			Thread.Sleep(10);
			EngineHost.Frame();
		}
		HouseAdServer.links.Clear();
		Assert.Single(log, l => l.StartsWith("OpenURL"));
	}
}
