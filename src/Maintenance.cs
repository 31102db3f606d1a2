/*
 * A public click handler opens a fixed external page, then quits the application.
 */
using UnityEngine;

public class Maintenance : MonoBehaviour {
    void Start()
    {
    }
    void Update()
    {
        
    }
    public void butttonClick()
    {
        Application.OpenURL("https://social.example/official_account");
		Application.Quit();
    }
}
