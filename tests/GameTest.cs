using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the game through the start, each test in its own data folder, and reads what it logs.</summary>
public abstract class GameTest : IDisposable
{
	protected readonly string data = Directory.CreateTempSubdirectory("traincity").FullName;
	readonly StringWriter log = new StringWriter();
	readonly TextWriter console = Console.Out;

	protected GameTest()
	{
		Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
		Define.howManyCallAdmobInterstitial = 0;
		Define.nextTrainType = -1;
		UICamera.fallThrough = null;
		Console.SetOut(log);
	}

	public void Dispose()
	{
		Console.SetOut(console);
		Directory.Delete(data, true);
		Assert.Equal(0, Engine.errors);
	}

	protected string Log => log.ToString();

	protected void Boot(string lang = "en_US.UTF-8")
	{
		Environment.SetEnvironmentVariable("LANG", lang);
		Program.Boot(data);
	}

	protected static void Do(params string[] lines)
	{
		foreach (string line in lines) Program.Do(line);
	}

	/// <summary>Loading, Title, then Start: the Main scene after its first frames.</summary>
	protected void ToMain(string lang = "en_US.UTF-8")
	{
		Boot(lang);
		Do("wait 1.1", "call MyUI actionGameStart", "wait 0.1");
	}

	protected static GameObject Find(string path) => GameObject.Find(path);
	protected static MainController Main => Find("MainController").GetComponent<MainController>();
	protected static UIScript UI => Find("MyUI").GetComponent<UIScript>();
	protected static MoveCamera Cameras => Find("cameraTarget").GetComponent<MoveCamera>();

	protected static T Field<T>(object o, string name) =>
		(T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

	/// <summary>The screen point over a board position, at the first zoom (55) with the camera unmoved.</summary>
	protected static string At(float x, float z) => $"{960 + x * 1080 / 110f:F1} {540 + z * 1080 / 110f:F1}";

	protected static void Tap(float x, float z) => Do("press " + At(x, z), "release");

	/// <summary>A finger through the points, one move a frame, lifted at the end.</summary>
	protected static void Draw(IEnumerable<(float x, float z)> points, bool release = true)
	{
		var list = points.ToList();
		Do("press " + At(list[0].x, list[0].z));
		foreach (var p in list.Skip(1)) Do("move " + At(p.x, p.z));
		if (release) Do("release");
	}

	/// <summary>A closed circle: 72 steps around, then the finger rests on the start.</summary>
	protected static IEnumerable<(float, float)> Circle(float cx, float cz, float r) =>
		Enumerable.Range(0, 73).Select(k => (cx + r * Mathf.Cos(k * Mathf.PI / 36), cz + r * Mathf.Sin(k * Mathf.PI / 36)))
			.Concat(Enumerable.Repeat((cx + r, cz), 9));

	protected static IEnumerable<(float, float)> Line(float x0, float z, int length) =>
		Enumerable.Range(0, length / 2 + 1).Select(k => (x0 + 2f * k, z));
}
