using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class Information : MonoBehaviour {

	void Awake () {
		Application.LoadLevelAdditive("Footer");
		Sound.Instance.startMainSound();
		ConnectDialog.Instance.ShowDialog();
		// The connect dialog shown here is closed only in ImplOnGotInformationList.
		HttpApi.Instance.getInformationList(ImplOnGotInformationList);
	}

	/// <summary>
	/// お知らせ一覧表示
	/// </summary>
	private void ImplOnGotInformationList(string text) {
		ConnectDialog.Instance.CloseDialog();
		// The dialog is already closed, so text that is not a JSON object simply leaves the list
		// empty.
		var results = Json.Deserialize(text) as Dictionary<string, object>;
		if(results != null) {
			GameObject go = GameObject.Find("ScrollView");
			// A missing "data" key throws. Each row needs an MInformation holding created, title
			// and contents as strings.
			foreach(IDictionary row in (IList)results["data"]) {
				IDictionary mInformation = (IDictionary)row["MInformation"];
				GameObject node = NGUITools.AddChild(go, Resources.Load<GameObject>("Images/Information/InformationNode"));
				node.transform.Find("date").GetComponent<UILabel>().text = (string)mInformation["created"];
				node.transform.Find("title").GetComponent<UILabel>().text = (string)mInformation["title"];
				node.transform.Find("contents").GetComponent<UILabel>().text = (string)mInformation["contents"];
			}
			// Nodes added above keep their default position until the grid lays them out.
			go.GetComponent<UIGrid>().Reposition();
		}
	}

	public void ClickBackToOther() {
		Application.LoadLevel("Other");
	}
}
