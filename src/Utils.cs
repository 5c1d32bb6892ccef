using System.Collections;
using UnityEngine;
using TMPro;

public static class Utils
{
	/// <summary>
	/// Seconds as "mm:ss", or as "hh:mm:ss" with showHours.
	/// </summary>
	public static string TimeToString(int seconds, bool showHours)
	{
		if(showHours)
			return string.Format("{0:00}:{1:00}:{2:00}", seconds/3600, seconds/60%60, seconds%60);
		return string.Format("{0:00}:{1:00}", seconds/60, seconds%60);
	}

	/// <summary>
	/// Moves the text's alpha from currentAlpha to targetAlpha over duration seconds.
	/// </summary>
	public static IEnumerator FadeAlphaText(TextMeshProUGUI text, float targetAlpha, float currentAlpha, float duration)
	{
		for (float elapsed = 0; elapsed < duration; elapsed += Time.deltaTime)
		{
			Color color = text.color;
			color.a = currentAlpha + (targetAlpha - currentAlpha)*elapsed/duration;
			text.color = color;
			yield return null;
		}

		Color end = text.color;
		end.a = targetAlpha;
		text.color = end;
	}
}
