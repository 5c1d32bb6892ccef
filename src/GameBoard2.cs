using UnityEngine;

/// <summary>
/// The 4x4 board turned 45 degrees into a diamond: BackgroundTiles[0, 0] is the top cell, x grows
/// toward down-left and y toward down-right, so a down-left swipe (dx = 1) moves tiles toward
/// larger x.
/// </summary>
public class GameBoard2 : MonoBehaviour
{
	const int BOARD_SIZE = 4;
	const float CELL_STEP = 0.7f;

	public Transform[,] BackgroundTiles;

	public void CreateBoard()
	{
		BackgroundTiles = new Transform[BOARD_SIZE, BOARD_SIZE];
		for (int x = 0; x < BOARD_SIZE; x++)
		for (int y = 0; y < BOARD_SIZE; y++)
		{
			GameObject tile = new GameObject("Tile" + x + y);
			tile.AddComponent<SpriteRenderer>();
			tile.AddComponent<BoxCollider2D>().size = new Vector2(CELL_STEP, CELL_STEP);
			tile.transform.SetParent(transform);
			tile.transform.localPosition = new Vector3((y - x)*CELL_STEP, (BOARD_SIZE - 1 - x - y)*CELL_STEP, 0);
			BackgroundTiles[x, y] = tile.transform;
		}
	}
}
