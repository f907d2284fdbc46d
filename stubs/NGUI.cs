// Stand-in for NGUI, the user-interface kit: widgets keep their values (nothing is drawn), tweeners
// play over their duration, and UICamera names the object that gets a press no widget takes.
using System;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 640;
}

public class UIWidget : MonoBehaviour
{
	public class AnchorPoint
	{
		public int absolute;
	}

	public Color color = Color.white;
	public int width = 100, height = 100;
	public AnchorPoint bottomAnchor = new AnchorPoint();

	public void SetDimensions(int w, int h) { width = w; height = h; }
}

public class UISprite : UIWidget
{
	public string spriteName;
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UIButton : MonoBehaviour { }

public class UICamera : MonoBehaviour
{
	/// <summary>Gets OnPress when no widget is under the finger.</summary>
	public static GameObject fallThrough;
}

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}
}

/// <summary>Plays from 0 to 1 forward, or back to 0, over duration (0: at once), then calls onFinished.</summary>
public class UITweener : MonoBehaviour
{
	public float duration = 1;
	public Action onFinished;
	float factor;
	bool forward = true;

	public void Play(bool forward)
	{
		this.forward = forward;
		enabled = true;
		if (duration <= 0) Advance(1);
	}

	public void ResetToBeginning()
	{
		factor = forward ? 0 : 1;
		OnUpdate(factor);
	}

	void Update() => Advance(Time.deltaTime / duration);

	void Advance(float step)
	{
		factor = Mathf.Clamp01(factor + (forward ? step : -step));
		OnUpdate(factor);
		if (factor == (forward ? 1 : 0)) {
			enabled = false;
			onFinished?.Invoke();
		}
	}

	protected virtual void OnUpdate(float factor) { }
}

public class TweenPosition : UITweener
{
	public Vector3 from, to;
	protected override void OnUpdate(float factor) => transform.localPosition = from + (to - from) * factor;
}
