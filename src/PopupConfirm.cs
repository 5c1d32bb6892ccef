using System;
using UnityEngine;
using TMPro;

/// <summary>
/// A yes/no question. Yes runs the action it was shown with; both buttons close it.
/// </summary>
public class PopupConfirm : MonoBehaviour
{
	[SerializeField]
	TextMeshProUGUI m_textMessage;

	Action m_onYes;

	public void Show(string message, Action onYes)
	{
		m_textMessage.text = message;
		m_onYes = onYes;
		gameObject.SetActive(true);
	}

	public void OnYes_Clicked()
	{
		gameObject.SetActive(false);
		m_onYes();
	}

	public void OnNo_Clicked()
	{
		gameObject.SetActive(false);
	}
}
