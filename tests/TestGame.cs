using System.Net;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using PlaneService;
using UnityEngine;

/// <summary>
/// Starts scenes the way the example does, with the web service stand-in running in this process
/// on a free loopback port and HttpClient's proxy pointing at it.
/// </summary>
static class TestGame
{
	static WebApplication service;

	/// <summary>
	/// A plane with a fuselage, a left and a right aileron wing and a powerplant in front.
	/// </summary>
	public const string Design = @"{""plane"":{""name"":""Tester"",""throttleSpeed"":10,""yawSpeed"":10,""pitchSpeed"":10,""rollSpeed"":10,""maxYaw"":30,""maxPitch"":30,""maxRoll"":30,
		""fuselage body"":{""type"":""cylinder"",""radius"":0.5,""length"":4,""mass"":100,""cog"":[0,0,0],""localPos"":[0,0,0],""localRot"":[0,0,0],""breakable"":true,
			""wing left"":{""type"":1,""width"":4,""height"":0.2,""depth"":1.5,""aileronSize"":0.4,""mass"":40,""cog"":[0,0,0],""localPos"":[-2.5,0,0],""localRot"":[0,0,0],""breakable"":true},
			""wing right"":{""type"":2,""width"":4,""height"":0.2,""depth"":1.5,""aileronSize"":0.4,""mass"":40,""cog"":[0,0,0],""localPos"":[2.5,0,0],""localRot"":[0,0,0],""breakable"":true},
			""powerplant engine"":{""radius"":0.3,""length"":1,""thrust"":3000,""propSize"":1,""mass"":80,""cog"":[0,0,0],""localPos"":[0,0,2.5],""localRot"":[0,0,0],""breakable"":true}},
		""attachments"":{}}}";

	public static void Start(string scene)
	{
		if (service == null)
		{
			service = PlaneServiceApp.Start("http://127.0.0.1:0");
			HttpClient.DefaultProxy = new WebProxy(PlaneServiceApp.Address(service));
		}
		Scenes.Start(scene);
	}

	/// <summary>
	/// A level with the design saved as the last plane at the given pose, as the menu or the
	/// editor leaves it, run until the plane is built.
	/// </summary>
	public static PlaneController Fly(string level, string design = Design, string position = "0,120,-400", string rotation = "0,0,0")
	{
		Start(level);
		PlaneConfig config = new PlaneConfig { url = "tst01", name = "Tester", config = design };
		config.Save();
		PlaneLoader.Instance.SetConfig(config.url, config);
		PlayerPrefs.SetString("lastConfig.position", position);
		PlayerPrefs.SetString("lastConfig.rotation", rotation);
		Scenes.Frames(3);
		return AirTrafficController.Instance.currentController;
	}

	public static T Find<T>() where T : UnityEngine.Object
	{
		return (T)UnityEngine.Object.FindObjectOfType(typeof(T));
	}

	/// <summary>
	/// Presses and releases a key over two frames.
	/// </summary>
	public static void Tap(KeyCode key)
	{
		Engine.PressKey(key);
		Scenes.Frames(1);
		Engine.ReleaseKey(key);
		Scenes.Frames(1);
	}
}
