// Stand-in for iTween, the tweening library. MoveTo, ScaleTo and ValueTo each add an iTween component to
// the object they tween; it interpolates over the engine's frame loop and calls the "onupdate" and
// "oncomplete" methods by name (private ones too) on their targets. Only the members the game's code calls;
// an unknown key is ignored.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeInBack, easeOutBack, easeInOutBack, easeOutSine, easeOutCubic, easeOutExpo }

	enum Kind { Move, Scale, Value }

	Kind _kind;
	Hashtable _args;
	EaseType _ease = EaseType.easeOutExpo;
	float _time = 1f, _delay, _elapsed;
	bool _local, _running, _stopped;
	object _from, _to;

	#region Library calls

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, Kind.Move, args); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, Kind.Scale, args); }
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, Kind.Value, args); }

	/// <summary>Stops every tween on the object; none of them completes.</summary>
	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>()) tween.End();
	}

	static void Launch(GameObject target, Kind kind, Hashtable args)
	{
		iTween tween = target.AddComponent<iTween>();
		tween._kind = kind;
		tween._args = args;
		if (args.Contains("time")) tween._time = Convert.ToSingle(args["time"]);
		if (args.Contains("delay")) tween._delay = Convert.ToSingle(args["delay"]);
		if (args.Contains("islocal")) tween._local = (bool)args["islocal"];
		object ease = args["easetype"];
		if (ease is EaseType) tween._ease = (EaseType)ease;
		else if (ease is string) Enum.TryParse((string)ease, out tween._ease);
	}

	#endregion

	#region Frame loop

	void Update()
	{
		if (_stopped) return;
		_elapsed += Time.deltaTime;
		if (_elapsed < _delay) return;
		if (!_running) Begin();
		float t = _time > 0f ? Mathf.Clamp01((_elapsed - _delay) / _time) : 1f;
		Apply(Ease(_ease, t));
		if (t < 1f) return;
		End();
		Call("oncomplete", "oncompletetarget", _args["oncompleteparams"]);
	}

	/// <summary>The start values are taken when the delay is over; a newer move or scale replaces an older one.</summary>
	void Begin()
	{
		_running = true;
		foreach (iTween other in GetComponents<iTween>())
		{
			if (other != this && other._running && other._kind == _kind && _kind != Kind.Value) other.End();
		}
		if (_kind == Kind.Move)
		{
			_from = _local ? transform.localPosition : transform.position;
			_to = (Vector3)_args["position"];
		}
		else if (_kind == Kind.Scale)
		{
			_from = transform.localScale;
			_to = (Vector3)_args["scale"];
		}
		else
		{
			_from = _args["from"];
			_to = _args["to"];
		}
	}

	void Apply(float e)
	{
		if (_kind == Kind.Move)
		{
			Vector3 v = Vector3.LerpUnclamped((Vector3)_from, (Vector3)_to, e);
			if (_local) transform.localPosition = v; else transform.position = v;
		}
		else if (_kind == Kind.Scale)
		{
			transform.localScale = Vector3.LerpUnclamped((Vector3)_from, (Vector3)_to, e);
		}
		else if (_from is Vector2)
		{
			Vector2 a = (Vector2)_from, b = (Vector2)_to;
			Call("onupdate", "onupdatetarget", a + (b - a) * e);
		}
		else if (_from is Vector3)
		{
			Call("onupdate", "onupdatetarget", Vector3.LerpUnclamped((Vector3)_from, (Vector3)_to, e));
		}
		else
		{
			float a = Convert.ToSingle(_from), b = Convert.ToSingle(_to);
			Call("onupdate", "onupdatetarget", a + (b - a) * e);
		}
	}

	void End()
	{
		_stopped = true;
		Destroy(this);
	}

	/// <summary>Sends the method named under methodKey to its target (the tweened object unless named).</summary>
	void Call(string methodKey, string targetKey, object arg)
	{
		string method = _args[methodKey] as string;
		if (method == null) return;
		GameObject target = _args[targetKey] as GameObject;
		(target ?? gameObject).SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
	}

	#endregion

	#region Easing

	const float Back = 1.70158f;

	static float Ease(EaseType ease, float t)
	{
		switch (ease)
		{
			case EaseType.easeInBack: return t * t * ((Back + 1f) * t - Back);
			case EaseType.easeOutBack: t -= 1f; return t * t * ((Back + 1f) * t + Back) + 1f;
			case EaseType.easeInOutBack:
				float s = Back * 1.525f;
				t *= 2f;
				if (t < 1f) return 0.5f * (t * t * ((s + 1f) * t - s));
				t -= 2f;
				return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
			case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
			case EaseType.easeOutCubic: t -= 1f; return t * t * t + 1f;
			case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			default: return t;
		}
	}

	#endregion
}
