// The start: does the engine's part. It registers the scenes and prefabs, starts at the Loading scene
// and runs one frame after each command of device input read from standard input, one a line:
//   wait SECONDS | press X Y | move X Y | release | call PATH METHOD [ARG] | key escape | type TEXT | show
// The argument names the data folder (default: savedata), which keeps saves and PlayerPrefs.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		Boot(args.Length > 0 ? args[0] : "savedata");
		string line;
		while (!Engine.quit && (line = Console.ReadLine()) != null) Do(line);
	}

	public static void Boot(string dataFolder)
	{
		Engine.Reset();
		Engine.persistentDataPath = dataFolder + "/files";
		Engine.temporaryCachePath = dataFolder + "/cache";
		Engine.scenes = new[] { "Loading", "Title", "Main" };
		Engine.buildScene = Scenes.Build;
		Engine.buildPrefab = Scenes.Prefab;
		Application.LoadLevel("Loading");
		Engine.Step();
	}

	static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	public static void Do(string line)
	{
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#")) return;
		switch (words[0]) {
		case "wait":
			for (int i = (int)Math.Round(Number(words[1]) / Engine.deltaTime); i > 1 && !Engine.quit; i--) Engine.Step();
			break;
		case "press":
		case "move":
			Engine.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0);
			if (words[0] == "press") UICamera.fallThrough?.SendMessage("OnPress", true);
			break;
		case "release":
			UICamera.fallThrough?.SendMessage("OnPress", false);
			break;
		case "call":
			GameObject target = GameObject.Find(words[1]);
			if (target == null) Console.WriteLine("no active object " + words[1]);
			else if (words.Length > 3) target.SendMessage(words[2], int.TryParse(words[3], out int n) ? n : words[3]);
			else target.SendMessage(words[2]);
			break;
		case "key":
			Engine.keysDown.Add(KeyCode.Escape);
			break;
		case "type":
			if (Engine.keyboard == null) Console.WriteLine("the keyboard is not open");
			else Engine.keyboard.text = line.Trim().Substring(4).Trim();
			break;
		case "show":
			foreach (GameObject go in Engine.roots.Where(g => g.activeInHierarchy))
				Console.WriteLine("  " + go.name + " " + go.transform.position);
			break;
		default:
			Console.WriteLine("unknown command: " + words[0]);
			return;
		}
		Engine.Step();
	}
}
