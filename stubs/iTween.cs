// Stand-in for iTween, the tweening script: ScaleTo, RotateFrom and ValueTo run over "time" as a
// script on the object (linear easing), send "onupdate" each frame and "oncomplete" at the end, and a
// new tween of the same kind replaces the running one, unless its arguments are the same: then the new one
// is dropped and the running one goes on.
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class iTween : MonoBehaviour
{
	string kind;
	Hashtable args;
	float time, elapsed;
	Vector3 from, to;
	float fromValue, toValue;
	bool isVector;

	public static Hashtable Hash(params object[] args)
	{
		var h = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
		return h;
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		iTween t = Launch(target, "scale", args);
		if (t == null) return;
		t.from = target.transform.localScale;
		t.to = Axes(args, t.from);
	}

	public static void RotateFrom(GameObject target, Hashtable args)
	{
		iTween t = Launch(target, "rotate", args);
		if (t == null) return;
		t.to = target.transform.eulerAngles;
		t.from = Axes(args, t.to);
		target.transform.eulerAngles = t.from;
	}

	public static void ValueTo(GameObject target, Hashtable args)
	{
		iTween t = Launch(target, "value", args);
		if (t == null) return;
		t.isVector = args["from"] is Vector3;
		if (t.isVector) {
			t.from = (Vector3)args["from"];
			t.to = (Vector3)args["to"];
		} else {
			t.fromValue = Convert.ToSingle(args["from"]);
			t.toValue = Convert.ToSingle(args["to"]);
		}
	}

	static Vector3 Axes(Hashtable args, Vector3 given) => new Vector3(
		args.ContainsKey("x") ? Convert.ToSingle(args["x"]) : given.x,
		args.ContainsKey("y") ? Convert.ToSingle(args["y"]) : given.y,
		args.ContainsKey("z") ? Convert.ToSingle(args["z"]) : given.z);

	static iTween Launch(GameObject target, string kind, Hashtable args)
	{
		foreach (iTween running in target.GetComponents<iTween>()) {
			if (running.kind != kind || !running.enabled) continue;
			if (running.args.Count == args.Count && args.Keys.Cast<object>().All(k => Equals(running.args[k], args[k]))) return null;
			running.enabled = false;
			Destroy(running);
		}
		iTween t = target.AddComponent<iTween>();
		t.kind = kind;
		t.args = args;
		t.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1;
		return t;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		float f = time <= 0 ? 1 : Mathf.Clamp01(elapsed / time);
		Vector3 v = from + (to - from) * f;
		if (kind == "scale") transform.localScale = v;
		else if (kind == "rotate") transform.eulerAngles = v;
		else if (args["onupdate"] is string onupdate)
			gameObject.SendMessage(onupdate, isVector ? v : (object)(fromValue + (toValue - fromValue) * f));
		if (f < 1) return;
		enabled = false;
		Destroy(this);
		if (args["oncomplete"] is string oncomplete)
			((args["oncompletetarget"] as GameObject) ?? gameObject).SendMessage(oncomplete);
	}
}
