/*
 * Sells the card held in CardBox.keepCardNode for coins. Start fills the card labels and asks the
 * server for the sale price through DisposeCheck. ImplOnDisposeCheck adds that price to the
 * locally saved coin count, keeps the total in updateCoin and shows the info panel. The info,
 * confirm and success panels are switched through MaskView so that one shows at a time. Confirming
 * sends DisposeUserCard with updateCoin, and ImplOnDisposed saves the new total locally before
 * showing the success panel. Both exits destroy the held CardNode and return to the scene stored
 * in CardDisposeBackScene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class CardDispose : MonoBehaviour {
    private GameObject scrollView;
    private GameObject disposeView;
    private GameObject successView;

    /// <summary>
    /// Coin total after the sale. ImplOnDisposeCheck sets it; it is later sent to the server and
    /// saved locally. It stays 0 if the price check never succeeds.
    /// </summary>
    private int updateCoin;

	void Awake () {
         //フッター起動
        Application.LoadLevelAdditive("Footer");

        Sound.Instance.startMainSound();
    }

    //初期化用
	void Start () {
        // The panel lookups and the price request only happen when a card is held.
        if (CardBox.keepCardNode != null) {
            //レベル検知
            GameObject.Find("Level").GetComponent<UILabel>().text = CardBox.keepCardNode.level;

            // The panels are found here while they are still active. Once MaskView deactivates
            // them, GameObject.Find would no longer return them.
            scrollView = GameObject.Find("Scroll View");
            disposeView = GameObject.Find("Dispose View");
            successView = GameObject.Find("Success View");
            
            //カード名
            UILabel charaName		= GameObject.Find("CharaName").GetComponent<UILabel>();
            //カード属性
            UILabel zokusei			= GameObject.Find("Zokusei").GetComponent<UILabel>();
            //レベル
            UILabel level			= GameObject.Find("Level").GetComponent<UILabel>();
            //攻撃術式
            UILabel attackArts		= GameObject.Find("AttackArts").GetComponent<UILabel>();
            //防御術式
            UILabel defenceArts		= GameObject.Find("DefenceArts").GetComponent<UILabel>();
            //攻撃力
            UILabel attack			= GameObject.Find("Attack").GetComponent<UILabel>();
            //防御力
            UILabel defence			= GameObject.Find("Defence").GetComponent<UILabel>();
            //攻撃力/Lv
            UILabel attackCost		= GameObject.Find("AttackCost").GetComponent<UILabel>();
            //防御力/Lv
            UILabel defenceCost		= GameObject.Find("DefenceCost").GetComponent<UILabel>();
            //キャラクターテキスト
            UILabel textDetail		= GameObject.Find("TextDetail").GetComponent<UILabel>();

            //更新対象のレコードを取得
            CardNode node = CardBox.keepCardNode;

            charaName.text		= node.cardName;
            textDetail.text		= node.comment;

            //画像設定
            UI2DSprite charaImg = GameObject.Find("CharaImg").GetComponent<UI2DSprite>();
            charaImg.sprite2D	= CardData.getSprite(node.mCardId);

            // Only the attribute text is set here; unlike the detail screens, no name background
            // is loaded.
            if (node.zokusei.Equals("1")) {
                zokusei.text = "雪";
            }else if (node.zokusei.Equals("2")) {
                zokusei.text = "月";
            }else if (node.zokusei.Equals("3")) {
                zokusei.text = "花";
            }

            // Stats are filled only when rare is "1". Otherwise the labels keep the text they have
            // in the scene.
            if (node.rare.Equals("1")) {
                level.text			= node.level;
                attackArts.text		= node.attackArts;
                defenceArts.text	= node.defenceArts;
                attack.text			= node.attack;
                defence.text		= node.defence;
                attackCost.text		= node.attackCost;
                defenceCost.text	= node.defenceCost;
            }

            //データをサーバから取得する
            ConnectDialog.Instance.ShowDialog();
            // The price lookup is keyed on the node's zokusei, shinka and level, all passed as
            // strings.
            HttpApi.Instance.DisposeCheck(
                new HttpApi.connectCallback(ImplOnDisposeCheck),
                node.zokusei, node.shinka, node.level
            );
        }else{
            Debug.Log("NULL");
        }
    }

	void Update () {}
    
    //エサにする際のコイン換算
    private int CalcDisposeValue(int level, int shinka) {
        int val = 0;

        switch(shinka) {
        case 1:
            //少女/250
            val = 50;
            //Lvにより増加
            if (level > 10) {val = val + 25;}
            break;
        case 2:
            //少女/500
            val = 100;
            //Lvにより増加
            if (level > 10) {val = val + 25;}
            if (level > 20) {val = val + 25;}
            break;
        case 3:
            //少女/1000
            val = 175;
            //Lvにより増加
            if (level > 10) {val = val + 25;}
            if (level > 20) {val = val + 25;}
            if (level > 30) {val = val + 25;}
            if (level > 40) {val = val + 25;}
            break;
        case 4:
            //量産型
            val = 300;
            //Lvにより増加
            if (level > 20) {val = val + 100;}
            if (level > 40) {val = val + 100;}
            break;
        case 5:
            //大人/1
            val = 800;
            //Lvにより増加
            if (level > 20) {val = val + 100;}
            if (level > 40) {val = val + 100;}
            if (level > 60) {val = val + 100;}
            break;
        case 6:
            //大人/2
            val = 1200;
            //Lvにより増加
            if (level > 20) {val = val + 150;}
            if (level > 40) {val = val + 150;}
            if (level > 60) {val = val + 150;}
            // Shinka 6 tops out at 1700, which is 1200 + 3 × 150 + 50.
            if (level > 80) {val = val + 50;}
            break;
        case 7:
            //英雄/3千年
            val = 1800;
            //Lvにより増加
            if (level > 20) {val = val + 150;}
            if (level > 40) {val = val + 150;}
            if (level > 60) {val = val + 150;}
            if (level > 80) {val = val + 150;}
            // Shinka 7 tops out at 2600, which is 1800 + 4 × 150 + 200.
            if (level > 90) {val = val + 200;}
            break;
        case 8:
            //究極体
            val = 2800;
            //Lvにより増加
            if (level > 20) {val = val + 250;}
            if (level > 40) {val = val + 250;}
            if (level > 60) {val = val + 250;}
            if (level > 80) {val = val + 250;}
            if (level > 90) {val = val + 250;}
            break;
        }

        return val;
    }

    //売却価格取得時のコールバック
    public void ImplOnDisposeCheck(string text) {
        // Closes the connecting dialog first. If the response is not a JSON object, no panel is
        // switched.
        ConnectDialog.Instance.CloseDialog();

        Dictionary<string,object> deserializeObject = Json.Deserialize( text ) as Dictionary<string,object>;

        if (deserializeObject != null) {
            IDictionary root = deserializeObject[ "data" ] as IDictionary;
            IDictionary mCardLevel = root[ "MCardLevel" ] as IDictionary;

            UILabel assert = GameObject.Find("Assert").GetComponent<UILabel>();
            UILabel disposeAssert = GameObject.Find("DisposeAssert").GetComponent<UILabel>();
            UILabel successMessage = GameObject.Find("SuccessMessage").GetComponent<UILabel>();

            MUser user = MUser.createLoadData();

            // The price comes from data.MCardLevel.dispose as a string, and the coin count comes
            // from the locally saved MUser. Example: a price of 300 with 1200 coins gives
            // updateCoin 1500. The info label then shows 1200 going to 1500, and the success label
            // is prepared with 1500 now.
            int dispose = int.Parse((string)mCardLevel["dispose"]);
            int coin    = int.Parse(user.coin);
            
            updateCoin	= dispose + coin;

            assert.text = "売却価格：" + dispose 
                            + "コイン\n" + coin + "コイン→" + updateCoin + "コイン";

            disposeAssert.text = "売却しますか？\n\n" + dispose + "コイン";

            successMessage.text = "売却しました。\n\n" + updateCoin + "コイン";

            // Hides every panel, then shows only the info panel.
            MaskView();
            scrollView.SetActive(true);
        }
    }

    //Disposeボタンクリック時
    public void ClickDispose() {
        // Replaces the info panel with the confirm panel.
        MaskView();
        disposeView.SetActive(true);
    }

    //Dispose画面YESボタンクリック時
    public void ClickDisposeOK() {
        ConnectDialog.Instance.ShowDialog();
        // Sends the new total, not the price. That total is updateCoin, computed from the local
        // coin count.
        HttpApi.Instance.DisposeUserCard(new HttpApi.connectCallback(ImplOnDisposed), CardBox.keepCardNode.tUserCardId, updateCoin);
    }

    //Dispose画面CANCELボタンクリック時
    public void ClickDisposeCANCEL() {
        // Cancelling goes back to the info panel and sends nothing.
        MaskView();
        scrollView.SetActive(true);
    }

    //Successボタンクリック時
    public void ClickEnd() {
         //このタイミングでキープを破棄
        Destroy(CardBox.keepCardNode);
        
        // Returns to CardDisposeBox only when that name was stored as the back scene; any other
        // value goes to CardBox.
        if (PlayerPrefs.GetString("CardDisposeBackScene").Equals("CardDisposeBox")) {
            Application.LoadLevel("CardDisposeBox");
        }else{
            Application.LoadLevel("CardBox");
        }
    }

    //戻るボタンクリック時
    public void ClickBack() {
        //このタイミングでキープを破棄
        Destroy(CardBox.keepCardNode);

        if (PlayerPrefs.GetString("CardDisposeBackScene").Equals("CardDisposeBox")) {
            Application.LoadLevel("CardDisposeBox");
        }else{
            Application.LoadLevel("CardBox");
        }
    }

    //売却成功時のコールバック
    private void ImplOnDisposed(string text) {
        ConnectDialog.Instance.CloseDialog();

        Dictionary<string,object> deserializeObject = Json.Deserialize( text ) as Dictionary<string,object>;

        // Here success only means the response parsed as a JSON object; its content is not
        // checked.
        if (deserializeObject != null) {
            MaskView();

            //所持コイン数を書き換え
            MUser user	= MUser.createLoadData();
            // The local coin count is overwritten with updateCoin before the success panel
            // appears.
            user.coin	= updateCoin.ToString();
            MUser.SaveMUser(user);
            
            successView.SetActive(true);
        }else{
            DialogManager.Instance.SetLabel("Yes","No","閉じる");
            DialogManager.Instance.ShowSubmitDialog("登録に失敗しました。\nもう一度お試しください。", delegate(bool result) {});
        }
    }

    /// <summary>
    /// Deactivates all three panels. Each caller then activates exactly one, so a single panel is
    /// visible at a time.
    /// </summary>
    private void MaskView() {
        scrollView.SetActive(false);
        disposeView.SetActive(false);
        successView.SetActive(false);
    }
}
