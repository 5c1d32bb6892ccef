/*
 * Plays looping music and one-shot effects; each Effect picks its clip by enum position in
 * m_effectClips. Awake stores the latest awoken instance in Instance, for other scripts to call.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
	public enum Effect
	{
		WIN,
		LOSE,
		SWEEP,
		NEW_NUMBER,
		SCORE
	}

	public static SoundManager Instance { get; private set; }

	[SerializeField]
	AudioSource m_musicSource, m_effectSource;
	/// <summary>
	/// One clip for each Effect, in its order.
	/// </summary>
	[SerializeField]
	AudioClip[] m_effectClips;

	void Awake()
	{
		Instance = this;
	}

	public void PlayMusic()
	{
		m_musicSource.Play();
	}

	public void StopMusic()
	{
		m_musicSource.Stop();
	}

	public void PlayEffect(Effect effect)
	{
		m_effectSource.PlayOneShot(m_effectClips[(int)effect]);
	}
}
