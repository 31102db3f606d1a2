using UnityEngine;

public class CommingSoon : MonoBehaviour {

	// Use this for initialization
	void Awake () {
	}
	
	void Start () {
	}

    // Update is called once per frame
    void Update() {
    }

    /// <summary>
    /// Returns to whichever scene name the caller stored in CommingSoonBack.
    /// </summary>
    public void Erase() {
        Application.LoadLevel(PlayerPrefs.GetString("CommingSoonBack"));
    }
}
