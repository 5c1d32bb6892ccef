using UnityEngine;

public static class GameDefines
{
	/// <summary>
	/// How much taller the screen is than the 1080x1920 design, as a factor: 1 on that screen,
	/// 1.2 on a 1080x2304 one.
	/// </summary>
	public static float Deviation
	{
		get { return (float)Screen.height/Screen.width/(1920f/1080f); }
	}
}
