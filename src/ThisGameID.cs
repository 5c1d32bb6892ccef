/// <summary>
/// This game's row in Config/ConfigVideo, skipped when a game is picked.
/// </summary>
public enum ThisGameID
{
	None,
	Game1,
	Game2,
	Game3,
	Game4,
	Game5
}
