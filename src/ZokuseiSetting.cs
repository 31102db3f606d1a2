/*
 * Keeps the attribute choice as the name of a static GameObject kept across scene loads. Awake
 * destroys any earlier holder before Start creates a new one. Each Select method sets the name and
 * opens confirmation.
 */
using UnityEngine;

using MiniJSON;


public class ZokuseiSetting : MonoBehaviour {
  public static GameObject zokuseiKeep;
  
  void Awake() {
  	Destroy(zokuseiKeep);
  }
  
  // Use this for initialization
  void Start () {
    zokuseiKeep = new GameObject();
    DontDestroyOnLoad(zokuseiKeep);
  }
  
  // Update is called once per frame
  void Update () {
  }
  
  public void SelectBySetsu() {
    zokuseiKeep.name = "setsu";
    Application.LoadLevel("ZokuseiConform");  
  }
  
  public void SelectByGetsu() {
    zokuseiKeep.name = "getsu";
    Application.LoadLevel("ZokuseiConform");  
  }
  
  public void SelectByKa() {
    zokuseiKeep.name = "ka";
    Application.LoadLevel("ZokuseiConform");  
  }
  
}
