using UnityEngine;

public class MusicPlayer : MonoBehaviour {

	static MusicPlayer instance = null;

	// Use this for initialization
	void Start () {
		// Only one persistent player is kept; later copies remove themselves.
		if(instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;
		// Keeps the music running across scene loads.
		GameObject.DontDestroyOnLoad(transform.gameObject);
		AudioSource music = GetComponent<AudioSource>();
		
		// Already playing music is left alone so the track does not restart.
		if(music != null &&  music.isPlaying == false)
		{
			music.Play();
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
