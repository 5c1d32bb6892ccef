/// <summary>
/// The row of Config/ConfigVideo to promote; None picks a random game.
/// </summary>
public enum PromoGameID
{
	None,
	Game1,
	Game2,
	Game3,
	Game4,
	Game5
}
