using UnityEngine;

/// <summary>
/// The player's saved data in PlayerPrefs: the best score of each mode, the power-up counts and
/// the tutorial flag.
/// </summary>
public class LocalPlayerProfile
{
	public class GameData
	{
		public int lastPlayingMode;
		/// <summary>
		/// The best score of lastPlayingMode.
		/// </summary>
		public int lastPlayingHighScore;
	}

	static LocalPlayerProfile s_instance = null;

	public static LocalPlayerProfile Instance
	{
		get
		{
			if(s_instance == null)
			{
				s_instance = new LocalPlayerProfile();
			}

			return s_instance;
		}
	}

	// A new player starts with one reward's worth of each power-up.
	const int START_POWER_UPS = 2;

	public GameData gameData = new GameData();

	LocalPlayerProfile()
	{
		gameData.lastPlayingHighScore = PlayerPrefs.GetInt("BestScore" + gameData.lastPlayingMode);
	}

	public void UpdateBestScore(int mode, int score)
	{
		string key = "BestScore" + mode;
		if(score > PlayerPrefs.GetInt(key))
			PlayerPrefs.SetInt(key, score);

		if(mode == gameData.lastPlayingMode)
			gameData.lastPlayingHighScore = PlayerPrefs.GetInt(key);
	}

	public int UndoNumber
	{
		get { return PlayerPrefs.GetInt("UndoNumber", START_POWER_UPS); }
		set { PlayerPrefs.SetInt("UndoNumber", value); }
	}

	public int MagicNumber
	{
		get { return PlayerPrefs.GetInt("MagicNumber", START_POWER_UPS); }
		set { PlayerPrefs.SetInt("MagicNumber", value); }
	}

	public int CleanerNumber
	{
		get { return PlayerPrefs.GetInt("CleanerNumber", START_POWER_UPS); }
		set { PlayerPrefs.SetInt("CleanerNumber", value); }
	}

	public bool FinishTutorial
	{
		get { return PlayerPrefs.GetInt("FinishTutorial") == 1; }
		set { PlayerPrefs.SetInt("FinishTutorial", value ? 1 : 0); }
	}
}
