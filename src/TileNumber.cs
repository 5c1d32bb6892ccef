using UnityEngine;

/// <summary>
/// A number tile. Value v shows 2^v with the sprite m_numberSprites[v - 1].
/// </summary>
public class TileNumber : MonoBehaviour
{
	[SerializeField]
	Sprite[] m_numberSprites;

	public int Row { get; private set; }
	public int Column { get; private set; }

	public Color Color
	{
		get { return GetComponent<SpriteRenderer>().color; }
		set { GetComponent<SpriteRenderer>().color = value; }
	}

	public int SortingOrder
	{
		get { return GetComponent<SpriteRenderer>().sortingOrder; }
		set { GetComponent<SpriteRenderer>().sortingOrder = value; }
	}

	public void Init(int value, Transform cell)
	{
		transform.SetParent(cell);
		transform.localPosition = Vector3.zero;
		GetComponent<SpriteRenderer>().sprite = m_numberSprites[value - 1];
	}

	/// <summary>
	/// The cell of Gameplay's value map that this tile shows.
	/// </summary>
	public void SetIndex(int x, int y)
	{
		Row = x;
		Column = y;
	}
}
