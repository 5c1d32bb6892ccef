using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the host's scene for each test with a seeded Random, an empty save folder and the log
/// captured. Acts through the host's commands.
/// </summary>
public abstract class SceneTest
{
	StringWriter m_log = new StringWriter();

	protected SceneTest()
	{
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "scene-tests", Guid.NewGuid().ToString());
		Debug.isDebugBuild = false;
		Console.SetOut(m_log);
		Restart();
	}

	/// <summary>
	/// A new run of the program, which reads the saved profile again.
	/// </summary>
	protected void Restart()
	{
		typeof(LocalPlayerProfile).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Random.InitState(1);
		Host.Start();
	}

	protected string Log
	{
		get { return m_log.ToString(); }
	}

	protected void ClearLog()
	{
		m_log.GetStringBuilder().Clear();
	}

	protected Gameplay Game
	{
		get { return Object.FindObjectOfType<Gameplay>(); }
	}

	protected string Text(string field)
	{
		return Host.Get<TextMeshProUGUI>(Game, field).text;
	}

	protected string Row(int x)
	{
		return string.Join(" ", Enumerable.Range(0, 4).Select(y => Host.Cell(x, y)));
	}

	protected int TileCount
	{
		get { return Enumerable.Range(0, 16).Count(i => Host.Cell(i / 4, i % 4) != "."); }
	}

	/// <summary>
	/// The end screen's sprite, or null while it is hidden.
	/// </summary>
	protected string EndScreen
	{
		get
		{
			Image image = Host.Get<Image>(Game, "imageEndgame");
			return image.transform.parent.gameObject.activeSelf ? image.sprite.name : null;
		}
	}

	/// <summary>
	/// Puts tiles on the board as the host shows it (row x, column y), then lets the game show them.
	/// </summary>
	protected void SetBoard(params string[] rows)
	{
		int[,] map = Host.Get<int[,]>(Game, "m_mapValue");
		for (int x = 0; x < 4; x++)
		{
			string[] cells = (rows.Length > x ? rows[x] : ". . . .").Split(' ');
			for (int y = 0; y < 4; y++)
				map[y, x] = cells[y] == "." ? -1 : (int)Math.Log2(int.Parse(cells[y]));
		}
		typeof(Gameplay).GetMethod("RefreshBoard", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Game, null);
	}
}
