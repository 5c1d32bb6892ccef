/// <summary>
/// The row of Config/ConfigVideo120x52 to promote; None picks a random game.
/// </summary>
public enum PromoGame120x52ID
{
	None,
	Game1,
	Game2,
	Game3,
	Game4,
	Game5
}
