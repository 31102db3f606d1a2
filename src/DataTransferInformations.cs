/*
 * Serves as the data-transfer menu screen. On wake it loads the Footer scene additively and starts
 * the main sound. Each public click handler then replaces the current scene with one fixed target
 * scene.
 */
using UnityEngine;

public class DataTransferInformations : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		Application.LoadLevelAdditive ("Footer");	
		Sound.Instance.startMainSound();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void Start(){
	}
	
	public void ClickInformation(){
		Application.LoadLevel("DataTransferInformation");
	}
	
	public void ClickIDChecker(){
		Application.LoadLevel("DataTransferIDChecker");
	}
	
	public void ClickPasswordChecker(){
		Application.LoadLevel("DataTransferPasswordChecker");
	}
	
	public void ClickBackToMenu(){
		Application.LoadLevel("DataTransferMenu");
	}
	
	public void ClickBackToOther(){
		Application.LoadLevel("Other");
	}
}
