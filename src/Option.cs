/*
 * Options screen for the sound setting. Awake selects the toggle that matches the saved SoundOff
 * value, and soundOff writes 1 or 0 back before asking Sound to apply it.
 */
using UnityEngine;

public class Option : MonoBehaviour {

	// Use this for initialization
	
	void Awake () {
        Application.LoadLevelAdditive("Footer");

		Sound.Instance.startMainSound();
		
		// GetInt returns 0 when SoundOff was never saved, so the On toggle starts selected.
		int sound = PlayerPrefs.GetInt("SoundOff");
		if(sound == 1){
			GameObject.Find("ToggleOff").GetComponent<UIToggle>().value = true;
		}else{
			GameObject.Find("ToggleOn").GetComponent<UIToggle>().value = true;
		}
		
}

	void Start() {

	}

	void Update() {

	}
	
	public void soundOff() {
		
		if(GameObject.Find("ToggleOff").GetComponent<UIToggle>().value){
			PlayerPrefs.SetInt("SoundOff", 1);
		}else{
			PlayerPrefs.SetInt("SoundOff", 0);
		}

		Sound.Instance.changeSound();
	}
	
	
	
    public void ClickBackToOther() {
		Application.LoadLevel("Other");
    }
}
