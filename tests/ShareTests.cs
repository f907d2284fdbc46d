/*
 * Runs city sharing against a local server reached through a proxy. Proxy picks a free loopback
 * port and points HttpClient's default proxy at it, and CityShareServer listens there. The game
 * then saves, uploads, lists and loads a city, while the second fact leaves the port unserved.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

/// <summary>Sharing a city and the load panel's shared tab, against the city-share stand-in.</summary>
public class ShareTests : GameTest
{
	const string Slot = "MyUI/LoadPanel/Center/ScrollView/Grid/slot00";

	static int FreePort()
	{
		// Binding port 0 lets the system choose a free port. It is released before returning so
		// the server can bind it.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	/// <summary>The game's host names reach this port, as http_proxy makes them.</summary>
	static int Proxy()
	{
		int port = FreePort();
		// DefaultProxy is static, so this routes every later HttpClient request in the process.
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port);
		return port;
	}

	[Fact]
	public void A_shared_city_is_listed_with_its_thumbnail_and_a_pick_loads_it_from_the_server()
	{
		using var server = CityShareServer.Start(Proxy());
		ToMain();
		Tap(-60, 30);
		// Saves under the name "Harbour" and confirms the upload, which the server acknowledges
		// with OK.
		Do("call MyUI actionSaveCity", "wait 2.5", "call MyUI actionShowKeyboard", "type Harbour", "call MyUI actionSaveCityConform",
			"call MyUI actionSaveCityConformYes", "wait 0.1", "call MyUI actionSaveCityDone");
		Assert.Contains("WWW Ok!: OK", Log);
		// Trashing twice clears the scene, so the one train and tree seen after the pick come from
		// the loaded city.
		Do("call MyUI actionTrash", "call MyUI actionTrash", "call MyUI actionLoadCity", "call MyUI actionLoadTab2", "wait 0.1");
		Assert.NotNull(Find("MyUI/LoadPanel/Center/EN/tab2on"));
		Assert.Equal("Harbour", Find(Slot + "/Button/ButtonInner/title").GetComponent<UILabel>().text);
		UITexture thumbnail = Find(Slot + "/Button/ButtonInner/image_bg/image").GetComponent<UITexture>();
		Assert.Equal((320, 180), (thumbnail.width, thumbnail.height));
		Assert.Equal("No data", Find("MyUI/LoadPanel/Center/ScrollView/Grid/slot01/Button/Empty").GetComponent<UILabel>().text);
		Do("call " + Slot + " actionButton", "wait 0.5");
		Assert.Single(Main.trains);
		Assert.Single(Main.trainsAndObjects.OfType<Tree>());
	}

	[Fact]
	public void An_unreachable_server_is_only_logged_and_the_shared_grid_stays_empty()
	{
		// Nothing listens on this port, so the request fails: the error is logged, slot 0 shows
		// Empty and its button is disabled.
		Proxy();
		ToMain();
		Do("call MyUI actionLoadCity", "call MyUI actionLoadTab2", "wait 0.1");
		Assert.Contains("WWW Error: ", Log);
		Assert.NotNull(Find(Slot + "/Button/Empty"));
		Assert.False(Find(Slot + "/Button").GetComponent<UIButton>().enabled);
	}
}
