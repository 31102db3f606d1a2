/*
 * A menu scene that, on wake, adds the shared Footer scene on top, switches the persistent Sound
 * object to the main track and fills the status labels from PlayerPrefs; each public click handler
 * replaces the current scene with one named screen.
 */
using UnityEngine;

public class Other : MonoBehaviour {

	void Awake () {
		Application.LoadLevelAdditive("Footer");
		Sound.Instance.startMainSound();
		userInfoSet();
	}

	void Start () {

	}

	void Update () {

	}

	public void informationClick() {
		Application.LoadLevel("Information");
	}

	public void cardClick() {
		Application.LoadLevel("CardLibrary");
	}

	public void hikitugiClick() {
		Application.LoadLevel("DataTransferMenu");
	}

	public void optionClick() {
		Application.LoadLevel("Option");
	}

	public void riyoukiyakuClick() {
		Application.LoadLevel("Riyoukiyaku");
	}

	public void sikinClick() {
		Application.LoadLevel("AboutSikin");
	}

	public void tokuteishouClick() {
		Application.LoadLevel("TokuteiShoutorihiki");
	}

	/// <summary>
	/// Each label is found by object name and shows the stored string as is; hp joins NOW_HP and
	/// muser_hp, so 35 and 50 display as "35 / 50".
	/// </summary>
	private void userInfoSet(){
		GameObject.Find("Level").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_level");
		GameObject.Find("coin").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_coin");
		GameObject.Find("attack").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_a_cost");
		GameObject.Find("defence").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_d_cost");
		GameObject.Find("hp").GetComponent<UILabel>().text = PlayerPrefs.GetString("NOW_HP") + " / " + PlayerPrefs.GetString("muser_hp");
		GameObject.Find("kaifuku").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_tousei_count");
	}
}
