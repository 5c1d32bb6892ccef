using UnityEngine;

/// <summary>
/// The 11 stages of the progress view, one for each tile value from 2 to 2048. A stage shows its
/// lock until the player reaches it.
/// </summary>
public class DragonProgressView : MonoBehaviour
{
	[SerializeField]
	GameObject[] m_stageLocks;

	public void Init()
	{
		foreach(GameObject stageLock in m_stageLocks)
			stageLock.SetActive(true);
	}

	public void UnlockAt(int level)
	{
		for (int i = 0; i < level; i++)
			m_stageLocks[i].SetActive(false);
	}
}
