/*
 * Lists candidate opponents for a user battle tied to the treasure chosen on the previous screen,
 * and hands the one the player picks to the standby scene. On start it creates a persistent
 * UserBattleNode, clears the scroll grid and requests random user decks from the server.
 * ImplOnDeckLoad receives the response and builds one clickable row per user, with summed card
 * stats. Clicking a row copies that row's data into the persistent node, starts the leader card
 * download and loads the standby scene. The static keepUserBattleNode is the shared state between
 * these steps and the next scene.
 */
using UnityEngine;
using MiniJSON;
using System.Collections;
using System.Collections.Generic;

public class UserBattleSelectUser : MonoBehaviour
{
    /// <summary>
    /// Carries the chosen opponent's data across scene loads; it is recreated in each Start and the
    /// previous one is destroyed in Awake.
    /// </summary>
    public static UserBattleNode keepUserBattleNode;
    GameObject emptyDisp;
    GameObject buttonUser;

    public UserBattleSelectUser()
    {
        
    }

    private void Awake(){
        // Removes the node left from an earlier visit so that only one persistent node exists
        // after Start builds a new one.
        if (keepUserBattleNode != null) Destroy(keepUserBattleNode.gameObject);
        Application.LoadLevelAdditive("Footer");
        Sound.Instance.startMainSound();
    }

    // Use this for initialization
    void Start()
    {   
        GameObject node = new GameObject("UserBattleNode");
        // Start runs after Awake, so the destroy above never hits the node created here.
        keepUserBattleNode = node.AddComponent<UserBattleNode>();
        // Keeps the new node alive through Application.LoadLevel so the standby scene can read it.
        GameObject.DontDestroyOnLoad(keepUserBattleNode);
        emptyDisp = GameObject.Find("emptyDisp");
        buttonUser = GameObject.Find("ButtonChangeUser");
        
        // The empty-result notice stays hidden until the server reply shows zero entries.
        emptyDisp.SetActive(false);

        Prepare();
        // Prepare must run first, so the grid is cleared before the request's rows are added.
        Search();
        
    }

    // Update is called once per frame
    void Update()
    {

    }


    /// <summary>
    /// Server callback for GetDeckAtRandomUser, called with the raw JSON text. It closes the
    /// loading dialog opened in Search before anything else, so the dialog closes even when the
    /// reply has no data.
    /// </summary>
    void ImplOnDeckLoad(string text)
    {        	
    	ConnectDialog.Instance.CloseDialog();

        GameObject obj = GameObject.Find("Scroll View");
        UIGrid grid = obj.GetComponent<UIGrid>();

        Dictionary<string, object> result = Json.Deserialize(text) as Dictionary<string, object>;

        if(result != null) 
        {   
            // data部分だけ抜き出し
            IList data = result["data"] as IList;

            // データ0検知
            if(data.Count > 0)
            {
                // With at least one user the change-user button is shown; with none, the empty
                // notice replaces it.
                emptyDisp.SetActive(false);
                buttonUser.SetActive(true);
            }
            else
            {
                emptyDisp.SetActive(true);
                buttonUser.SetActive(false);
            }

            // 各データの表示
            foreach (IDictionary dict in data)
            {
                // Totals restart for each user and collect the card stats parsed below.
                int sumCost = 0;
                int sumAttack = 0;
                int sumDefence = 0;


                IDictionary MUser = (IDictionary)dict["MUser"]; // プロフィール情報


                GameObject node = Resources.Load<GameObject>("Images/UserBattleSelectUser/BattleUserNode");
                GameObject.Instantiate(node, new Vector3(0,0,0), Quaternion.identity);
                UserBattleNode defendNode = node.GetComponent<UserBattleNode>();

                defendNode.mDetail = Json.Serialize(dict);

                IDictionary dict_MCard;
                IDictionary dict_TUserCard;
                // A reply holding a single "TUserCard" counts only that card. Otherwise four deck
                // cards plus the leader are summed. For example, costs "3", "3", "3", "3" plus a
                // leader cost of "5" give sumCost 17.
                if(dict.Contains("TUserCard"))
                {
                    dict_TUserCard = (IDictionary)dict["TUserCard"]; 
                    dict_MCard = (IDictionary)dict_TUserCard["MCard"];
                }
                else
                {
                    IDictionary TUserCard1 = (IDictionary)dict["TUserCard1"]; 
                    IDictionary TUserCard2 = (IDictionary)dict["TUserCard2"]; 
                    IDictionary TUserCard3 = (IDictionary)dict["TUserCard3"]; 
                    IDictionary TUserCard4 = (IDictionary)dict["TUserCard4"]; 
                    dict_TUserCard = (IDictionary)dict["TUserLeaderCard"]; 
                    dict_MCard = (IDictionary)dict_TUserCard["MCard"];
                    int convInt;
                    // A value that TryParse cannot read sets convInt to 0, so that card adds
                    // nothing to the sum.
                    int.TryParse((string)TUserCard1["d_cost"],out convInt);
                    sumCost = sumCost + convInt;
                    int.TryParse((string)TUserCard2["d_cost"],out convInt);
                    sumCost = sumCost + convInt;
                    int.TryParse((string)TUserCard3["d_cost"],out convInt);
                    sumCost = sumCost + convInt;
                    int.TryParse((string)TUserCard4["d_cost"],out convInt);
                    sumCost = sumCost + convInt;

                    int.TryParse((string)TUserCard1["attack"],out convInt);
                    sumAttack = sumAttack + convInt;
                    int.TryParse((string)TUserCard2["attack"],out convInt);
                    sumAttack = sumAttack + convInt;
                    int.TryParse((string)TUserCard3["attack"],out convInt);
                    sumAttack = sumAttack + convInt;
                    int.TryParse((string)TUserCard4["attack"],out convInt);
                    sumAttack = sumAttack + convInt;

                    int.TryParse((string)TUserCard1["defence"],out convInt);
                    sumDefence = sumDefence + convInt;
                    int.TryParse((string)TUserCard2["defence"],out convInt);
                    sumDefence = sumDefence + convInt;
                    int.TryParse((string)TUserCard3["defence"],out convInt);
                    sumDefence = sumDefence + convInt;
                    int.TryParse((string)TUserCard4["defence"],out convInt);
                    sumDefence = sumDefence + convInt;
                }

                // Adds the single card or the leader, whichever branch picked dict_TUserCard, on
                // top of the four deck cards.
                int convInt2;
                int.TryParse((string)dict_TUserCard["d_cost"],out convInt2);
                sumCost = sumCost + convInt2;
                int.TryParse((string)dict_TUserCard["attack"],out convInt2);
                sumAttack = sumAttack + convInt2;
                int.TryParse((string)dict_TUserCard["defence"],out convInt2);
                sumDefence = sumDefence + convInt2;

                UI2DSprite Thumb = node.transform.FindChild("thumb").GetComponent<UI2DSprite>();
                UILabel exp = node.transform.FindChild("exp").GetComponent<UILabel>();
                UILabel cost = node.transform.FindChild("cost").GetComponent<UILabel>();
                UILabel level = node.transform.FindChild("level").GetComponent<UILabel>();
                UILabel attack = node.transform.FindChild("attack").GetComponent<UILabel>();
                UILabel defence = node.transform.FindChild("defence").GetComponent<UILabel>();
                UILabel nickname = node.transform.FindChild("nickname").GetComponent<UILabel>();
                UI2DSprite attribute = node.transform.FindChild("attribute").GetComponent<UI2DSprite>();

                // Stores the raw card dictionaries and totals on the node component, so the click
                // handler can read them through the button's parameter object.
                defendNode.tUserDeck = (IDictionary)dict["TUserDeck"];
                defendNode.tUserCard1 = (IDictionary)dict["TUserCard1"];
                defendNode.tUserCard2 = (IDictionary)dict["TUserCard2"];
                defendNode.tUserCard3 = (IDictionary)dict["TUserCard3"];
                defendNode.tUserCard4 = (IDictionary)dict["TUserCard4"];
                defendNode.tUserLeaderCard = (IDictionary)dict["TUserLeaderCard"];
                defendNode.mLeaderCard = (IDictionary)dict_TUserCard["MCard"];
                defendNode.sumCost = sumCost;
                defendNode.sumAttack = sumAttack;
                defendNode.sumDefence = sumDefence;

				Thumb.sprite2D = CardData.getThumbSprite((string)dict_MCard["id"]);
				// Only cost and attack show computed totals. Defence is stored in sumDefence but
				// the label always shows "???".
				exp.text = "経験値:" + (string)MUser["exp"];
				cost.text = "コスト:" + sumCost;
				level.text = "Lv:" + (string)MUser["level"];
				attack.text = "攻撃力:" + sumAttack;
				defence.text = "防御力:???";
                nickname.text = "ニックネーム：" + (string)MUser["nickname"];

				// 属性の出しわけ
				if(dict_MCard["zokusei"].Equals("1"))
				{
					attribute.sprite2D = Resources.Load<Sprite>("Images/UserBattle/iconyuki");
				}
				else if(dict_MCard["zokusei"].Equals("2"))
				{
					attribute.sprite2D = Resources.Load<Sprite>("Images/UserBattle/icontuki");
				}
				else if(dict_MCard["zokusei"].Equals("3"))
				{
					attribute.sprite2D = Resources.Load<Sprite>("Images/UserBattle/iconhana");
				}

				// クリックイベントバインド
				UIButton button = node.GetComponent<UIButton>();
                List<EventDelegate> eventDelegates = new List<EventDelegate>();
                // NGUI calls ClickUserBattleStandby by name and passes node as its GameObject
                // argument, which lets the handler know which row was clicked.
                EventDelegate eventDelegate = new EventDelegate(this, "ClickUserBattleStandby");
                eventDelegates.Add(eventDelegate);
                eventDelegate.parameters[0].obj = node;
                // Assigning a fresh list replaces any onClick handlers that were already set,
                // instead of adding to them.
                button.onClick = eventDelegates;

				GameObject newGameObject = NGUITools.AddChild(obj, node);
                RectTransform rt = newGameObject.GetComponent<RectTransform>();

                // 表示倍率設定
                rt.localScale = new Vector3(256f, 256f, 256f);
            }
            // Runs once after all rows are added, so the grid lays them out in a single pass.
            grid.Reposition();
        }
    }

	/// <summary>
	/// Empties the result grid. Unity's Destroy takes effect at the end of the frame, so the old
	/// rows are still present briefly after this call.
	/// </summary>
	void Prepare()
	{
		GameObject obj = GameObject.Find("Scroll View");
		UIGrid grid = obj.GetComponent<UIGrid>();
		
		foreach (Transform n in grid.transform) {
			Destroy(n.gameObject);
		}
	}

	void Search()
	{
		// Reads the treasure selected on the earlier screen; this throws if no treasure node was
		// kept.
		TreasureNode selectNode = TreasureBoxNext.keepSelectTreasureNode;
		Dictionary<string, object> result = Json.Deserialize(selectNode.GetComponent<TreasureNode>().mDetailText) as Dictionary<string, object>;
		IDictionary MTreasure = (IDictionary)result["MTreasure"];

        // ローディング画面表示
        ConnectDialog.Instance.ShowDialog();

        // The treasure id from the selected node's MTreasure entry goes in the request, and the
        // reply is delivered to ImplOnDeckLoad.
        HttpApi.Instance.GetDeckAtRandomUser(ImplOnDeckLoad ,"2", "1", (string)MTreasure["id"]);
	}

    /// <summary>
    /// Re-runs the search for a new set of opponents, clearing the current rows first.
    /// </summary>
    public void ClickResearch()
    {
        Prepare();
		Search();
    }

    public void ClickReselectTreasure()
    {
        Application.LoadLevel("UserBattleSelectTreasure");
    }

    public void backButtonClick()
    {
        Application.LoadLevel("TreasureDetail");
    }

    /// <summary>
    /// obj is the row passed as the EventDelegate parameter. Its values are copied into the
    /// persistent node, because only that node survives the scene change.
    /// </summary>
    public void ClickUserBattleStandby(GameObject obj)
    {
        UserBattleNode defendNode = obj.GetComponent<UserBattleNode>();

        keepUserBattleNode.sumCost = defendNode.sumCost;
        keepUserBattleNode.sumAttack = defendNode.sumAttack;
        keepUserBattleNode.sumDefence = defendNode.sumDefence;
        keepUserBattleNode.mDetail = defendNode.mDetail;


        // カード情報の取得
        IDictionary dict = (IDictionary)Json.Deserialize(keepUserBattleNode.mDetail);
        IDictionary dict_TUserCard;
        IDictionary dict_MCard;
        if(dict.Contains("TUserCard"))
        {
            dict_TUserCard = (IDictionary)dict["TUserCard"]; 
            dict_MCard = (IDictionary)dict_TUserCard["MCard"];
        }
        else
        {
            dict_TUserCard = (IDictionary)dict["TUserLeaderCard"]; 
            dict_MCard = (IDictionary)dict_TUserCard["MCard"];
        }

		// Expects a GameObject named CardDownload in the loaded scenes; the card's id and image go
		// to its downloadCard method.
		CardDownload proc = GameObject.Find("CardDownload").GetComponent<CardDownload>();
        proc.downloadCard((string)dict_MCard["id"], (string)dict_MCard["image"]);

        // Loads the scene last, after the persistent node has been filled and the download has
        // been started.
        Application.LoadLevel("UserBattleStandby");
    }
}
