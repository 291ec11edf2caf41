/*
 * Plays random songs from the songs array on an AudioSource it adds, with songPause seconds of
 * silence between them. Update advances one timer that measures either the playing song's length
 * or the pause. Each pick avoids the previous index when there is more than one song. MusicOn sets
 * the timer to songPause so that a song starts on the next frame.
 */
using UnityEngine;

public class MusicPlayer : MonoBehaviour {
	public float musicVolume;
	public float songPause;
	public AudioClip[] songs;
	public AudioClip song;
	public bool musicOn;

	private bool songPlaying;
	private int songIndex;
	private float songTime;
	private float songTimer;

	private AudioSource audioSource;

	public void Start () {
		audioSource = gameObject.AddComponent<AudioSource> ();
		Random.seed = (int) System.DateTime.Now.Ticks;
		songIndex = Mathf.FloorToInt (Random.value * songs.Length);
		MusicOn ();
	}
	
	public void Update () {
		if (musicOn) {
			songTimer += Time.deltaTime;
			
			if (songPlaying && songTimer >= song.length) {
				audioSource.Stop ();
				songPlaying = false;
				songTimer = 0.0f;
			}

			if (!songPlaying && songTimer >= songPause) {
				// Example: with 4 songs, ii falls in 0 to 2, and a repeat of the last index moves
				// on by one with wraparound; with one song, (0 + 1) % 1 is 0, so the same clip
				// repeats.
				int ii = Mathf.FloorToInt (Random.value * (songs.Length - 1));
				songIndex = ii == songIndex ? ((ii + 1) % songs.Length) : ii;
				song = songs [songIndex];
				if (song != null) {
					audioSource.PlayOneShot (song, musicVolume);
				}
				// A null clip plays nothing and restarts the pause timer.
				songPlaying = song != null;
				songTimer = 0.0f;
			}
		}
	}

	public void MusicOn () {
		musicOn = true;
		songPlaying = false;
		songTimer = songPause;
	}

	public void MusicOff () {
		audioSource.Stop ();
		musicOn = false;
		songPlaying = false;
	}
}
