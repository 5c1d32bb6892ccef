/// <summary>
/// This game's row in Config/ConfigVideo120x52, skipped when a game is picked.
/// </summary>
public enum ThisGame120x52ID
{
	None,
	Game1,
	Game2,
	Game3,
	Game4,
	Game5
}
