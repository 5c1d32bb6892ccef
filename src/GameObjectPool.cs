using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out copies of one prefab. The free ones are those left inactive.
/// </summary>
public class GameObjectPool : MonoBehaviour
{
	[SerializeField]
	GameObject m_prefab;

	List<GameObject> m_objects = new List<GameObject>();

	public T New<T>() where T : Component
	{
		GameObject res = m_objects.Find(obj => !obj.activeSelf);
		if(res == null)
		{
			res = Instantiate(m_prefab, transform);
			m_objects.Add(res);
		}
		res.SetActive(true);
		return res.GetComponent<T>();
	}

	/// <summary>
	/// Deactivates every object and takes it back under the pool, so that no board cell still
	/// counts it as a child.
	/// </summary>
	public void ClearAll()
	{
		foreach(GameObject obj in m_objects)
		{
			obj.SetActive(false);
			obj.transform.SetParent(transform);
		}
	}
}
