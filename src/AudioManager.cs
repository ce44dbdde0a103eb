/*
 * Plays effects as one-shots on effectSource and loops music on musicSource, each gated by the
 * player's settings; Awake stores the component in the static instance other scripts call through.
 */
using UnityEngine;

// Plays the game's sound effects and music through its two AudioSources, as the player's
// audio and music settings allow.
public class AudioManager : MonoBehaviour
{
	public static AudioManager instance;

	public AudioSource effectSource;
	public AudioSource musicSource;

	public AudioClip menuChange;
	public AudioClip gemDropped;
	public AudioClip gemSelect;
	public AudioClip gemUse;
	// One clip a selected box, rising as the word grows.
	public AudioClip[] boxSelect;
	public AudioClip boxSpawn;
	public AudioClip levelWin;
	public AudioClip levelFail;
	// One clip a word length, from two letters up.
	public AudioClip[] wordAccepted;
	public AudioClip wordRejected;
	public AudioClip multiplayerGameFound;
	public AudioClip intenseMusic;
	public AudioClip calmMusic;

	private void Awake()
	{
		instance = this;
	}

	public void PlayGemDropped() { Play( gemDropped ); }
	public void PlayGemSelect() { Play( gemSelect ); }
	public void PlayGemUse() { Play( gemUse ); }
	/// <summary>
	/// The first selected box uses clip 0; Pick clamps, so counts past the array's end repeat its
	/// last clip.
	/// </summary>
	public void PlayBoxSelect( int count ) { Play( Pick( boxSelect, count - 1 ) ); }
	public void PlayBoxSpawn() { Play( boxSpawn ); }
	public void PlayLevelWin() { Play( levelWin ); }
	public void PlayLevelFail() { Play( levelFail ); }
	/// <summary>
	/// Two letters map to clip 0; with five clips, a nine-letter word gives index 7, which is
	/// clamped to 4.
	/// </summary>
	public void PlayWordAccepted( int wordLength ) { Play( Pick( wordAccepted, wordLength - 2 ) ); }
	public void PlayWordRejected() { Play( wordRejected ); }
	public void PlayMultiplayerGameFound() { Play( multiplayerGameFound ); }
	public void PlayIntenseMusic() { PlayMusic( intenseMusic ); }
	public void PlayCalmMusic() { PlayMusic( calmMusic ); }

	private void Play( AudioClip clip )
	{
		if ( clip != null && effectSource != null && Player.audioEnabled )
		{
			effectSource.PlayOneShot( clip );
		}
	}

	private void PlayMusic( AudioClip clip )
	{
		// Returning here keeps a repeated request for the track already playing from restarting
		// it.
		if ( musicSource == null || ( musicSource.clip == clip && musicSource.isPlaying ) )
		{
			return;
		}
		musicSource.Stop();
		musicSource.clip = clip;
		musicSource.loop = true;
		// With music off, the clip is still stored and set to loop but stays stopped.
		if ( clip != null && Player.musicEnabled )
		{
			musicSource.Play();
		}
	}

	private static AudioClip Pick( AudioClip[] clips, int index )
	{
		// A null or empty array gives null, which Play ignores.
		if ( clips == null || clips.Length == 0 )
		{
			return null;
		}
		return clips[Mathf.Clamp( index, 0, clips.Length - 1 )];
	}
}
