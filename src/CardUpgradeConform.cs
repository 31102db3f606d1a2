/*
 * Shows the upgrade confirmation screen. It displays the base card from CardBox.keepCardNode with
 * its current level and exp, up to five material thumbnails from CardUpgrade.keepCardUpgrade, and
 * a server preview of the resulting level and exp. ClickUpgrade sends the real upgrade.
 * ImplOnUpgrade then writes the new values back into the shared node, stores the result code and
 * loads the animation scene. The instance survives scene loads and stays reachable through
 * keepCardUpgradeConform.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CardUpgradeConform : MonoBehaviour {
    public int result;
    public static CardUpgradeConform keepCardUpgradeConform;
    private List<GameObject> materials;

    void Awake() {
        Application.LoadLevelAdditive("Footer");
        Sound.Instance.startMainSound();
        materials = new List<GameObject>();
    }

	// Use this for initialization
	void Start () {
        if(CardBox.keepCardNode != null) {
            CardNode card = CardBox.keepCardNode;
            UI2DSprite charaImg = GameObject.Find("UpgradeCharaImg").GetComponent<UI2DSprite>();
            charaImg.sprite2D = CardData.getSprite(card.mCardId);
            GameObject.Find("nowLevel").GetComponent<UILabel>().text = card.level;
            GameObject.Find("nowExp").GetComponent<UILabel>().text = card.exp;

            if(CardUpgrade.keepCardUpgrade != null) {
                CardUpgrade cardUpgrade = CardUpgrade.keepCardUpgrade.GetComponent<CardUpgrade>();
                if(cardUpgrade != null) {
                    // Slots are numbered from 1 and read selectItems[i - 1]. With three materials,
                    // slots 1 to 3 are filled and the loop stops at i = 4; with more than five,
                    // only the first five are shown.
                    for(int i = 1; i <= 5; i++) {
                        if(cardUpgrade.selectItems.Count < i) { break; }
                        GameObject obj = GameObject.Find("UpgradeMaterial" + i);
                        UI2DSprite sprite = obj.GetComponent<UI2DSprite>();
                        sprite.sprite2D = CardData.getThumbSprite(cardUpgrade.selectItems[i - 1].mCardId);
                        materials.Add(obj);
                    }
                }
                ConnectDialog.Instance.ShowDialog();
                // The preview request sends the same selected materials that ClickUpgrade sends
                // later. afterUpgradeCheck fills afterLevel and afterExp from its reply.
                HttpApi.Instance.beforeUpgradeUserCard(new HttpApi.connectCallback(afterUpgradeCheck), card.tUserCardId, cardUpgrade.selectItems);
            }
            
            DontDestroyOnLoad(this);
            keepCardUpgradeConform = this;
        }
	}
	
	// Update is called once per frame
	void Update () {
	}

    public void ClickUpgrade() {
        CardNode card = CardBox.keepCardNode;
        CardUpgrade cardUpgrade = CardUpgrade.keepCardUpgrade.GetComponent<CardUpgrade>();

        HttpApi.Instance.UpgradeUserCard(new HttpApi.connectCallback(ImplOnUpgrade), card.tUserCardId, cardUpgrade.selectItems);
    }

    public void ClickBack() {
        Application.LoadLevel("CardUpgrade");
    }

    public void ImplOnUpgrade(string text) {
        Dictionary<string, object> maps = MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;
        if(maps == null) {
            return;
        }

        IDictionary obj = maps["data"] as IDictionary;

        if(obj != null) {
            IDictionary tUserCard = obj["TUserCard"] as IDictionary;
            CardNode card = CardBox.keepCardNode;
            card.level = tUserCard["level"].ToString();
            card.exp = tUserCard["exp"].ToString();
            // MiniJSON returns integers as long, so the value is unboxed as long before being
            // narrowed to int.
            this.result = (int)(long)obj["Result"];
            if((bool)obj["DeckCheckResult"]) {
                PlayerPrefs.SetInt("DeckDeleteAlert", 1);
            }
            Application.LoadLevel("CardUpgradeAnimation");
        } else {
            // When data is not an object, a dialog reports the failure and its callback does
            // nothing, leaving the user on this screen.
            DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
            DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。\nもう一度お試しください。",
            delegate(bool result) {
                return;
            });
        }
    }

    public void afterUpgradeCheck(string text) {
        // The dialog opened in Start is closed before parsing, so a bad reply still dismisses it.
        ConnectDialog.Instance.CloseDialog();
        Dictionary<string, object> maps = MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;
        if(maps == null) {
            return;
        }

        IDictionary obj = maps["data"] as IDictionary;

        if(obj != null) {
            IDictionary tUserCard = obj["TUserCard"] as IDictionary;
            GameObject.Find("afterLevel").GetComponent<UILabel>().text = tUserCard["level"].ToString();
            GameObject.Find("afterExp").GetComponent<UILabel>().text = tUserCard["exp"].ToString();
        }
    }
}
