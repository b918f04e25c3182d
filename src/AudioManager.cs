using System;
using UnityEngine;

using System.Collections;            // Access Lists.
using System.Collections.Generic;    // Access for Generic Collection Interfaces

  
[Serializable]
public class AudioPlayOnce
{
	public AudioClip theClip;
	public float delayBeforeStart;
	
	public void Setup(AudioClip newClip, float newDelay)
	{
		theClip = newClip;
		delayBeforeStart = newDelay;		
	}
}

/// <summary>
/// DoUpdate must be called every frame. It advances delayed sounds and moves to the next game track
/// when one ends.
/// </summary>
public class AudioManager : MonoBehaviour {
	
	public AudioSource audioSourceDefault;
	public AudioSource audioSourceMusic;
	public AudioSource audioEndGameCountdownSource;
	public AudioClip mainMenuMusic;
	public AudioClip[] audioGameMusic;
	public float volumeMainMenuMusic = 0.7f;
	public float volumeGameMusic = 1f;

	[HideInInspector]
	public List<AudioPlayOnce> delayedSounds = new List<AudioPlayOnce>();
	private List<AudioPlayOnce> deletedList = new List<AudioPlayOnce>();
	[HideInInspector]
	public bool isMusicEnabled = true;
	[HideInInspector]
	public bool isAudioEnabled = true;
	private bool isGameMusicPlaying = false;
	private int audioGameIndex = -1;

	public void DoUpdate(float deltaTime)
	{
		// Due sounds are collected first and removed afterwards, because removing items during the
		// index loop would skip the next entry.
		deletedList.Clear();
				
		// count down, fire off the sounds if they're ready
		for(int i = 0; i < delayedSounds.Count; i++)
		{
			delayedSounds[i].delayBeforeStart -= deltaTime;
			
			if(delayedSounds[i].delayBeforeStart <= 0f)
			{
                // Sounds that come due while audio is off are dropped rather than kept until audio
                // returns.
                if (isAudioEnabled == true)
				{
					audioSourceDefault.PlayOneShot(delayedSounds[i].theClip);
				}
				
				deletedList.Add(delayedSounds[i]); // no longer needed
			}
		}
		
		// need to do this because you may not delete while parsing through a list
		for(int i = 0; i < deletedList.Count; i++)
		{
			delayedSounds.Remove(deletedList[i]);
		}
		
		deletedList.Clear();
		
		// also trigger new music, if needed
		if(audioSourceMusic.isPlaying == false)
		{
			// Game tracks do not loop, so when the source stops, the next track starts. The main
			// menu music loops and never triggers this.
			if(isGameMusicPlaying && isMusicEnabled)
			{
				PlayNextGameMusic();
			}
		}
	}

	public void TurnAudioOff()
	{
		isAudioEnabled = false;
	}
	
	public void TurnAudioOn()
	{
		isAudioEnabled = true;
	}

	/// <summary>
	/// Music only stops. The loop flag stays set, so DoUpdate restarts game music once music is
	/// enabled again.
	/// </summary>
	public void TurnMusicOff()
	{
		isMusicEnabled = false;

		if(audioSourceMusic.isPlaying)
		{
			audioSourceMusic.Stop();
		}
	}
	
	public void TurnMusicOn()
	{
		isMusicEnabled = true;
	}

	public void PlayOneShot(AudioClip theClip)
	{
		if(theClip != null)
		{
			if(isAudioEnabled == true)
			{
				audioSourceDefault.PlayOneShot(theClip);
			}
		}
	}
	
	/// <summary>
	/// Sounds requested while audio is off are never queued.
	/// </summary>
	public void PlayOneShotDelayed(AudioClip theClip, float theDelay)
	{
		if(theClip != null)
		{
			if(isAudioEnabled == true)
			{
				AudioPlayOnce newAudio = new AudioPlayOnce();
				newAudio.Setup(theClip, theDelay);
				
				delayedSounds.Add(newAudio); // doing oneshots mean we have to save the timing
			}
		}
	}
	
	public void PlayMainMenuMusic()
	{
		// Clearing the flag keeps DoUpdate from replacing the menu music with a game track.
		isGameMusicPlaying = false; // cancel the loop
		
		if(mainMenuMusic != null && audioSourceMusic.clip != mainMenuMusic)
		{
			if(audioSourceMusic.isPlaying)
			{
				audioSourceMusic.Stop();
			}
			
			audioSourceMusic.clip = mainMenuMusic;
			audioSourceMusic.loop = true;
			audioSourceMusic.volume = volumeMainMenuMusic;
			
			if(isMusicEnabled)
			{
				audioSourceMusic.PlayDelayed(1f);
			}
		}
	}
	
	public void PlayNextGameMusic()
	{
		// loop back to 0
		audioGameIndex = (audioGameIndex + 1) % audioGameMusic.Length;
		AudioClip theClip = audioGameMusic[audioGameIndex];
		isGameMusicPlaying = true; // handles the loop
		
		// If the chosen track is already the current clip it is restarted only once it has stopped.
		if(theClip != null && (audioSourceMusic.clip != theClip || !audioSourceMusic.isPlaying))
		{
			if(audioSourceMusic.isPlaying)
			{
				audioSourceMusic.Stop();
			}
			
			audioSourceMusic.clip = theClip;
			audioSourceMusic.loop = false; // we handle this via audioGameIndex, so we know which music to play when it turns out
			audioSourceMusic.volume = volumeGameMusic;

			if(isMusicEnabled)
			{
				audioSourceMusic.PlayDelayed(1f);
			}
		}
	}
	
	// I had to break out the case where they are the same (clock sounds before answer is found)
	public void StartEndGameClockTicking(float anticipatedCountdownDuration)
	{
		// we want to synchronize endgame clock with min timer
		if(audioEndGameCountdownSource != null && audioEndGameCountdownSource.clip != null)
		{
			// Ends the clip exactly when the countdown ends. Example: 10 s left and a 4 s clip
			// starts after 6 s, while 3 s left starts 1 s into the clip.
			if(anticipatedCountdownDuration >= audioEndGameCountdownSource.clip.length)
			{
				audioEndGameCountdownSource.time = 0f; // start at beginning
				audioEndGameCountdownSource.PlayDelayed(anticipatedCountdownDuration - audioEndGameCountdownSource.clip.length);
			}
			else
			{
				//  skip the first part
				audioEndGameCountdownSource.time = audioEndGameCountdownSource.clip.length - anticipatedCountdownDuration;
				audioEndGameCountdownSource.Play();
			}
		}
	}
	
	public void StopEndGameClockTicking()
	{
		if(audioEndGameCountdownSource != null)
		{
			audioEndGameCountdownSource.Stop();
		}
	}

	// required call on initial load so we can establish pref values
	public void Initialize()
	{
	}

	// should be called right before the very first UI menu change, after Initialize
	public void LoadPrefsAndReconfigure()
	{
		isAudioEnabled = Gardavio.PlayerPrefsFast.GetBool(GardavioUtils.PLAYER_PREF_AUDIO_ENABLED, isAudioEnabled);
		isMusicEnabled = Gardavio.PlayerPrefsFast.GetBool(GardavioUtils.PLAYER_PREF_MUSIC_ENABLED, isMusicEnabled);
		// The saved index is the last track played, so playback resumes with the next one.
		audioGameIndex = Gardavio.PlayerPrefsFast.GetInt(GardavioUtils.PLAYER_PREF_MUSIC_INDEX, audioGameIndex);
	}

	public void SavePlayerPrefs()
	{
		Gardavio.PlayerPrefsFast.SetBool(GardavioUtils.PLAYER_PREF_AUDIO_ENABLED, isAudioEnabled);
		Gardavio.PlayerPrefsFast.SetBool(GardavioUtils.PLAYER_PREF_MUSIC_ENABLED, isMusicEnabled);
		Gardavio.PlayerPrefsFast.SetInt(GardavioUtils.PLAYER_PREF_MUSIC_INDEX, audioGameIndex);
	}
}
