/*
 * Confirms an evolution by showing the base card from CardBox.keepCardNode and up to five material
 * thumbnails from the kept CardEvolution selection. ClickEvolution sends both to HttpApi, and
 * ImplOnEvolution writes the returned card into newCardItem, starts its download, and opens the
 * animation scene or shows an error.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using System;

public class CardEvolutionConform : MonoBehaviour {
	private List<GameObject> materials;

	void Awake(){
		Application.LoadLevelAdditive ("Footer");
		/*音*/
		Sound.Instance.startMainSound();
		materials = new List<GameObject> ();
	}

	void Start () {
		// Without a base card in the holder, nothing is shown; the materials are only filled in
		// when the kept evolution object and its component both exist.
		if (CardBox.keepCardNode != null) {
			// 選択した進化元カード
			CardNode selectItem = CardBox.keepCardNode;
			UI2DSprite evolutionThumb = GameObject.Find ("EvolutionCharaImg").GetComponent<UI2DSprite>();
			evolutionThumb.sprite2D = CardData.getSprite( selectItem.mCardId );

			// 進化素材
			if (CardEvolution.keepCardEvolution != null) {
				var cu = CardEvolution.keepCardEvolution.GetComponent<CardEvolution>();
				if(cu != null){
					// Materials fill EvolutionMaterial1 upward in selection order, stopping at the
					// selection count or at five, whichever comes first.
					for (int i = 1; i <= 5; i++) {
						if(cu.selectItems.Count < i) break;
						GameObject obj = GameObject.Find ("EvolutionMaterial" + i); 
						UI2DSprite evolutionMaterialThumb = obj.GetComponent<UI2DSprite>();
						evolutionMaterialThumb.sprite2D = CardData.getThumbSprite( cu.selectItems [i - 1].mCardId );
						materials.Add (obj);
					}
				}
			}
		}
	}

	void Update () {
	
	}

	/// <summary>
	/// 進化ボタン押下時
	/// </summary>
	public void ClickEvolution(){
		CardNode selectItem = CardBox.keepCardNode;
		CardEvolution cu = CardEvolution.keepCardEvolution.GetComponent<CardEvolution>();
		// The selected items are passed to the request as they are, and the reply is handled in
		// ImplOnEvolution.
		HttpApi.Instance.EvolutionUserCard (new HttpApi.connectCallback(ImplOnEvolution), selectItem.tUserCardId, cu.selectItems);
	}

	/// <summary>
	/// 戻るボタン押下時
	/// </summary>
	public void ClickBack() {
		Application.LoadLevel ("CardEvolution");
	}

	public void ImplOnEvolution(string text){
		Debug.Log (text);
		Dictionary<string, object> json;
		json = Json.Deserialize (text) as Dictionary<string, object>;
		// If the reply does not parse to a dictionary, nothing happens and the scene stays as it
		// is. If "data" is present, the result is stored and the animation scene loads; if not, an
		// error dialog is shown.
		if(json != null){
			IDictionary data = json["data"] as IDictionary;
			if(data != null){
				IDictionary userCard = (IDictionary)data["TUserCard"];		//User進化後カード
				IDictionary mCard = (IDictionary)data["MCard"];				//Mカード

				var cu = CardEvolution.keepCardEvolution.GetComponent<CardEvolution>();
				// newCardItem is filled in place and then read by the animation scene, which
				// destroys the kept object when it finishes.
				var item = cu.newCardItem;
				item.tUserCardId = "" + userCard["id"];
				item.mCardId = "" + mCard["id"];
				item.cardName = "" + mCard["name"];
				item.image = "" + mCard["image"];
				item.zokusei = "" + mCard["zokusei"];
				item.level = "" + userCard["level"];
				item.shinka = "" + mCard["shinka"];
				item.attackArts = "" + mCard["a_hissatu"];
				item.defenceArts = "" + mCard["d_hissatu"];
				item.attack = "" + userCard["attack"];
				item.defence = "" + userCard["defence"];
				item.attackCost = "" + userCard["a_cost"];
				item.defenceCost = "" + userCard["d_cost"];
				item.comment = "" + mCard["comment"];
				item.mCharaCardId = "" + mCard["char_id"];
				item.shinka = "" + mCard["shinka"];
				item.isLeader = userCard["is_leader"].ToString()=="1";
				item.isFavorite = userCard["is_favorite"].ToString()=="1";
				CardDownload cardDownload = GameObject.Find ("CardDownload").GetComponent<CardDownload>(); //カードダウンロードスクリプトを取得
				cardDownload.downloadCard (item.mCardId, item.image);

	
				//削除してよいデッキがある場合はtrueで返ってくるのでフラグを立てたい
				if((bool)data["DeckCheckResult"]){
					PlayerPrefs.SetInt ("DeckDeleteAlert", 1);
				}
				//アニメーションへ遷移
				Application.LoadLevel ("CardEvolutionAnimation");
			}else{
				// A server error message sends the user back to the evolution scene with the
				// message shown in a dialog; without one, a generic failure dialog appears here.
				var errorMessage = json["error"] as String;
				if(errorMessage != null){
					Application.LoadLevel ("CardEvolution");
					DialogManager.Instance.SetLabel( "Yes","No","閉じる" );
					DialogManager.Instance.ShowSubmitDialog( errorMessage, ( bool result ) => {
					});
				}else{
					DialogManager.Instance.SetLabel( "Yes","No","閉じる" );
					DialogManager.Instance.ShowSubmitDialog( "処理に失敗しました。\nもう一度お試しください。", ( bool result ) => {
					});
				}
			}
		}
	}
}
