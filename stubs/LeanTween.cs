// Stand-in for LeanTween, an outside tween library: the tweens the game starts, advanced by the
// engine's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LTDescr
{
	internal GameObject m_target;
	internal Action<Vector3> m_set;
	internal Vector3 m_from, m_to;
	internal float m_duration, m_elapsed;
	// Legs still to run after this one; -1 repeats for ever.
	internal int m_repeat;
	internal bool m_pingPong, m_easeOutQuart;
	internal Action m_onComplete;

	/// <summary>
	/// Goes to the target and back, loops times.
	/// </summary>
	public LTDescr setLoopPingPong(int loops)
	{
		m_pingPong = true;
		m_repeat = loops * 2 - 1;
		return this;
	}

	/// <summary>
	/// Starts again from the beginning each time it ends, for ever.
	/// </summary>
	public LTDescr setLoopClamp()
	{
		m_repeat = -1;
		return this;
	}

	public LTDescr setEaseOutQuart()
	{
		m_easeOutQuart = true;
		return this;
	}

	public LTDescr setOnComplete(Action onComplete)
	{
		m_onComplete = onComplete;
		return this;
	}
}

public static class LeanTween
{
	static List<LTDescr> s_tweens = new List<LTDescr>();

	static LTDescr Add(GameObject target, Vector3 from, Vector3 to, float time, Action<Vector3> set)
	{
		LTDescr tween = new LTDescr { m_target = target, m_from = from, m_to = to, m_duration = time, m_set = set };
		s_tweens.Add(tween);
		return tween;
	}

	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
	{
		return Add(gameObject, gameObject.transform.localPosition, to, time, v => gameObject.transform.localPosition = v);
	}

	public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
	{
		Vector3 from = gameObject.transform.localPosition;
		return Add(gameObject, from, new Vector3(from.x, to, from.z), time, v => gameObject.transform.localPosition = v);
	}

	public static LTDescr moveX(RectTransform rectTransform, float to, float time)
	{
		Vector2 from = rectTransform.anchoredPosition;
		return Add(rectTransform.gameObject, from, new Vector2(to, from.y), time, v => rectTransform.anchoredPosition = v);
	}

	public static LTDescr moveY(RectTransform rectTransform, float to, float time)
	{
		Vector2 from = rectTransform.anchoredPosition;
		return Add(rectTransform.gameObject, from, new Vector2(from.x, to), time, v => rectTransform.anchoredPosition = v);
	}

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		return Add(gameObject, gameObject.transform.localScale, to, time, v => gameObject.transform.localScale = v);
	}

	public static void cancel(GameObject gameObject)
	{
		s_tweens.RemoveAll(tween => ReferenceEquals(tween.m_target, gameObject));
	}

	public static void cancel(RectTransform rectTransform)
	{
		cancel(rectTransform.gameObject);
	}

	/// <summary>
	/// Runs only when the engine's frame loop calls it, whereas the LeanTween library updates its
	/// tweens from a MonoBehaviour on a GameObject it creates.
	/// </summary>
	internal static void Update(float deltaTime)
	{
		foreach(LTDescr tween in s_tweens.ToArray())
		{
			if(tween.m_target.m_destroyed)
			{
				s_tweens.Remove(tween);
				continue;
			}
			tween.m_elapsed += deltaTime;
			float k = tween.m_elapsed >= tween.m_duration ? 1 : tween.m_elapsed / tween.m_duration;
			if(tween.m_easeOutQuart)
				k = 1 - (float)Math.Pow(1 - k, 4);
			tween.m_set(tween.m_from + (tween.m_to - tween.m_from) * k);
			if(tween.m_elapsed < tween.m_duration)
				continue;
			if(tween.m_repeat == 0)
			{
				s_tweens.Remove(tween);
				tween.m_onComplete?.Invoke();
				continue;
			}
			if(tween.m_repeat > 0)
				tween.m_repeat--;
			tween.m_elapsed = 0;
			if(tween.m_pingPong)
				(tween.m_from, tween.m_to) = (tween.m_to, tween.m_from);
		}
	}
}
