/*
 * A static text scene that adds the Footer, plays the main track and returns to the Other scene
 * from its back button.
 */
using UnityEngine;


public class Riyoukiyaku : MonoBehaviour {

	void Awake()
	{
		Application.LoadLevelAdditive("Footer");
		Sound.Instance.startMainSound();
		
	}
	
	void Start () {
		
	}
	
	void Update () {}

	public void ClickBackToOther() {
		Application.LoadLevel("Other");
	}

}
