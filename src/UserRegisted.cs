using UnityEngine;
using MiniJSON;

using System;

/// <summary>
/// Welcome screen shown after registration; it leads on to element selection.
/// </summary>
public class UserRegisted : MonoBehaviour {
  MUser userData;
  // Use this for initialization
  void Start () {
    userData = MUser.createLoadData();
    UILabel _l = GameObject.Find("NavThumMsg1").GetComponent(typeof(UILabel)) as UILabel;
    _l.text = String.Format("{0}様、\nこれからよろしく\nお願いしますね♪",userData.nickname);
  }
  
  // Update is called once per frame
  void Update () {
  }
  
  public void ClickOk() {
    Application.LoadLevel("ZokuseiSetting");    
  }
}
