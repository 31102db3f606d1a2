using UnityEngine;

/// <summary>
/// First-launch title; the start button goes to registration.
/// </summary>
public class FirstTimeTop : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void ClickStart () {
		Application.LoadLevel("UserRegist");
	}

}
