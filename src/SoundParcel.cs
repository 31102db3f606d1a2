/*
 * Plays one looping audio clip on its own AudioSource and fades it out. Standby must run first: it
 * creates the AudioSource, loads the clip from the given path and keeps the GameObject across
 * scene loads. Play then starts it after a 0.2 second delay unless sound is off, and Stop starts a
 * fade that Update carries out before destroying the AudioSource and this component.
 */
using UnityEngine;
using System;
using System.Collections;

public class SoundParcel : MonoBehaviour {

	private AudioSource currentAudio;

	// フェードアウト用のフラグ
	private bool isFadeOut;

	// フェード処理用の計測時間
	private double FadeDeltaTime = 0;

	// フェード時間
	private double FadeOutSeconds = 1;


	// Use this for initialization
	void Start ()
	{
	}//Start

	// Update is called once per frame
	void Update ()
	{
		if(isFadeOut == true && currentAudio != null)
		{
			//１秒かけてフェードアウト
			FadeDeltaTime += Time.deltaTime;
			// Linear fade from 0.5 down to 0 over FadeOutSeconds. With 1 second, 0.25 s elapsed
			// gives (1 − 0.25) × 0.5 = 0.375.
			currentAudio.volume = (float)(1 - FadeDeltaTime / FadeOutSeconds) * 0.5f;
			if (FadeDeltaTime >= FadeOutSeconds)
			{
				isFadeOut = false;
				FadeDeltaTime = FadeOutSeconds;
				UnityEngine.Object.Destroy (currentAudio);
				UnityEngine.Object.Destroy (this);
			}
		}
	}//Update


	public AudioSource Standby(string file){
		currentAudio = gameObject.AddComponent<AudioSource>();
		WWW www = new WWW(file);
		while (!www.isDone) {
			StartCoroutine (_wait ());
		}
		AudioClip sound = www.audioClip;
		
		currentAudio.clip = sound;
		currentAudio.rolloffMode = AudioRolloffMode.Linear;
		currentAudio.volume = 0.5f;
		currentAudio.loop = true;
		DontDestroyOnLoad (this);
		return currentAudio;
	}

	public void Play(){
		// A stored SoundOff of 1 mutes; a missing key reads as 0, so the clip plays.
		if( PlayerPrefs.GetInt("SoundOff") != 1 ){
			StartCoroutine (_play());
		}
	}

	private IEnumerator _wait(){
		yield return new WaitForSeconds (0.5f);
	}
	
	private IEnumerator _play(){
		yield return new WaitForSeconds (0.2f);
		currentAudio.Play ();
	}
	
	public void Pause(){
		currentAudio.Stop ();
	}
	
	public void Stop(){
		isFadeOut = true;
	}

}
