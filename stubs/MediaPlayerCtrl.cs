// Stand-in for MediaPlayerCtrl, a video player plug-in (a device): it keeps the file name and logs
// what plays.
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
	public string m_strFileName;

	public void Play()
	{
		Debug.Log("[video] play " + m_strFileName);
	}

	public void Stop()
	{
		Debug.Log("[video] stop " + m_strFileName);
	}
}
