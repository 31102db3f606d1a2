/*
 * Shows one owned card, held in CardBox.keepCardNode, and runs the actions on it. Awake caches the
 * scene objects and labels. Start fills the labels and sprites from that node and decides which
 * action buttons and prev/next arrows are visible. prevClick and nextClick swap the shared node
 * for a neighbour in CardBox.keepCardNodeList and run Start again. Leader and favorite changes
 * send an HttpApi request, sometimes after a yes/no dialog; the callback then sets the node's flag
 * and reloads this scene so that Start redraws it. Upgrade, evolution and dispose each hand off to
 * their own scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class CardDetail : MonoBehaviour {
    private GameObject prevButton;
    private GameObject nextButton;

    /// <summary>
    /// Index of the shown card in CardBox.keepCardNodeList.cardNodeList. Start sets it, and
    /// prevClick and nextClick step one place to either side of it.
    /// </summary>
    private int now_count = 0;

    //ボタン関連
    private GameObject buttonSetLeader;
    private GameObject buttonSetFavorite;
    private GameObject buttonUnSetFavorite;
    private GameObject buttonUpgrade;
    private GameObject buttonEvolution;
    private GameObject buttonDispose;
    //アサート関連
    private GameObject assert;

    //カード名
    private UILabel charaName;
    //カード属性
    private UILabel zokusei;
    //レベル
    private UILabel level;
    //攻撃術式
    private UILabel attackArts;
    //攻撃力
    private UILabel attack;
    //防御術式
    private UILabel defenceArts;
    //防御力
    private UILabel defence;
    //攻撃力/Lv
    private UILabel attackCost;
    //防御力/Lv
    private UILabel defenceCost;
    //キャラクターテキスト
    private UILabel textDetail;

    /// <summary>
    /// Every lookup happens here, before Start deactivates any of these objects. GameObject.Find
    /// only returns active objects, and Start runs again on prev/next clicks, so Start must reuse
    /// these cached references rather than search again.
    /// </summary>
    void Awake () {
        prevButton = GameObject.Find("prev");
        nextButton = GameObject.Find("next");

        buttonSetLeader = GameObject.Find("ButtonSetLeader");
        buttonSetFavorite = GameObject.Find("ButtonSetFavorite");
        buttonUnSetFavorite = GameObject.Find("ButtonUnSetFavorite");
        buttonUpgrade = GameObject.Find("ButtonUpGrade");
        buttonEvolution = GameObject.Find("ButtonEvolution");
        buttonDispose = GameObject.Find("ButtonDispose");
        assert = GameObject.Find("Assert");

        charaName = GameObject.Find("CharaName").GetComponent<UILabel>();
        zokusei = GameObject.Find("Zokusei").GetComponent<UILabel>();
        level = GameObject.Find("Level").GetComponent<UILabel>();
        attackArts = GameObject.Find("AttackArts").GetComponent<UILabel>();
        defenceArts = GameObject.Find("DefenceArts").GetComponent<UILabel>();
        attack = GameObject.Find("Attack").GetComponent<UILabel>();
        defence = GameObject.Find("Defence").GetComponent<UILabel>();
        attackCost = GameObject.Find("AttackCost").GetComponent<UILabel>();
        defenceCost = GameObject.Find("DefenceCost").GetComponent<UILabel>();
        textDetail = GameObject.Find("TextDetail").GetComponent<UILabel>();

        // Starts the main sound, then loads the Footer scene additively, so this scene's objects
        // stay and the footer is added beside them.
        Sound.Instance.startMainSound();

        //フッター起動
        Application.LoadLevelAdditive("Footer");
    }

    /// <summary>
    /// Renders whatever CardBox.keepCardNode holds at the moment. It runs once after Awake and
    /// again from prevClick and nextClick, so each step sets the labels and buttons it covers
    /// instead of relying on earlier state.
    /// </summary>
    void Start () {
        if (CardBox.keepCardNode != null) {
            CardNode node	= CardBox.keepCardNode;

            charaName.text		= node.cardName;
            textDetail.text		= node.comment;

            //画像設定
            UI2DSprite charaImg = GameObject.Find("CharaImg").GetComponent<UI2DSprite>();
            // The sprite is chosen by the card's master id mCardId, not by the per-user
            // tUserCardId.
            charaImg.sprite2D	= CardData.getSpriteForNormalSprite(node.mCardId);
            UI2DSprite charaNameBG = GameObject.Find("CharaNameBG").GetComponent<UI2DSprite>();

            // Attribute codes "1", "2" and "3" set both the attribute text and the name
            // background. Any other code leaves both unchanged.
            if (node.zokusei.Equals("1")) {
                zokusei.text = "雪";
                charaNameBG.sprite2D = Resources.Load<Sprite>("Images/CardDetail/katananameBG_s");
            }else if (node.zokusei.Equals("2")) {
                zokusei.text = "月";
                charaNameBG.sprite2D = Resources.Load<Sprite>("Images/CardDetail/katananameBG_m");
            }else if (node.zokusei.Equals("3")) {
                zokusei.text = "花";
                charaNameBG.sprite2D = Resources.Load<Sprite>("Images/CardDetail/katananameBG_f");
            }

            // Only cards whose rare is "1" get stats and the full set of action buttons. The else
            // branch blanks the stats and leaves dispose as the only action.
            if (node.rare.Equals("1")) {
                level.text			= node.level;
                attackArts.text		= node.attackArts;
                defenceArts.text	= node.defenceArts;
                attack.text			= node.attack;
                defence.text		= node.defence;
                attackCost.text		= node.attackCost;
                defenceCost.text	= node.defenceCost;

                // Everything is switched on first and then hidden by the flags below. Without this
                // reset, buttons hidden for one card would stay hidden after moving to another
                // card with prev/next. Example: a card that is both leader and favorite ends with
                // only unset-favorite, upgrade and the assert object visible.
                buttonSetLeader.SetActive(true);
                buttonUnSetFavorite.SetActive(true);
                buttonSetFavorite.SetActive(true);
                buttonUpgrade.SetActive(true);
                buttonEvolution.SetActive(true);
                buttonDispose.SetActive(true);
                assert.SetActive(true);

                if (node.isLeader){
                    buttonSetLeader.SetActive(false);
                    buttonDispose.SetActive(false);
                }

                // Favorites lose set-favorite, evolution and dispose but keep unset-favorite and
                // the assert object. Non-favorites lose unset-favorite and the assert object.
                if (node.isFavorite) {
                    buttonSetFavorite.SetActive(false);
                    buttonEvolution.SetActive(false);
                    buttonDispose.SetActive(false);
                }else{
                    buttonUnSetFavorite.SetActive(false);
                    assert.SetActive(false);
                }
            }else{
                //アタッカーの場合
                level.text			= string.Empty;
                attackArts.text		= string.Empty;
                defenceArts.text	= string.Empty;
                attack.text			= string.Empty;
                defence.text		= string.Empty;
                attackCost.text		= string.Empty;
                defenceCost.text	= string.Empty;

                // Dispose is the only action turned on here, and the assert object is hidden as
                // well.
                buttonSetLeader.SetActive(false);
                buttonUnSetFavorite.SetActive(false);
                buttonSetFavorite.SetActive(false);
                buttonUpgrade.SetActive(false);
                buttonEvolution.SetActive(false);
                buttonDispose.SetActive(true);
                assert.SetActive(false);
            }
        }else{
            // Reached when no card is held. The labels keep their scene text, and the arrows are
            // still hidden below.
            Debug.Log("NULL");
        }

        // Both arrows start hidden and only the scan below can turn them on, so a missing list or
        // card leaves both off.
        prevButton.SetActive(false);
        nextButton.SetActive(false);

        //ボタンコントローラ
        if (CardBox.keepCardNodeList != null && CardBox.keepCardNode != null) {
            // A single pass does the work. Prev appears when the match is not at index 0, and next
            // appears once any index after the match is reached. Example with three cards and the
            // shown card at index 1: index 1 matches, sets now_count to 1 and shows prev; index 2
            // passes 1 < 2 and shows next. If the match is at the last index, next stays hidden.
            int count = 0;
            bool found = false;
            foreach (GameObject node in CardBox.keepCardNodeList.cardNodeList) {
                // Cards are matched by tUserCardId rather than by reference. If an id appears
                // twice, the later match overwrites now_count.
                if (CardBox.keepCardNode.tUserCardId.Equals(node.GetComponent<CardNode>().tUserCardId)) {
                    now_count = count;
                    found = true;
                    if (count != 0) {
                        prevButton.SetActive(true);
                    }
                }

                if (found && now_count < count) {
                    nextButton.SetActive(true);
                }
                count++;
            }
        }
    }

    void Update () {}

    //「リーダーに登録」ボタンクリック
    public void ClickSetLeader() {
        // The user record is fetched first so that userInfoGet can compare this card's costs with
        // the current leader's costs before asking for confirmation.
        ConnectDialog.Instance.ShowDialog();
        HttpApi.Instance.getMUser(new HttpApi.connectCallback(userInfoGet));
    }

    //リーダーを登録できるか把握するためにダイアログ出力前にゲットする
    private void userInfoGet(string callback) {
       // These stay 0 when the response has no data object, so in that case any card with a
       // positive cost takes the deck-clearing path.
       int attackCost = 0;
       int defenceCost = 0;

        // Closes the connecting dialog opened by ClickSetLeader before any parsing, so it also
        // closes when parsing fails.
        ConnectDialog.Instance.CloseDialog();

        Dictionary<string,object> deserializeObject = Json.Deserialize( callback ) as Dictionary<string,object>;

        if (deserializeObject != null)
        {
            IDictionary root = deserializeObject[ "data" ] as IDictionary;

            if (root != null)
            {
                IDictionary leaderCard = (IDictionary)root[ "TUserCard" ];

                // The current leader's a_cost and d_cost are read from data.TUserCard and parsed
                // to integers.
                attackCost = int.Parse(leaderCard["a_cost"].ToString());
                defenceCost = int.Parse(leaderCard["d_cost"].ToString());
            }
        }

        //更新対象のレコードを取得
        CardNode node = CardBox.keepCardNode;

        string msg = string.Empty;
        int isAllDeckDelete = 0;

        // One higher cost is enough to trigger the warning. Example: the leader has a_cost 10 and
        // d_cost 8, and this card has attackCost "12" and defenceCost "5". Since 12 > 10, the
        // warning message is used and isAllDeckDelete becomes 1, which is then passed to
        // UpdateUserCardLeader.
        if (int.Parse(node.attackCost) > attackCost || int.Parse(node.defenceCost) > defenceCost) {
            msg = "現在のリーダーカードよりも攻撃または防御コストが高いカードですので、一旦全てのデッキをクリアします。\nリーダーカードに登録しますか？";
            isAllDeckDelete = 1;
        }else{
            msg = "リーダーカードに登録しますか？";
        }

        // On Windows the request goes out at once with no yes/no dialog. On other systems it is
        // sent only when the user picks yes; picking no sends nothing.
        if (!SystemInfo.operatingSystem.Contains("Windows")) {
            //ダイアログ表示
            DialogManager.Instance.SetLabel("はい","いいえ","閉じる");
            // The lambda captures node and isAllDeckDelete as they are at this point, so the
            // request uses these values however long the dialog stays open.
            DialogManager.Instance.ShowSelectDialog(msg, delegate(bool result) {
                if (result) {            
                    ConnectDialog.Instance.ShowDialog();
                    HttpApi.Instance.UpdateUserCardLeader(new HttpApi.connectCallback(ImplOnSetLeader), node.tUserCardId, isAllDeckDelete);
                }
            });
        }else{
            ConnectDialog.Instance.ShowDialog();
            HttpApi.Instance.UpdateUserCardLeader(new HttpApi.connectCallback(ImplOnSetLeader), node.tUserCardId, isAllDeckDelete);
        }
    }

    //「お気に入りに登録」ボタンクリック
    public void ClickSetFavorite() {
        // Same Windows split as userInfoGet: other systems confirm first, while Windows sends the
        // request directly.
        if (!SystemInfo.operatingSystem.Contains("Windows")) {
            //ダイアログ表示
            DialogManager.Instance.SetLabel("はい","いいえ","閉じる");
            DialogManager.Instance.ShowSelectDialog("お気に入りに登録しますか？", delegate(bool result) {
                if (result) {
                    //更新対象のレコードを取得
                    CardNode node = CardBox.keepCardNode;
                        
                    ConnectDialog.Instance.ShowDialog();
                    HttpApi.Instance.UpdateUserCardFavorite(new HttpApi.connectCallback(ImplOnSetFavorite), node.tUserCardId, true);
                }
            });
        }else{
            //更新対象のレコードを取得
            CardNode node = CardBox.keepCardNode;
                        
            ConnectDialog.Instance.ShowDialog();
            HttpApi.Instance.UpdateUserCardFavorite(new HttpApi.connectCallback(ImplOnSetFavorite), node.tUserCardId, true);
        }
    }

    //「お気に入りを登録解除」ボタンクリック
    public void ClickUnSetFavorite() {
        //ダイアログ表示
        DialogManager.Instance.SetLabel("はい","いいえ","閉じる");
        // Unlike set-favorite, unsetting asks for confirmation on every system.
        DialogManager.Instance.ShowSelectDialog("お気に入りを登録解除しますか？", delegate(bool result) {
            if (result) {
                //更新対象のレコードを取得
                CardNode node = CardBox.keepCardNode;

                ConnectDialog.Instance.ShowDialog();
                HttpApi.Instance.UpdateUserCardFavorite(new HttpApi.connectCallback(ImplOnUnSetFavorite), node.tUserCardId, false);
            }
        });
    }

    //「強化する」ボタンクリック
    public void ClickUpGrade() {
        // The scene to return to is stored under a PlayerPrefs key before loading. CardDispose,
        // for example, checks its key for "CardDisposeBox" and otherwise returns to CardBox.
        PlayerPrefs.SetString("CardUpgradeBackScene", "CardDetail");
        Application.LoadLevel("CardUpgrade");
    }

    //「進化する」ボタンクリック
    public void ClickEvolution() {
        PlayerPrefs.SetString("CardEvolutionBackScene", "CardDetail");
        Application.LoadLevel("CardEvolution");
    }

    //「エサにする」ボタンクリック
    public void ClickDispose() {
        PlayerPrefs.SetString("CardDisposeBackScene", "CardDetail");
        Application.LoadLevel("CardDispose");
    }

    //「戻る」ボタンクリック
    public void ClickBack() {
        // Goes back to the card list without touching CardBox.keepCardNode.
        Application.LoadLevel("CardBox");
    }

    //「リーダーに登録」実行後の動き
    private void ImplOnSetLeader(string text) {
        // Success is judged by "OK" appearing anywhere in the response text; the response is not
        // parsed.
        ConnectDialog.Instance.CloseDialog();

        if (text.IndexOf("OK") != -1) {
            DialogManager.Instance.SetLabel("Yes","No","閉じる");
            DialogManager.Instance.ShowSubmitDialog("登録しました。", delegate(bool result) {});

            //手持ちを更新
            CardNode node = CardBox.keepCardNode;
            // The flag is set on the shared node before the reload, so Start in the reloaded scene
            // reads it and hides set-leader and dispose.
            node.isLeader = true;

            Application.LoadLevel("CardDetail");
        }else{
            DialogManager.Instance.SetLabel("Yes","No","閉じる");
            DialogManager.Instance.ShowSubmitDialog("登録に失敗しました。\nもう一度お試しください。", delegate(bool result) {});
        }
    }

    //「お気に入りに登録」実行後の動き
    private void ImplOnSetFavorite(string text) {
        ConnectDialog.Instance.CloseDialog();

        if (text.IndexOf("OK") != -1) {
            DialogManager.Instance.SetLabel("Yes","No","閉じる");
            DialogManager.Instance.ShowSubmitDialog("登録しました。", delegate(bool result) {});

            //手持ちを更新
            CardNode node = CardBox.keepCardNode;
            // Same pattern as ImplOnSetLeader: mark the node, then reload so that Start shows
            // unset-favorite in place of set-favorite.
            node.isFavorite = true;

            Application.LoadLevel("CardDetail");
        }else{
            DialogManager.Instance.SetLabel("Yes","No","閉じる");
            DialogManager.Instance.ShowSubmitDialog("登録に失敗しました。\nもう一度お試しください。", delegate(bool result) {});
        }
    }

    //「お気に入りを登録解除」実行後の動き
    private void ImplOnUnSetFavorite(string text) {
        ConnectDialog.Instance.CloseDialog();

        if (text.IndexOf("OK") != -1) {
            DialogManager.Instance.SetLabel("Yes","No","閉じる");
            DialogManager.Instance.ShowSubmitDialog("登録解除しました。", delegate(bool result) {});

            //手持ちを更新
            CardNode node = CardBox.keepCardNode;
            // Clearing the flag and reloading brings back set-favorite and evolution, and also
            // dispose unless the card is the leader.
            node.isFavorite = false;

            Application.LoadLevel("CardDetail");
        }else{
            DialogManager.Instance.SetLabel("Yes","No","閉じる");
            // On failure nothing is reloaded and the node's flag stays as it was.
            DialogManager.Instance.ShowSubmitDialog("登録解除に失敗しました。\nもう一度お試しください。", delegate(bool result) {});
        }
    }

    //←クリック
    public void cardDispClick() {
        // Opens the full-image view. CardDisp reads the same CardBox.keepCardNode, and clicking
        // its image comes back here.
        Application.LoadLevel("CardDisp");
    }

    //prevボタンクリック
    public void prevClick() {
        // Walks the list to index now_count - 1. At index 0 nothing matches, so nothing changes.
        // After a match, Start redraws the card and recomputes now_count and both arrows.
        if (CardBox.keepCardNodeList != null) {
            int count = 0;
            foreach (GameObject node in CardBox.keepCardNodeList.cardNodeList) {
                if (count == now_count - 1) {
                    CardBox.keepCardNode = node.GetComponent<CardNode>();
                    Start();
                    break;
                }
                count++;
            }
        }
    }

    //nextボタンクリック
    public void nextClick() {
        if (CardBox.keepCardNodeList != null) {
            int count = 0;
            foreach (GameObject node in CardBox.keepCardNodeList.cardNodeList) {
                // Mirror of prevClick. On the last card no index matches, and the view stays as it
                // is.
                if (count == now_count + 1) {
                    CardBox.keepCardNode = node.GetComponent<CardNode>();
                    Start();
                    break;
                }
                count++;
            }
        }
    }
}
