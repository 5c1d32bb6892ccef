using System.Collections.Generic;

/// <summary>
/// Copies of the last boards, the oldest dropped once capacity is reached.
/// </summary>
public class UndoStack
{
	public class UndoEntry
	{
		public int[,] board;
		public int score,
			maxVal;
	}

	int m_capacity, m_boardSize;
	List<UndoEntry> m_entries = new List<UndoEntry>();

	public UndoStack(int capacity, int boardSize)
	{
		m_capacity = capacity;
		m_boardSize = boardSize;
	}

	public void Add(int[,] board, int score, int maxVal)
	{
		if(m_entries.Count == m_capacity)
			m_entries.RemoveAt(0);

		int[,] copy = new int[m_boardSize, m_boardSize];
		System.Array.Copy(board, copy, copy.Length);
		m_entries.Add(new UndoEntry { board = copy, score = score, maxVal = maxVal });
	}

	/// <summary>
	/// The newest entry, taken off the stack when remove is set; null when there is none.
	/// </summary>
	public UndoEntry GetLast(bool remove)
	{
		if(m_entries.Count == 0)
			return null;

		UndoEntry entry = m_entries[m_entries.Count - 1];
		if(remove)
			m_entries.RemoveAt(m_entries.Count - 1);
		return entry;
	}

	public bool CheckCanUndo()
	{
		return m_entries.Count > 0;
	}
}
