/*
 * Runs a scripted treasure battle between the player's party and a chosen enemy user, then fetches
 * the stolen treasure's state from the server and decides the outcome. Start launches two
 * coroutines. ShowCharactersAndTreasureData parses the JSON detail strings kept by earlier scenes,
 * fills the ten portrait sprites and requests treasure data. ShowMessages leads into
 * ShowCharacterMove, which plays the attack animations and then waits on treasureDataPending
 * before calling BattleResult. The result request's callback shows the win or lose panel.
 * ClickPush destroys the kept nodes and picks the next scene depending on whether wonGotTreasure
 * is still set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class UserBattleSimulation : MonoBehaviour
{
	/// <summary>
	/// Static so the next scene can read it; it is null after a loss or failure and holds the steal
	/// response text after a win.
	/// </summary>
	public static TreasureNode wonGotTreasure;

	/// <summary>
	/// Filled only by ImplOnGetTreasureData; BattleResult treats null here as a failed treasure
	/// request.
	/// </summary>
	private IDictionary tUserTreasure;
	/// <summary>
	/// Server copy of the treasure, set in ImplOnGetTreasureData and read by BattleResult and
	/// ImplOnResult.
	/// </summary>
	private IDictionary mTreasure;
	private MUser enemyUser;

	public GameObject izasyutuzin;

	public GameObject pL;
	public GameObject p1;
	public GameObject p2;
	public GameObject p3;
	public GameObject p4;
	public GameObject eL;
	public GameObject e1;
	public GameObject e2;
	public GameObject e3;
	public GameObject e4;

	public GameObject sP;
	public GameObject sE;

	public GameObject rMW;
	public GameObject rML;

	/// <summary>
	/// True from the treasure request until its callback runs; ShowCharacterMove polls it so
	/// BattleResult never runs before tUserTreasure is filled.
	/// </summary>
	private bool treasureDataPending;
	/// <summary>
	/// Attack plus defence of each side; BattleResult compares the two sums.
	/// </summary>
	private int playerParamSum;
	private int enemyParamSum;

	// 勝敗
	private int status;

	// 背景
	private Sprite bg1;
	private Sprite bg2;
	private SpriteRenderer bg;
	private float bgChangeTime;

	void Awake ()
	{
		bg1 = Resources.Load<Sprite> ( "Images/userbattle1" );
		bg2 = Resources.Load<Sprite> ( "Images/userbattle2" );
		bg = GameObject.Find( "base_bg" ).GetComponent<SpriteRenderer>();

		// Stops any sound except the battle track; startBattleSound is called later in
		// ShowCharacterMove.
		Sound.Instance.stopSoundIgnoreBattle ();
	}

	void Start ()
	{
		// A fresh holder for the treasure won in this battle, filled partly now and partly by
		// ImplOnResult.
		GameObject empty = new GameObject();
		wonGotTreasure = empty.AddComponent<TreasureNode>();

		// This coroutine runs synchronously up to its only yield, so treasureDataPending is
		// already true before ShowMessages takes its first step.
		StartCoroutine("ShowCharactersAndTreasureData");
		StartCoroutine ( "ShowMessages" );
	}
	/// <summary>
	/// After one second shows the izasyutuzin object, fades it to alpha 0 over one second, and
	/// chains into the character animation.
	/// </summary>
	IEnumerator ShowMessages()
	{
		yield return new WaitForSeconds ( 1.0f );
		izasyutuzin.SetActive( true );

		iTween.FadeTo( izasyutuzin, iTween.Hash( "a", 0, "time", 1.0f ) );

		StartCoroutine ( "ShowCharacterMove" );

	}

	IEnumerator ShowCharacterMove()
	{
		yield return new WaitForSeconds ( 0.5f );

		Sound.Instance.startBattleSound ();

		yield return new WaitForSeconds ( 1.5f );

		// Random.Range with ints excludes the maximum, so percent is 1 to 9: values 1 to 3 give
		// one round (3 in 9), 4 to 8 give two rounds (5 in 9), and 9 gives three rounds (1 in 9).
		int percent = Random.Range ( 1, 10 );
		int count = 0;
		if ( percent <= 3 )
			count = 1;
		else if ( percent >= 4 && percent <= 8 )
			count = 2;
		else
			count = 3;

		// Each round plays every filled player slot's tween, then every filled enemy slot's tween,
		// each followed by 0.6 s; slots whose sprite is null are skipped.
		for ( int i = 0; i < count; i++ )
		{

			if( pL.GetComponent< UI2DSprite>().sprite2D != null )
			{
				pL.GetComponent<TweenPosition>().Play ();
				yield return new WaitForSeconds ( 0.6f );
			}
			if( p1.GetComponent< UI2DSprite>().sprite2D != null )
			{
				p1.GetComponent<TweenPosition>().Play ();
				yield return new WaitForSeconds ( 0.6f );
			}
			if( p2.GetComponent< UI2DSprite>().sprite2D != null )
			{
				p2.GetComponent<TweenPosition>().Play ();
				yield return new WaitForSeconds ( 0.6f );
			}
			if( p3.GetComponent< UI2DSprite>().sprite2D != null )
			{
				p3.GetComponent<TweenPosition>().Play ();
				yield return new WaitForSeconds ( 0.6f );
			}
			if( p4.GetComponent< UI2DSprite>().sprite2D != null )
			{
				p4.GetComponent<TweenPosition>().Play ();
				yield return new WaitForSeconds ( 0.6f );
			}

			// Raises enemy depth above the players before the enemies attack, so the moving enemy
			// sprites draw over the player sprites in NGUI.
			pL.GetComponent< UI2DSprite>().depth = 1;
			p1.GetComponent< UI2DSprite>().depth = 1;
			p2.GetComponent< UI2DSprite>().depth = 1;
			p3.GetComponent< UI2DSprite>().depth = 1;
			p4.GetComponent< UI2DSprite>().depth = 1;

			eL.GetComponent< UI2DSprite>().depth = 2;
			e1.GetComponent< UI2DSprite>().depth = 2;
			e2.GetComponent< UI2DSprite>().depth = 2;
			e3.GetComponent< UI2DSprite>().depth = 2;
			e4.GetComponent< UI2DSprite>().depth = 2;

			yield return new WaitForSeconds ( 1.0f );
			
			if( eL.GetComponent< UI2DSprite>().sprite2D != null)
			{
				eL.GetComponent<TweenPosition>().Play ();
				yield return new WaitForSeconds ( 0.6f );
			}
			if( e1.GetComponent< UI2DSprite>().sprite2D != null)
			{
				e1.GetComponent<TweenPosition>().Play ();
				yield return new WaitForSeconds ( 0.6f );
			}
			if( e2.GetComponent< UI2DSprite>().sprite2D != null)
			{
				e2.GetComponent<TweenPosition>().Play ();
				yield return new WaitForSeconds ( 0.6f );
			}
			if( e3.GetComponent< UI2DSprite>().sprite2D != null)
			{
				e3.GetComponent<TweenPosition>().Play ();
				yield return new WaitForSeconds ( 0.6f );
			}
			if( e4.GetComponent< UI2DSprite>().sprite2D != null)
			{
				e4.GetComponent<TweenPosition>().Play ();
				yield return new WaitForSeconds ( 0.6f );
			}

			// Swaps the depths back so the players draw on top in the next round.
			eL.GetComponent< UI2DSprite>().depth = 1;
			e1.GetComponent< UI2DSprite>().depth = 1;
			e2.GetComponent< UI2DSprite>().depth = 1;
			e3.GetComponent< UI2DSprite>().depth = 1;
			e4.GetComponent< UI2DSprite>().depth = 1;

			pL.GetComponent< UI2DSprite>().depth = 2;
			p1.GetComponent< UI2DSprite>().depth = 2;
			p2.GetComponent< UI2DSprite>().depth = 2;
			p3.GetComponent< UI2DSprite>().depth = 2;
			p4.GetComponent< UI2DSprite>().depth = 2;

			yield return new WaitForSeconds ( 1.0f );
		}

		// Blocks the result until the treasure callback has run; if the request never calls back,
		// the battle never ends.
		while ( treasureDataPending )
			yield return null;
		BattleResult ();
	}

	/// <summary>
	/// Flips the background between the two loaded sprites every 0.5 s of frame time.
	/// </summary>
	void Update()
	{
		bgChangeTime += Time.deltaTime;

		if( bgChangeTime >= 0.5f )
		{
			bgChangeTime = 0.0f;
			if( bg.sprite == bg1 )
				bg.sprite = bg2;
			else
				bg.sprite = bg1;
		}

	}

	/// <summary>
	/// Parses the kept JSON and assigns card sprites. It then starts the treasure request, which
	/// must come after enemyUser is built because the request sends enemyUser.id.
	/// </summary>
	IEnumerator ShowCharactersAndTreasureData()
	{
		var json = Json.Deserialize(TreasureBoxNext.keepSelectTreasureNode.mDetailText) as Dictionary<string, object>;
	
		// This local shadows the field of the same name and holds the treasure chosen in the
		// earlier scene. The field is filled later from the server response.
		IDictionary mTreasure = (IDictionary)json["MTreasure"];
		
		wonGotTreasure.mSeriesId			= (string)mTreasure [ "m_series_id" ];
		wonGotTreasure.mTreasureThumbZokusei	= (string)mTreasure [ "zokusei" ];
		wonGotTreasure.mTreasureThumbNum	= (string)mTreasure [ "num" ];
		
		// Both details are JSON objects; a missing player key yields null through the dictionary
		// indexer, which the checks below rely on.
		IDictionary enemyitem = (IDictionary)Json.Deserialize ( UserBattleSelectUser.keepUserBattleNode.mDetail );
		IDictionary playeritem = (IDictionary)Json.Deserialize ( UserBattleStandby.playerBattleNode.mDetail );
		

		IDictionary playertUserCard1 = null;
		IDictionary playermCard1 = null;
		IDictionary playertUserCard2 = null;
		IDictionary playermCard2 = null;
		IDictionary playertUserCard3 = null;
		IDictionary playermCard3 = null;
		IDictionary playertUserCard4 = null;
		IDictionary playermCard4 = null;
		IDictionary playermLeaderCard = null;
		
		// Player slots may be empty; an absent slot leaves its MCard null, and the matching sprite
		// is cleared below.
		playertUserCard1 = (IDictionary)playeritem[ "TUserCard1" ];
		if( playertUserCard1 != null )
			playermCard1 = (IDictionary)playertUserCard1 [ "MCard" ];
		playertUserCard2 = (IDictionary)playeritem[ "TUserCard2" ];
		if( playertUserCard2 != null )
			playermCard2 = (IDictionary)playertUserCard2 [ "MCard" ];
		playertUserCard3 = (IDictionary)playeritem[ "TUserCard3" ];
		if( playertUserCard3 != null )
			playermCard3 = (IDictionary)playertUserCard3 [ "MCard" ];
		playertUserCard4 = (IDictionary)playeritem[ "TUserCard4" ];
		if( playertUserCard4 != null )
			playermCard4 = (IDictionary)playertUserCard4 [ "MCard" ];
		
		// The player leader is read directly from TUserCard and its sprite id comes from
		// m_card_id, not from a nested MCard.
		playermLeaderCard = (IDictionary)playeritem[ "TUserCard" ];
		

		IDictionary enemytUserCard1 = null;
		IDictionary enemymCard1 = null;
		IDictionary enemytUserCard2 = null;
		IDictionary enemymCard2 = null;
		IDictionary enemytUserCard3 = null;
		IDictionary enemymCard3 = null;
		IDictionary enemytUserCard4 = null;
		IDictionary enemymCard4 = null;
		IDictionary enemymLeaderCard = null;
		IDictionary enemymCard = null;
		IDictionary enemymUser = null;



		// Two enemy layouts exist. With TUserCard there is only a leader, and the four slots stay
		// null. Otherwise all four slots are read without null checks, and the leader comes from
		// TUserLeaderCard.
		if(  enemyitem.Contains ( "TUserCard" ) )
		{
			enemymLeaderCard = (IDictionary)enemyitem[ "TUserCard" ];
			enemymCard		= (IDictionary)enemymLeaderCard [ "MCard" ];
			enemymUser	= (IDictionary)enemyitem [ "MUser" ];

		}
		else
		{
			enemytUserCard1 = (IDictionary)enemyitem[ "TUserCard1" ];
			enemymCard1 = (IDictionary)enemytUserCard1 [ "MCard" ];
			enemytUserCard2 = (IDictionary)enemyitem[ "TUserCard2" ];
			enemymCard2 = (IDictionary)enemytUserCard2 [ "MCard" ];
			enemytUserCard3 = (IDictionary)enemyitem[ "TUserCard3" ];
			enemymCard3 = (IDictionary)enemytUserCard3 [ "MCard" ];
			enemytUserCard4 = (IDictionary)enemyitem[ "TUserCard4" ];
			enemymCard4 = (IDictionary)enemytUserCard4 [ "MCard" ];
			
			enemymLeaderCard = (IDictionary)enemyitem[ "TUserLeaderCard" ];
			enemymCard		= (IDictionary)enemymLeaderCard [ "MCard" ];
			enemymUser	= (IDictionary)enemyitem [ "MUser" ];

		}

		// ユーザー情報
		if( playermLeaderCard != null )
			pL.GetComponent< UI2DSprite>().sprite2D = CardData.getSpriteForNormalSprite ( (string)playermLeaderCard [ "m_card_id" ] );
		else
			pL.GetComponent< UI2DSprite>().sprite2D = null;
		// A null sprite here is what makes ShowCharacterMove skip that slot's tween.
		if( playermCard1 != null )
			p1.GetComponent< UI2DSprite>().sprite2D = CardData.getThumbSpriteForNormalSprite ( (string)playermCard1 [ "id" ] );
		else
			p1.GetComponent< UI2DSprite>().sprite2D = null;
		if( playermCard2 != null )
			p2.GetComponent< UI2DSprite>().sprite2D = CardData.getThumbSpriteForNormalSprite ( (string)playermCard2 [ "id" ] );
		else
			p2.GetComponent< UI2DSprite>().sprite2D = null;		
		if( playermCard3 != null )
			p3.GetComponent< UI2DSprite>().sprite2D = CardData.getThumbSpriteForNormalSprite ( (string)playermCard3 [ "id" ] );
		else
			p3.GetComponent< UI2DSprite>().sprite2D = null;	
		if( playermCard4 != null )
			p4.GetComponent< UI2DSprite>().sprite2D = CardData.getThumbSpriteForNormalSprite ( (string)playermCard4 [ "id" ] );
		else
			p4.GetComponent< UI2DSprite>().sprite2D = null;	

		// 敵情報
		if( enemymLeaderCard != null )
			eL.GetComponent< UI2DSprite>().sprite2D = CardData.getSpriteForNormalSprite ( (string)enemymCard [ "id" ] );
		else
			eL.GetComponent< UI2DSprite>().sprite2D = null;
		if( enemymCard1 != null )
			e1.GetComponent< UI2DSprite>().sprite2D = CardData.getThumbSpriteForNormalSprite ( (string)enemymCard1 [ "id" ] );
		else
			e1.GetComponent< UI2DSprite>().sprite2D = null;
		if( enemymCard2 != null )
			e2.GetComponent< UI2DSprite>().sprite2D = CardData.getThumbSpriteForNormalSprite ( (string)enemymCard2 [ "id" ] );
		else
			e2.GetComponent< UI2DSprite>().sprite2D = null;		
		if( enemymCard3 != null )
			e3.GetComponent< UI2DSprite>().sprite2D = CardData.getThumbSpriteForNormalSprite ( (string)enemymCard3 [ "id" ] );
		else
			e3.GetComponent< UI2DSprite>().sprite2D = null;	
		if( enemymCard4 != null )
			e4.GetComponent< UI2DSprite>().sprite2D = CardData.getThumbSpriteForNormalSprite ( (string)enemymCard4 [ "id" ] );
		else
			e4.GetComponent< UI2DSprite>().sprite2D = null;	

		// Builds the enemy MUser from the parsed MUser object; its id is used by every later
		// server call.
		MUser mUser = MUser.createNew ();
		enemyUser = MUser.SetParams (mUser, (Dictionary < string, object>)enemymUser);

		// Example: player attack 120 and defence 80 give 200, and enemy 150 plus 50 gives 200, so
		// the player side is not weaker.
		playerParamSum = UserBattleStandby.playerBattleNode.sumAttack + UserBattleStandby.playerBattleNode.sumDefence;
		enemyParamSum = UserBattleSelectUser.keepUserBattleNode.sumAttack + UserBattleSelectUser.keepUserBattleNode.sumDefence;

		// 宝物
		treasureDataPending = true;
		// Uses the treasure id from the local treasure; the reply lands in ImplOnGetTreasureData.
		HttpApi.Instance.GetTreasureData( ImplOnGetTreasureData, enemyUser.id, (string)mTreasure["id"] );
		yield return null;
		
	}

	/// <summary>
	/// Clears the pending flag before parsing. A reply without data therefore still releases
	/// ShowCharacterMove, and BattleResult then takes its failure path.
	/// </summary>
	private void ImplOnGetTreasureData( string text )
	{
		treasureDataPending = false;
		Debug.Log (text);
		var json = Json.Deserialize(text) as Dictionary<string, object>;
		if ( json != null )
		{
			var data = json["data"] as IDictionary;
			if ( data != null )
			{
				tUserTreasure = ( IDictionary )data[ "TUserTreasure" ];
				mTreasure = ( IDictionary )data[ "MTreasure" ];

				// Spends 100 coins only once the treasure data has arrived.
				HttpApi.Instance.UseCoin( UseCoin, 100);
			}
		}
	}
	/// <summary>
	/// Stores the coin total returned by the server into the locally saved user.
	/// </summary>
	private void UseCoin( string text )
	{
		Debug.Log (text);
		var json = Json.Deserialize(text) as Dictionary<string, object>;
		if ( json != null )
		{
			var data = json["data"] as IDictionary;
			if ( data != null )
			{
				IDictionary resMUser = (IDictionary)data [ "MUser" ];	
				MUser mUser = MUser.createLoadData();
				mUser.coin = resMUser [ "coin" ].ToString ();
				MUser.SaveMUser(mUser);
			}
		}
	}
	/// <summary>
	/// Decides the outcome from the trap count and the parameter sums, fades out the losing side's
	/// sprites, and sends the matching request.
	/// </summary>
	void BattleResult()
	{
		// No treasure data: show the error dialog and leave the scene at once; ClickPush loads the
		// treasure select scene because wonGotTreasure is null.
		if( tUserTreasure == null )
		{
			wonGotTreasure = null;
			DialogManager.Instance.SetLabel( "Yes", "No", "閉じる" );
			DialogManager.Instance.ShowSubmitDialog( "処理に失敗しました。",
			                                        (bool result)=>{
				return;
			}
			);
			ClickPush();
			return;
		}
		int trapNum = int.Parse ( (string)tUserTreasure["trap_num"] );

		// A treasure with any trap always loses. Example: trap_num 1 with sums 300 against 200
		// gives -1; trap_num 0 with 200 against 200 gives 1.
		if ( trapNum <= 0 && playerParamSum >= enemyParamSum )
			status = 1;
		else
			status = -1;

		// Loaded saved user; its id identifies the player in the steal or trap request.
		MUser mUser = MUser.createLoadData();

		if ( status == 1 )
		{
			eL.GetComponent< TweenAlpha>().enabled = true;
			e1.GetComponent< TweenAlpha>().enabled = true;
			e2.GetComponent< TweenAlpha>().enabled = true;
			e3.GetComponent< TweenAlpha>().enabled = true;
			e4.GetComponent< TweenAlpha>().enabled = true;
			// Steal request; its reply is handled by ImplOnResult.
			HttpApi.Instance.TreasureSteal( ImplOnResult, mUser.id, enemyUser.id, (string)mTreasure["id"] );
		}
		else if( status == -1 )
		{
			pL.GetComponent< TweenAlpha>().enabled = true;
			p1.GetComponent< TweenAlpha>().enabled = true;
			p2.GetComponent< TweenAlpha>().enabled = true;
			p3.GetComponent< TweenAlpha>().enabled = true;
			p4.GetComponent< TweenAlpha>().enabled = true;
			// Trap request; its reply is handled by ImplOnUsedTrap.
			HttpApi.Instance.TreasureUseTrap( ImplOnUsedTrap, mUser.id, enemyUser.id, (string)mTreasure["id"] );
		}
	}

	/// <summary>
	/// On data, fills the win panel with the treasure thumbnail and name. Without data it clears
	/// wonGotTreasure, shows the error dialog and leaves.
	/// </summary>
	private void ImplOnResult ( string text )
	{
		var json = Json.Deserialize(text) as Dictionary<string, object>;
		if ( json != null )
		{
			var data = json["data"] as IDictionary;
			if ( data != null )
			{
				// won resutl panel
				rMW.SetActive ( true );
				UI2DSprite rMWImage = rMW.transform.FindChild("GetTreasure").GetComponent<UI2DSprite>();
				UILabel rMWTreasureName = rMW.transform.FindChild("GetTreasureName").GetComponent<UILabel>();
				
				// zokusei and num arrive as strings and are parsed to int for the thumbnail
				// lookup.
				rMWImage.sprite2D = TreasureData.getThumbSprite( (string)mTreasure [ "m_series_id" ],
				                                                 int.Parse ( (string)mTreasure [ "zokusei" ] ), int.Parse ( (string)mTreasure [ "num" ] ));
				rMWTreasureName.text = TreasureBox.keepTreasureNode.mSeriesName
						+ (string)mTreasure [ "name" ]
						+ "を勝ち取った！";
				
				// Keeps the full steal response on the won node for the next scene.
				wonGotTreasure.mDetailText = text;
				// Keeps the won node's object alive across the next scene load.
				DontDestroyOnLoad(wonGotTreasure);
			}
			else
			{
				// 宝物が見つからない場合合(データ登録失敗)
				wonGotTreasure = null;
				DialogManager.Instance.SetLabel( "Yes", "No", "閉じる" );
				DialogManager.Instance.ShowSubmitDialog( "処理に失敗しました。",
				                                        (bool result)=>{
					return;
				}
				);
				ClickPush();
				return;
			}
		}
	}

	/// <summary>
	/// A loss always clears the won treasure. With data the lose panel is shown; without it the
	/// error dialog appears and the scene is left.
	/// </summary>
	private void ImplOnUsedTrap ( string text )
	{
		wonGotTreasure = null;
		var json = Json.Deserialize(text) as Dictionary<string, object>;
		if ( json != null )
		{
			var data = json["data"] as IDictionary;
			if ( data != null )
			{
				// losed result panel
				rML.SetActive ( true );
				
			}
			else
			{
				DialogManager.Instance.SetLabel( "Yes", "No", "閉じる" );
				DialogManager.Instance.ShowSubmitDialog( "処理に失敗しました。",
				                                        (bool result)=>{
					return;
				}
				);
				ClickPush();
				return;
			}
		}

	}

	/// <summary>
	/// Destroys every node kept from earlier scenes plus the standby flag, then loads the result
	/// scene if a treasure was won, or returns to treasure selection otherwise.
	/// </summary>
	public void ClickPush ()
	{
		if ( TreasureBox.keepTreasureNode != null ) Destroy ( TreasureBox.keepTreasureNode.gameObject );
		if ( TreasureBoxNext.keepSelectTreasureNode != null ) Destroy ( TreasureBoxNext.keepSelectTreasureNode.gameObject );
		if ( UserBattleSelectUser.keepUserBattleNode != null ) Destroy ( UserBattleSelectUser.keepUserBattleNode.gameObject );
		if ( UserBattleStandby.playerBattleNode != null ) Destroy ( UserBattleStandby.playerBattleNode.gameObject );
		Destroy ( UserBattleStandby.flag );

		if ( wonGotTreasure != null )
		{
			Application.LoadLevel("UserBattleSelectResult");
		}
		else
		{
			Application.LoadLevel("UserBattleSelectTreasure");
		}
	}	
}
