/*
 * Shows the user's transfer password. Awake loads the Footer scene additively and starts the main
 * sound. Start loads the saved user and writes its hikitugi value into the password label.
 */
using UnityEngine;

public class DataTransferPasswordChecker : MonoBehaviour {
	
	public GameObject password;

	// Use this for initialization
	void Awake () {
		Application.LoadLevelAdditive ("Footer");	
		Sound.Instance.startMainSound();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void Start(){
		MUser muser = MUser.createLoadData ();
		UILabel label = password.GetComponent<UILabel> ();
		label.text = "お客様のパスワードは\n"+muser.hikitugi+"\nです。\n\n※パスワードは絶対に第三者に教えたり公開しないでください。\nお客様のゲームデータが他人に利用されてしまうことがありますので十分ご注意ください。";	
	}

	public void ClickBackToMenu(){
		Application.LoadLevel("DataTransferMenu");
	}
}
