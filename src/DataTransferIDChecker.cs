using UnityEngine;

public class DataTransferIDChecker : MonoBehaviour {
	
	public GameObject password;

	// Use this for initialization
	void Awake () {
		// The footer scene is loaded additively so it sits on top of this screen instead of
		// replacing it.
		Application.LoadLevelAdditive ("Footer");	
		Sound.Instance.startMainSound();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void Start(){
		// The label shows the saved nickname as the user ID; it is filled in Start, after the
		// footer load in Awake.
		MUser user = MUser.createLoadData ();
		UILabel label = password.GetComponent<UILabel> ();
		label.text = "お客様のユーザーＩＤは\n"+user.nickname+"\nです。";
	}
	
	public void ClickBackToMenu(){
		Application.LoadLevel("DataTransferMenu");
	}
}
