using UnityEngine;

public class UpdateScene : MonoBehaviour
{
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Opens the store URL saved in PlayerPrefs, then quits so the update can be installed.
	/// </summary>
	public void butttonClick() {
		Application.OpenURL( PlayerPrefs.GetString("ANDROID_URL") );
		Application.Quit();
	}
}
