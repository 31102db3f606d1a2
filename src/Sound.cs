/*
 * Keeps one persistent Sound object, created on first use of Instance and kept across scene loads,
 * that tracks one SoundParcel per track kind in its fields. Each start method stops every other
 * kind, then adds and plays its own only when none exists, so repeated calls leave the current
 * track running. The battle track is prepared by standbyBattleSound and started separately by
 * startBattleSound, and file paths come from the PlayerPrefs keys MSoundImage1 to MSoundImage5.
 */
using System.Collections;
using UnityEngine;

public class Sound : MonoBehaviour {

	private static Sound instance;
	private SoundParcel mainAudio;
	private SoundParcel questAudio;
	private SoundParcel bossAudio;
	private SoundParcel eventAudio;
	private SoundParcel battleAudio;
	
	public static Sound Instance {
		get {
			if (instance == null) {
				GameObject go = new GameObject("Sound");
				instance = go.AddComponent<Sound>();
				// DontDestroyOnLoad keeps the object alive when LoadLevel replaces a scene, so
				// each scene's call to startMainSound finds mainAudio set and does not restart the
				// track.
				DontDestroyOnLoad(instance);
			}
			return instance;
		}
	}
	
	public void startQuestSound() {
		destroyAudio(ref mainAudio);
		destroyAudio(ref bossAudio);
		destroyAudio(ref eventAudio);
		destroyAudio(ref battleAudio);
		if (questAudio ==  null) {
			questAudio = gameObject.AddComponent<SoundParcel>();
			questAudio.Standby("file://" + PlayerPrefs.GetString("MSoundImage2"));
			questAudio.Play();
		}
	}
	
	public void startMainSound() {
		destroyAudio(ref questAudio);
		destroyAudio(ref bossAudio);
		destroyAudio(ref eventAudio);
		destroyAudio(ref battleAudio);
		if (mainAudio ==  null) {
			mainAudio = gameObject.AddComponent<SoundParcel>();
			mainAudio.Standby("file://" + PlayerPrefs.GetString("MSoundImage1"));
			mainAudio.Play();
		}
	}
	
	public void startBossSound() {
		destroyAudio(ref questAudio);
		destroyAudio(ref mainAudio);
		destroyAudio(ref eventAudio);
		destroyAudio(ref battleAudio);
		if (bossAudio == null) {
			bossAudio = gameObject.AddComponent<SoundParcel>();
			bossAudio.Standby("file://" + PlayerPrefs.GetString("MSoundImage3"));
			bossAudio.Play();
		}
	}
	
	public void startEventSound() {
		destroyAudio(ref questAudio);
		destroyAudio(ref mainAudio);
		destroyAudio(ref bossAudio);
		destroyAudio(ref battleAudio);
		if (eventAudio == null) {
			eventAudio = gameObject.AddComponent<SoundParcel>();
			eventAudio.Standby("file://" + PlayerPrefs.GetString("MSoundImage4"));
			eventAudio.Play();
		}
	}
	
	public void standbyBattleSound() {
		if (battleAudio == null) {
			battleAudio = gameObject.AddComponent<SoundParcel>();
			battleAudio.Standby("file://" + PlayerPrefs.GetString("MSoundImage5"));
		}
	}
	
	public void startBattleSound() {
		destroyAudio(ref questAudio);
		destroyAudio(ref mainAudio);
		destroyAudio(ref bossAudio);
		destroyAudio(ref eventAudio);
		// Nothing plays unless standbyBattleSound ran earlier; the other kinds are stopped either
		// way.
		if (battleAudio != null) {
			battleAudio.Play();
		}
	}
	
	public void stopSound() {
		destroyAudio(ref questAudio);
		destroyAudio(ref mainAudio);
		destroyAudio(ref bossAudio);
		destroyAudio(ref eventAudio);
		destroyAudio(ref battleAudio);
	}
	
	/// <summary>
	/// Stops the other kinds but keeps a prepared battle track for startBattleSound.
	/// </summary>
	public void stopSoundIgnoreBattle() {
		destroyAudio(ref questAudio);
		destroyAudio(ref mainAudio);
		destroyAudio(ref bossAudio);
		destroyAudio(ref eventAudio);
	}

	/// <summary>
	/// Only the main track is toggled: SoundOff equal to 1 pauses it, and any other value plays it.
	/// </summary>
	public void changeSound() {
		if(PlayerPrefs.GetInt("SoundOff") != 1) {
			mainAudio.Play ();
		} else {
			mainAudio.Pause ();
		}
	}
	
	/// <summary>
	/// Stops the parcel and clears the caller's field through ref so the next start call creates a
	/// new one; the stopped component stays on the object.
	/// </summary>
	private void destroyAudio(ref SoundParcel audio) {
		if (audio != null) {
			audio.Stop();
			audio = null;
		}
	}
	
	private IEnumerator waitSecond() {
		yield return new WaitForSeconds(0.5f);
	}
	
	private IEnumerator waitPlay( AudioSource audio){
		yield return new WaitForSeconds(0.2f);
		audio.Play();
	}
	
	private IEnumerator Fadeout (AudioSource audio)
	{
		float currentTime = 0;
		float waitTime = 0.005f;
		float firstVol = audio.volume;
		
		while (0.04f > currentTime) {
			currentTime += Time.fixedDeltaTime;
			if (audio != null) {
				// Volume falls linearly from its starting value to zero over 0.04 seconds of
				// accumulated fixed time steps.
				audio.volume = Mathf.Clamp01 (firstVol * (0.04f - currentTime)/ 0.04f);
			}
			yield return new WaitForSeconds(waitTime);
		}
		Destroy(audio);
		audio = null;
	}
}
