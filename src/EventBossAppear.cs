/*
 * Drives the event boss screen. Awake sends three server requests: quest info, the deck list with
 * its leader card, and a zero-damage post. A connect dialog stays open until all three callbacks
 * have set their flags. The boss callback fills in the boss sprite, name and reward labels, and if
 * the boss HP is already zero it routes to a result or end scene. The deck callback fills the
 * pulldown and the parallel `decks` list, then ClickDeckChange copies the chosen deck and its
 * summed stats into the UserBattleNode on the player-side node. The battle, friend-call and
 * deck-edit handlers later read that node to store the deck number in PlayerPrefs before loading
 * another scene.
 */
using System;
using UnityEngine;
using MiniJSON;
using System.Collections;
using System.Collections.Generic;

public class EventBossAppear : MonoBehaviour {
    /// <summary>
    /// Static object created in Awake. It is marked DontDestroyOnLoad only just before moving to
    /// deck editing, so it outlives that scene change.
    /// </summary>
    public static GameObject flag;
    private string event_id;
    private int quest_num;
    private GameObject secondView;
    IList data;
    /// <summary>
    /// Deck entries in the same order as the pulldown items, so the item with prefix n is stored at
    /// index n-1.
    /// </summary>
    IList decks = new ArrayList();
    /// <summary>
    /// Leader card row (with its master row in mLeaderCard) taken from the deck-list entry that
    /// holds TUserCard. Both the stat sums and onlyLeaderCard read them.
    /// </summary>
    IDictionary tUserLeaderCard;
    IDictionary mLeaderCard;
    GameObject cardNode;
    /// <summary>
    /// Stamina cost of the battle, read from MEventQuest. It stays 0 until bossInfoGet has run.
    /// </summary>
    int consume_hp;

    //DB上で、データがそろっている状態かを見る　少し粗雑かも
    bool bossinfoOK = false;
    /// <summary>
    /// Each flag is set only by its own request callback. closedialog needs all three to be true.
    /// </summary>
    bool userinfoOK = false;
    bool damageOK = false;

	void Awake () {
        flag=new GameObject();
        // The footer scene is loaded additively, so it sits alongside this scene instead of
        // replacing it.
        Application.LoadLevelAdditive("Footer");
        event_id=PlayerPrefs.GetString("EVENT_ACTIVE");
        // Looked up here because the deck callbacks and click handlers all read their child labels
        // and UserBattleNode from this node.
        cardNode = GameObject.Find("BattleUserPlayerSideNode");
        // The bossName1 field is declared further down the class. It must be found before
        // bossInfoGet writes the boss name into it.
        bossName1 = GameObject.Find("bossName").GetComponent<UILabel>();

        Sound.Instance.startMainSound();
        
        ConnectDialog.Instance.ShowDialog();
        // The three callbacks can arrive in any order. Each sets its flag and calls closedialog,
        // so the dialog opened just above closes only after the last one returns.
        HttpApi.Instance.getEventQuest(bossInfoGet,event_id);
        HttpApi.Instance.GetTUserDeckListWithLeader(ImplOnLoadDeck, "1");
        HttpApi.Instance.setEventBossDamage(afterInitDamage,event_id,0);
	}

    void afterInitDamage(string callback)
    {
        // The response body is ignored; only the arrival of this callback counts toward closing
        // the dialog.
        damageOK = true;
        closedialog();
    }

	// Update is called once per frame
	void Update () {
	
	}


    void bossInfoGet(string callback)
    {
        // The flag is set before parsing, so the dialog can close even when the response carries
        // no usable data.
        bossinfoOK = true;
        closedialog();

        Dictionary<string, object> json = Json.Deserialize(callback) as Dictionary<string, object>;

        if (json != null)
        {
            IDictionary data = json["data"] as IDictionary;

            if (data != null)
            {
                IDictionary tquest = (IDictionary)data["TEventQuest"];
                IDictionary equest = (IDictionary)data["MEventQuest"];

                if(equest!=null)
                {
                    // int.Parse throws if m_boss_id or consume_hp is missing or not an integer,
                    // which stops the rest of this callback.
                    int bossid=int.Parse(equest["m_boss_id"].ToString());
                    consume_hp = int.Parse(equest["consume_hp"].ToString());

                    UI2DSprite bossimg = GameObject.Find("boss").GetComponent<UI2DSprite>();
                    bossimg.sprite2D = MBossData.getSprite(bossid);

                    // Each reward row carries rank and num, which together name the label it
                    // fills.
                    IList bitems=(IList)equest["TEventBossItem"];

                    IDictionary bossData = (IDictionary)equest["MBoss"];
                    if (bossData != null)
                    {
                        bossName1.text = bossData["name"].ToString();
                    }


                    foreach (IDictionary bitem in bitems)
                    {
                        // The label name is built from rank and num, e.g. rank 1, num 2 gives
                        // "item1-2". Rewards with no matching label are skipped.
                        GameObject itemLabel = GameObject.Find("item" + bitem["rank"] + "-" + bitem["num"]);
                        if (itemLabel != null)
                        {
                            // Card name is checked first, then coin, then tousei count. A row with
                            // several of these set shows only the first.
                            if (bitem["m_card_id"] != null)
                            {
                                IDictionary mcard=(IDictionary)bitem["MCard"];
                                itemLabel.GetComponent<UILabel>().text = mcard["name"].ToString();
                            }
                            else if (bitem["coin"] != null)
                            {
                                itemLabel.GetComponent<UILabel>().text = "コイン" + bitem["coin"].ToString() + "枚";
                            }
                            else if (bitem["tousei_count"] != null)
                            {
                                itemLabel.GetComponent<UILabel>().text = "刀精" + bitem["tousei_count"].ToString() + "個";
                            }
                        }
                    }
                }

                if (tquest != null)
                {
                    // The friend-add button stays visible only when the quest owner's id matches
                    // the stored muser_id.
                    if (tquest["m_user_id"].ToString() != PlayerPrefs.GetString("muser_id"))
                    {
                        GameObject friendButton = GameObject.Find("ButtonFriendAdd");
                        friendButton.SetActive(false);
                    }

                    int hp = int.Parse(tquest["hp"].ToString());

                    // The boss is already defeated. Battle start is hidden and the result list is
                    // requested, and eventInfoGet then picks the next scene.
                    if (hp <= 0)
                    {
                        GameObject bb = GameObject.Find("ButtonBattleStart");
                        bb.SetActive(false);
                        ConnectDialog.Instance.ShowDialog();
                        HttpApi.Instance.getEventQuestResult(eventInfoGet, event_id);
                    }
            }

            }

        }
    }

    void closedialog()
    {
        // Closes the shared connect dialog only once all three initial requests have answered.
        if (userinfoOK && bossinfoOK && damageOK)
        {
            ConnectDialog.Instance.CloseDialog();
        }
    }

    /// <summary>
    /// デッキ情報ロード後の処理です。
    /// </summary>
    public void ImplOnLoadDeck(string text)
    {
        // Set before parsing so the dialog can close even if this response fails to deserialize.
        userinfoOK = true;
        closedialog();
        Dictionary<string, object> json = Json.Deserialize(text) as Dictionary<string, object>;

        if (json != null)
        {
            // Numbering starts at 1 and goes up per deck, so the first item reads "1:name".
            // ClickDeckChange reads this prefix back.
            int valueNum = 1;

            GameObject deckObj = GameObject.Find("DeckPullDown");
            UIPopupList popupList = deckObj.GetComponent<UIPopupList>();
            data = json["data"] as IList;

            foreach (IDictionary obj in data)
            {

                // MUser entries are ignored, and the entry holding TUserCard is the leader. Any
                // other entry is treated as a deck and must contain TUserDeck.
                if (obj.Contains("MUser"))
                {
                }
                else if (obj.Contains("TUserCard"))
                {
                    tUserLeaderCard = (IDictionary)obj["TUserCard"];
                    mLeaderCard = (IDictionary)obj["MCard"];
                }
                else
                {
                    IDictionary tUserDeck = (IDictionary)obj["TUserDeck"];

                    string name = "";

                    if (!string.IsNullOrEmpty((string)tUserDeck["name"]))
                    {
                        name = (string)tUserDeck["name"];
                    }
                    else
                    {
                        // Fallback name when the deck has none. Type "1" gives the attack prefix
                        // and any other type the defence prefix, followed by num; e.g. type "2",
                        // num "3" gives "防御デッキ3".
                        name = ((string)tUserDeck["type"] == "1") ? "攻撃" : "防御";
                        name += "デッキ" + (string)tUserDeck["num"];
                    }
                    // Items are appended to whatever the popup already holds. `decks` is appended
                    // in the same step to keep the indexes aligned.
                    popupList.items.Add(valueNum + ":" + name);
                    decks.Add(obj);

                    valueNum++;
                }

            }

            UI2DSprite leaderImg = cardNode.transform.FindChild("thumb").GetComponent<UI2DSprite>();
            // The leader thumbnail is set only when a master card row came back.
            if(mLeaderCard!=null)
            {
                leaderImg.sprite2D = CardData.getThumbSprite((string)mLeaderCard["id"]);
            }

            UILabel deckLabel = deckObj.GetComponent<UILabel>();

            // With at least one deck, the first entry is shown and applied at once. With none,
            // only the leader's stats are shown.
            if (popupList.items.Count > 0)
            {
                deckLabel.text = popupList.items[0];
                ClickDeckChange();
            }
            else
            {
                onlyLeaderCard();
            }
        }

    }

    /// <summary>
    /// デッキ変更をクリックした時の処理です。
    /// </summary>
    public void ClickDeckChange()
    {
  
        GameObject deckValue = GameObject.Find("DeckPullDown");
        
        UIPopupList popupList = deckValue.GetComponent<UIPopupList>();

        // No deck to switch to, so a single close-button notice is shown and nothing changes.
        if (popupList.items.Count<=0)
        {
            DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
            DialogManager.Instance.ShowSubmitDialog("変更するデッキがありません。",
                delegate(bool result)
                {
                    return;
                });
        }
        else
        {

            UILabel deckLabel = deckValue.GetComponent<UILabel>();
            // Only the first character of the label is parsed. For example "2:防御デッキ2" gives 2 and
            // selects decks[1].
            int deckNum = int.Parse(deckLabel.text.Substring(0, 1));
            IDictionary deck = decks[deckNum - 1] as IDictionary;

            IDictionary tUserCard1 = (IDictionary)deck["TUserCard1"];
            IDictionary mCard1 = (IDictionary)tUserCard1["MCard"];
            IDictionary tUserCard2 = (IDictionary)deck["TUserCard2"];
            IDictionary mCard2 = (IDictionary)tUserCard2["MCard"];
            IDictionary tUserCard3 = (IDictionary)deck["TUserCard3"];
            IDictionary mCard3 = (IDictionary)tUserCard3["MCard"];
            IDictionary tUserCard4 = (IDictionary)deck["TUserCard4"];
            IDictionary mCard4 = (IDictionary)tUserCard4["MCard"];

            // Experience, level and nickname come from the locally loaded user data, not from the
            // deck response.
            MUser defaultUser = MUser.createLoadData();

            int parseNum;

            int sumCost = 0;
            int sumAttack = 0;
            int sumDefence = 0;

            // TryParse leaves parseNum at 0 on failure, so a blank or non-numeric cost adds
            // nothing. Costs "3", "5", "", "2" plus a leader cost of "4" sum to 14.
            int.TryParse((string)tUserCard1["d_cost"], out parseNum);
            sumCost += parseNum;
            int.TryParse((string)tUserCard2["d_cost"], out parseNum);
            sumCost += parseNum;
            int.TryParse((string)tUserCard3["d_cost"], out parseNum);
            sumCost += parseNum;
            int.TryParse((string)tUserCard4["d_cost"], out parseNum);
            sumCost += parseNum;
            int.TryParse((string)tUserLeaderCard["d_cost"], out parseNum);
            sumCost += parseNum;

            // Attack is summed the same way over the four deck cards and the leader.
            int.TryParse((string)tUserCard1["attack"], out parseNum);
            sumAttack += parseNum;
            int.TryParse((string)tUserCard2["attack"], out parseNum);
            sumAttack += parseNum;
            int.TryParse((string)tUserCard3["attack"], out parseNum);
            sumAttack += parseNum;
            int.TryParse((string)tUserCard4["attack"], out parseNum);
            sumAttack += parseNum;
            int.TryParse((string)tUserLeaderCard["attack"], out parseNum);
            sumAttack += parseNum;

            int.TryParse((string)tUserCard1["defence"], out parseNum);
            sumDefence += parseNum;
            int.TryParse((string)tUserCard2["defence"], out parseNum);
            sumDefence += parseNum;
            int.TryParse((string)tUserCard3["defence"], out parseNum);
            sumDefence += parseNum;
            int.TryParse((string)tUserCard4["defence"], out parseNum);
            sumDefence += parseNum;
            int.TryParse((string)tUserLeaderCard["defence"], out parseNum);
            sumDefence += parseNum;

            // This component receives the chosen deck's rows and sums. Later handlers read
            // tUserDeck["num"] from it to know which deck was picked.
            UserBattleNode userNode = cardNode.GetComponent<UserBattleNode>();

            UILabel exp = cardNode.transform.FindChild("exp").GetComponent<UILabel>();
            UILabel cost = cardNode.transform.FindChild("cost").GetComponent<UILabel>();
            UILabel level = cardNode.transform.FindChild("level").GetComponent<UILabel>();
            UILabel attack = cardNode.transform.FindChild("attack").GetComponent<UILabel>();
            UILabel defence = cardNode.transform.FindChild("defence").GetComponent<UILabel>();
            UILabel nickname = cardNode.transform.FindChild("nickname").GetComponent<UILabel>();

            UI2DSprite attribute = cardNode.transform.FindChild("attribute").GetComponent<UI2DSprite>();

            userNode.tUserDeck = (IDictionary)deck["TUserDeck"];
            userNode.tUserCard1 = (IDictionary)deck["TUserCard1"];
            userNode.mCard1 = (IDictionary)tUserCard1["MCard"];
            userNode.tUserCard2 = (IDictionary)deck["TUserCard2"];
            userNode.mCard2 = (IDictionary)tUserCard2["MCard"];
            userNode.tUserCard3 = (IDictionary)deck["TUserCard3"];
            userNode.mCard3 = (IDictionary)tUserCard3["MCard"];
            userNode.tUserCard4 = (IDictionary)deck["TUserCard4"];
            userNode.mCard4 = (IDictionary)tUserCard4["MCard"];
            // The leader row stored here comes from the deck's own TUserLeaderCard. mLeaderCard on
            // the next line is taken from the field filled by ImplOnLoadDeck.
            userNode.tUserLeaderCard = (IDictionary)deck["TUserLeaderCard"];
            userNode.mLeaderCard = (IDictionary)tUserLeaderCard["MCard"];
            userNode.sumCost = sumCost;
            userNode.sumAttack = sumAttack;
            userNode.sumDefence = sumDefence;

            // Thumbnail slots 2–5 show deck cards 1–4.
            UI2DSprite TreasureThumb2 = cardNode.transform.FindChild("TreasureThumb2").GetComponent<UI2DSprite>();
            UI2DSprite TreasureThumb3 = cardNode.transform.FindChild("TreasureThumb3").GetComponent<UI2DSprite>();
            UI2DSprite TreasureThumb4 = cardNode.transform.FindChild("TreasureThumb4").GetComponent<UI2DSprite>();
            UI2DSprite TreasureThumb5 = cardNode.transform.FindChild("TreasureThumb5").GetComponent<UI2DSprite>();

            if (mCard1 != null)
            {
                TreasureThumb2.sprite2D = CardData.getThumbSprite((string)mCard1["id"]);
            }
            else
            {
                // Clearing the sprite keeps a previously chosen deck's card from staying visible
                // in an empty slot.
                TreasureThumb2.sprite2D = null;
            }

            if (mCard2 != null)
            {
                TreasureThumb3.sprite2D = CardData.getThumbSprite((string)mCard2["id"]);
            }
            else
            {
                TreasureThumb3.sprite2D = null;
            }

            if (mCard3 != null)
            {
                TreasureThumb4.sprite2D = CardData.getThumbSprite((string)mCard3["id"]);
            }
            else
            {
                TreasureThumb4.sprite2D = null;
            }

            if (mCard4 != null)
            {
                TreasureThumb5.sprite2D = CardData.getThumbSprite((string)mCard4["id"]);
            }
            else
            {
                TreasureThumb5.sprite2D = null;
            }

            exp.text = "経験値:" + defaultUser.exp;
            cost.text = "コスト:" + sumCost;
            level.text = "Lv:" + defaultUser.level;
            attack.text = "攻撃力:" + sumAttack;
            defence.text = "防御力:" + sumDefence;
            nickname.text = "ニックネーム：" + defaultUser.nickname;

            // Attribute values "1", "2" and "3" pick an icon. Any other value leaves the previous
            // sprite in place.
            if (mLeaderCard["zokusei"].Equals("1"))
            {
                attribute.sprite2D = Resources.Load<Sprite>("Images/UserBattle/iconyuki");
            }
            else if (mLeaderCard["zokusei"].Equals("2"))
            {
                attribute.sprite2D = Resources.Load<Sprite>("Images/UserBattle/icontuki");
            }
            else if (mLeaderCard["zokusei"].Equals("3"))
            {
                attribute.sprite2D = Resources.Load<Sprite>("Images/UserBattle/iconhana");
            }

        }

    }

    /// <summary>
    /// Used when the player has no decks. Only the leader's cost, attack and defence are shown.
    /// tUserDeck is not set here, so callers check the pulldown item count before reading it.
    /// </summary>
    void onlyLeaderCard()
    {
        MUser defaultUser = MUser.createLoadData();

        int parseNum;

        int sumCost = 0;
        int sumAttack = 0;
        int sumDefence = 0;

        // Needs tUserLeaderCard to have been filled by ImplOnLoadDeck; with a failed parse each
        // stat counts as 0.
        int.TryParse((string)tUserLeaderCard["d_cost"], out parseNum);
        sumCost += parseNum;
        int.TryParse((string)tUserLeaderCard["attack"], out parseNum);
        sumAttack += parseNum;
        int.TryParse((string)tUserLeaderCard["defence"], out parseNum);
        sumDefence += parseNum;

        UserBattleNode userNode = cardNode.GetComponent<UserBattleNode>();

        UILabel exp = cardNode.transform.FindChild("exp").GetComponent<UILabel>();
        UILabel cost = cardNode.transform.FindChild("cost").GetComponent<UILabel>();
        UILabel level = cardNode.transform.FindChild("level").GetComponent<UILabel>();
        UILabel attack = cardNode.transform.FindChild("attack").GetComponent<UILabel>();
        UILabel defence = cardNode.transform.FindChild("defence").GetComponent<UILabel>();
        UILabel nickname = cardNode.transform.FindChild("nickname").GetComponent<UILabel>();
        UI2DSprite attribute = cardNode.transform.FindChild("attribute").GetComponent<UI2DSprite>();

        userNode.tUserLeaderCard = tUserLeaderCard;
        userNode.mLeaderCard = mLeaderCard;
        userNode.sumCost = sumCost;
        userNode.sumAttack = sumAttack;
        userNode.sumDefence = sumDefence;
        exp.text = "経験値:" + defaultUser.exp;
        cost.text = "コスト:" + sumCost;
        level.text = "Lv:" + defaultUser.level;
        attack.text = "攻撃力:" + sumAttack;
        defence.text = "防御力:" + sumDefence;
        nickname.text = "ニックネーム：" + defaultUser.nickname;

        if (mLeaderCard["zokusei"].Equals("1"))
        {
            attribute.sprite2D = Resources.Load<Sprite>("Images/UserBattle/iconyuki");
        }
        else if (mLeaderCard["zokusei"].Equals("2"))
        {
            attribute.sprite2D = Resources.Load<Sprite>("Images/UserBattle/icontuki");
        }
        else if (mLeaderCard["zokusei"].Equals("3"))
        {
            attribute.sprite2D = Resources.Load<Sprite>("Images/UserBattle/iconhana");
        }
    }

    /// <summary>
    /// Copies the chosen popup value into the label. The selection takes effect only once
    /// ClickDeckChange reads that label's prefix.
    /// </summary>
    public void SelectDeck()
    {
        GameObject deckValue = GameObject.Find("DeckPullDown");
        UILabel deckLabel = deckValue.GetComponent<UILabel>();
        UIPopupList popupList = deckValue.GetComponent<UIPopupList>();
        string selectVal = popupList.value.Trim();
        deckLabel.text = popupList.value.Trim();

    }

    public void ClickDeckEdit()
    {
        // The deck editor opens only after the server returns the owned card count to
        // ImplOnCardCountCheck.
        ConnectDialog.Instance.ShowDialog();
        HttpApi.Instance.getTUserCardCount(ImplOnCardCountCheck);
    }


    UILabel bossName1;

    public void bossBattleClick()
    {
        // On Windows the confirmation is skipped. Elsewhere the player must accept a dialog that
        // shows the stamina cost.
        if (!SystemInfo.operatingSystem.Contains("Windows"))
        {
            DialogManager.Instance.SetLabel ("はい", "いいえ", "OK");
            DialogManager.Instance.ShowSelectDialog("ボスに挑戦しますか？\n\n消費体力:"+consume_hp, delegate(bool result){
                if(result){
                    bossBattleClick2();
                }
            });
        }
        else
        {
            bossBattleClick2();
        }
    }
    
    private void bossBattleClick2()
    {
        // Current and maximum stamina are kept as strings in PlayerPrefs. int.Parse throws if
        // either is missing.
        int stamina = int.Parse(PlayerPrefs.GetString("NOW_HP"));
        
        int maxstamina = int.Parse(PlayerPrefs.GetString("muser_hp"));
        //maxに余裕がなければ怒られ
        if(maxstamina < consume_hp)
        {
            DialogManager.Instance.SetLabel ("Yes", "No", "閉じる");
            DialogManager.Instance.ShowSubmitDialog("最大体力が不足しています。\n\n獲得したステータスを\n体力に割り振りましょう。", delegate(bool result){
                return;
            });
            return;
        }
        
        // The tousei count is read now and captured by the dialog callbacks. Accepting sends
        // count-1 to the server, declining goes to MyPage, and with none left the player picks the
        // shop or MyPage.
        if (consume_hp>stamina){
            int toseikan = int.Parse(PlayerPrefs.GetString("muser_tousei_count"));
            DialogManager.Instance.SetLabel ("はい", "いいえ", "OK");
            DialogManager.Instance.ShowSelectDialog("体力が不足しています。\n\n刀精を1個使って\n体力を全回復しますか？", delegate(bool result){
                if (result)
                {
                    if (toseikan>0){
                        ConnectDialog.Instance.ShowDialog();
                        HttpApi.Instance.updateTouseiCount(afterStamina, toseikan-1);
                    } else {
                        DialogManager.Instance.ShowSelectDialog("刀精が不足しています。\n\nショップへ移動しますか？", delegate(bool result2){
                            if (result2){
                                Application.LoadLevel("Shop");
                            } else {
                                Application.LoadLevel("MyPage");
                            }
                        });
                    }
                }
                else
                {
                    Application.LoadLevel("MyPage");
                }
            });

            // The battle does not start here; after a recovery the player must press the button
            // again.
            return;
        }
        
        GameObject node = GameObject.Find("BattleUserPlayerSideNode");
        UserBattleNode userNode = node.GetComponent<UserBattleNode>();
        
        // Deck 1 is the default when the pulldown is empty, since no tUserDeck was stored in that
        // case.
        int stateBossBattleDeckNum = 1;
        
        GameObject deckValue = GameObject.Find("DeckPullDown");
        UIPopupList popupList = deckValue.GetComponent<UIPopupList>();

        if (popupList.items.Count>0)
        {
            stateBossBattleDeckNum = int.Parse((string)userNode.tUserDeck["num"]);
        }

        PlayerPrefs.SetInt("BossBattleDeck",stateBossBattleDeckNum);
        
        // Stamina is deducted locally before the scene change, e.g. NOW_HP 30 with a cost of 10
        // stores "20".
        stamina -= consume_hp;
        PlayerPrefs.SetString("NOW_HP", stamina.ToString());
        Application.LoadLevel("EventBossBattle");

    }

    public void friendCallClick()
    {
        ConnectDialog.Instance.ShowDialog();
        HttpApi.Instance.setEventFriendOK(friendBattleOK, PlayerPrefs.GetString("EVENT_ACTIVE"));
    }


    /// <summary>
    /// Handles the friend-call reply. On success it records the selected deck like the battle start
    /// does, then reports how many friends were called.
    /// </summary>
    void friendBattleOK(string callback)
    {
        ConnectDialog.Instance.CloseDialog();
        Dictionary<string, object> json = Json.Deserialize(callback) as Dictionary<string, object>;
        if (json != null && json["error"]==null)
        {
            GameObject node = GameObject.Find("BattleUserPlayerSideNode");
            UserBattleNode userNode = node.GetComponent<UserBattleNode>();
            
            int stateBossBattleDeckNum = 1;
            
            GameObject deckValue = GameObject.Find("DeckPullDown");
            UIPopupList popupList = deckValue.GetComponent<UIPopupList>();

            if (popupList.items.Count>0)
            {   
                stateBossBattleDeckNum = int.Parse((string)userNode.tUserDeck["num"]);
            }

            PlayerPrefs.SetInt("BossBattleDeck",stateBossBattleDeckNum);
            DialogManager.Instance.SetLabel ("Yes", "No", "閉じる");

            // data holds a count. Above zero the friends were called and the friend-add button is
            // hidden; zero means the player has no friends yet.
            int num= int.Parse(json["data"].ToString());
            if ( num>0 ){
                DialogManager.Instance.ShowSubmitDialog("フレンドにボス戦参加への声をかけました。", delegate(bool result){
                    return;
                });

                //申請したら表示しない
                GameObject addFriend = GameObject.Find("ButtonFriendAdd");

                addFriend.SetActive(false);
            } else {
                DialogManager.Instance.ShowSubmitDialog("フレンドがいません。フレンド申請をしてフレンドをつくりましょう。", delegate(bool result){
                    return;
                });
            }
        }
    }

    /// <summary>
    /// After the server applies one tousei, stores the returned tousei count and sets NOW_HP to the
    /// maximum muser_hp, i.e. full recovery. The battle is not restarted.
    /// </summary>
    void afterStamina(string callback)
    {
        ConnectDialog.Instance.CloseDialog();
        Dictionary<string, object> json = Json.Deserialize(callback) as Dictionary<string, object>;
        if (json != null && json["error"]==null)
        {
            IDictionary data = json["data"] as IDictionary;
            IDictionary user = (IDictionary)data["MUser"];
            PlayerPrefs.SetString("muser_tousei_count",user["tousei_count"].ToString());
            
            int hpValue = int.Parse(PlayerPrefs.GetString("muser_hp"));
            PlayerPrefs.SetString("NOW_HP", hpValue.ToString());
            DialogManager.Instance.SetLabel ("Yes", "No", "閉じる");
            DialogManager.Instance.ShowSubmitDialog("体力を回復しました。", delegate(bool result){
                return;
            });
        }
    }

    /// <summary>
    /// カード所持数チェックの結果を受けてデッキ編集へ遷移します。
    /// </summary>
    /// <param name="text">Text.</param>
    private void ImplOnCardCountCheck(string text)
    {
        ConnectDialog.Instance.CloseDialog();
        Dictionary<string, object> json = Json.Deserialize(text) as Dictionary<string, object>;
        if (json == null || json["error"] != null)
        {
            DialogManager.Instance.SetLabel ("Yes", "No", "閉じる");
            DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。\nもう一度お試しください。", delegate(bool result){});
            return;
        }
        // The count is cast straight to Int64, matching how the JSON parser returns whole numbers.
        long cardCount = (Int64)json["data"];
        int maxCardCount = int.Parse(PlayerPrefs.GetString("muser_max_card_count"));
        
        // Equal counts are allowed; e.g. max 100 with 100 cards opens the editor, while 101 sends
        // the player to CardBox.
        if (maxCardCount >= cardCount)
        {
            UnityEngine.Object.DontDestroyOnLoad(flag);
            GameObject node = GameObject.Find("BattleUserPlayerSideNode");
            UserBattleNode userNode = node.GetComponent<UserBattleNode>();
            // DeckEditKind, DeckEditNum and the return scene name are written before the load, so
            // the deck editor can read them and come back to this screen.
            PlayerPrefs.SetInt("DeckEditKind",1);
            int selectedDeckNum = 1;
            
            GameObject deckValue = GameObject.Find("DeckPullDown");
            UIPopupList popupList = deckValue.GetComponent<UIPopupList>();
        
            if (popupList.items.Count>0)
            {
                selectedDeckNum = int.Parse((string)userNode.tUserDeck["num"]);
            }

            PlayerPrefs.SetInt("DeckEditNum",selectedDeckNum);
            PlayerPrefs.SetString("DeckEditDetailReturnScene","EventBossAppear");
            Application.LoadLevel("DeckEditDetail");
        }
        else
        {
            DialogManager.Instance.SetLabel ("Yes", "No", "閉じる");
            DialogManager.Instance.ShowSubmitDialog("カードの所持数が、最大数を超えています。\nカード枚数を最大数以下にしてください。",
                delegate(bool result)
                {
                    Application.LoadLevel("CardBox");
                });
        }
    }

    public void backClick() {
        Application.LoadLevel("StageList");
    }

    //ボス戦が終了しているかの確認
    void eventInfoGet(string callback)
    {
        // Checks whether the current player appears among the result entries: if any entry's MUser
        // nickname equals the local nickname, the result scene loads; otherwise, including an
        // empty or unparsable reply, the end scene loads.
        ConnectDialog.Instance.CloseDialog();
        
        Dictionary<string, object> json = Json.Deserialize(callback) as Dictionary<string, object>;
        
        if (json != null)
        {
            IList data = json["data"] as IList;
            
            if (data != null)
            {
                foreach (IDictionary obj in data)
                {

                    IDictionary user = (IDictionary)obj["MUser"];
                    // The match is made by nickname, compared with the locally loaded user data
                    // rather than by id.
                    if(MUser.createLoadData().nickname.Equals(user["nickname"].ToString())){
                        Application.LoadLevel("EventBossResult");
                        return;
                    }
                }
            }
        }
        Application.LoadLevel("EventBossEnd");
    }


}
