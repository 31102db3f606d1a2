/*
 * Runs the gacha screen: it shows the player's cached stats, checks with the server whether the
 * season gacha button should appear, and handles the coin, rare and season draw buttons. Each
 * button sets isPressOK to false, asks the server for the held card count, and then goes through
 * card-limit, currency and confirmation checks before calling the matching draw API. Every draw
 * reply goes to ImplOnGotGacha, which uses selectGacha to pick the cost to subtract from the
 * locally saved user and the animation scene to load. The drawn card is kept in the static
 * keepCardNode for later scenes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class GachaMenu : MonoBehaviour
{
    /// <summary>
    /// Set just before each draw request and read in ImplOnGotGacha: 0 is the coin draw, 1 is the
    /// rare draw paid with tousei, 2 is the season draw, 3 is the rare draw paid with
    /// gacha_service.
    /// </summary>
    private int selectGacha = 0;
    private MUser user = null;

    /// <summary>
    /// Holds the last drawn card on a GameObject marked DontDestroyOnLoad, so it outlives the
    /// switch to the animation scene; Awake destroys it when this menu loads again.
    /// </summary>
    public static CardNode keepCardNode;

    // ガチャ種別
    public const int GACHA_TYPE_FIRST_NORMAL = 0;
    public const int GACHA_TYPE_NORMAL = 1;
    public const int GACHA_TYPE_FRIEND = 2;
    public const int GACHA_TYPE_RARE = 3;
    public GameObject seasonGacha; // シーズンガチャ(ボタン)

    // ダイアログタイプ
    private static Action<bool> okDelegate = null;
    private static Action<bool> yesDelegate = null;
    private static Action<bool> noDelegate = null;

    /// <summary>
    /// Stops a second tap from starting another request while one is in flight. It goes back to
    /// true only when a failure, cancel or shortage dialog closes; paths that load another scene
    /// leave it false.
    /// </summary>
    private bool isPressOK = true;

    void Awake()
    {
        // The previous draw's card object survives scene loads, so without this each return to the
        // menu would leave another one behind.
        if (keepCardNode != null) Destroy(keepCardNode.gameObject);

        // フッターをシーンの上に重ねて表示
        Application.LoadLevelAdditive("Footer");

        // BGMの挿入
        Sound.Instance.startMainSound();

        // ユーザー情報セット
        userInfoSet();
    }

	void Start ()
	{
        // Loading the footer additively keeps the menu objects and adds the shared footer on top.
        user = MUser.createLoadData();

        // クリックができなくなるので、ネットワークのダイアログを出しておく
        ConnectDialog.Instance.ShowDialog();

        // シーズンガチャが利用可能化どうかを確認
        HttpApi.Instance.IsEnableSeasonGacha(isEnableSeasonGacha);
	}
	
	// Update is called once per frame
	void Update ()
    {
	}

    /// <summary>
    /// シーズンガチャが利用可能化どうか
    /// </summary>
    /// <param name="callback"></param>
    private void isEnableSeasonGacha(string callback)
    {
        // ネットワークのダイアログを消しておく
        ConnectDialog.Instance.CloseDialog();

        // The reply's "data" value is turned into text and parsed as a bool, so "True" or "true"
        // shows the button. A reply that is not a JSON object leaves the button as it was, and
        // nothing here ever hides it.
        Dictionary<string, object> tJson = Json.Deserialize (callback) as Dictionary<string, object>;
        if (tJson != null)
        {
            if (Boolean.Parse(tJson["data"].ToString()))
            {
                // 利用可能なので表示する
                seasonGacha.SetActive(true);
            }
        }
    }

    /// <summary>
    /// [ B G ]コイン100枚消費ガチャ
    /// </summary>
    public void ClickGacha()
    {
        if (isPressOK)
        {
            isPressOK = false;
            ConnectDialog.Instance.ShowDialog();
            HttpApi.Instance.getTUserCardCount(ClickGachaCallback);
        }
    }
    // MiniJSON gives whole numbers as Int64; any other card count reply fails as a failed draw
    // does, and closing its dialog makes the draw buttons live again.
    private bool isCardCountFailed(Dictionary<string, object> tJson)
    {
        // Checked before the callers cast "data" to Int64, so the cast that follows the call
        // cannot fail on a well-formed object.
        if (tJson != null && tJson["data"] is Int64) return false;
        DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
        DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。", delegate(bool result) { isPressOK = true; });
        return true;
    }
    public void ClickGachaCallback(string callback)
    {
        ConnectDialog.Instance.CloseDialog();
        Dictionary<string, object> tJson = Json.Deserialize (callback) as Dictionary<string, object>;
        // On failure, the dialog's close handler re-enables the buttons, so the callback only
        // needs to return.
        if (isCardCountFailed(tJson)) return;
        Int64 cardCount = (Int64)tJson["data"];
        int cardMaxCount = int.Parse(PlayerPrefs.GetString("muser_max_card_count"));
        // The limit is strict, so a player must hold fewer cards than the stored maximum. For
        // example, with a maximum of 100, a count of 99 may draw, while a count of 100 goes to the
        // card box dialog.
        if (cardMaxCount > cardCount)
        {
            MUser mu = MUser.createLoadData();
            // The coin total comes from the locally saved user, not from the server reply, and it
            // is also the value passed to TryGacha.
            int nowCoin = int.Parse(mu.coin);

            // ガチャを引くのに必要な100コインあるかチェック
            if (nowCoin > 99)
            {
                // Windowsではダイアログ表示しない
                // -- モバゲー警告対応
                if (!SystemInfo.operatingSystem.Contains("Windows"))
                {
                    DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                    DialogManager.Instance.ShowSelectDialog("コイン100枚消費して\nガチャを引きますか？\n\n現在:" + mu.coin, delegate(bool result)
                    {
                        if (result)
                        {
                            // selectGacha is set only after the player confirms, so cancelling
                            // leaves the previous value in place, and no request is sent.
                            selectGacha = 0;

                            // ネットワークのダイアログを出しておく
                            ConnectDialog.Instance.ShowDialog();
                            HttpApi.Instance.TryGacha(ImplOnGotGacha, nowCoin);
                        }
                        else
                        {
                            isPressOK = true;
                        }
                    });
                }
                else
                {
                    selectGacha = 0;

                    // ネットワークのダイアログを出しておく
                    ConnectDialog.Instance.ShowDialog();
                    HttpApi.Instance.TryGacha(ImplOnGotGacha, nowCoin);
                }
            }
            else
            {
                DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                DialogManager.Instance.ShowSubmitDialog("コインが足りません。\n\n必要数:100", delegate(bool result)
                {
                    isPressOK = true;
                });
            }
        }
        else
        {
            DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
            // This close handler leaves isPressOK false, because it always loads the CardBox
            // scene.
            DialogManager.Instance.ShowSubmitDialog("カードの所持数が、最大数を超えています。\nカード枚数を最大数以下にしてください。", delegate(bool result)
            {
                Application.LoadLevel("CardBox");
            });
        }
    }

    /// <summary>
    /// [ B G ] 刀精5個消費ガチャ
    /// </summary>
    public void ClickRareGacha()
    {
        if (isPressOK)
        {
            isPressOK = false;
            ConnectDialog.Instance.ShowDialog();
            HttpApi.Instance.getTUserCardCount(ClickRareGachaCallback);
        }
    }
    public void ClickRareGachaCallback(string callback)
    {
        ConnectDialog.Instance.CloseDialog();
        Dictionary<string, object> tJson = Json.Deserialize (callback) as Dictionary<string, object>;
        if (isCardCountFailed(tJson)) return;
        Int64 cardCount = (Int64)tJson["data"];
        int cardMaxCount = int.Parse(PlayerPrefs.GetString("muser_max_card_count"));
        if (cardMaxCount > cardCount)
        {
            MUser mu = MUser.createLoadData();
            int tousei = int.Parse(mu.tousei_count);
            // Both tousei and gacha_service are parsed up front, because gacha_service is
            // preferred whenever it is above zero. For example, a player with 3 gacha_service and
            // 10 tousei draws on gacha_service and keeps the tousei.
            int gachaService = int.Parse(mu.gacha_service);

            if (gachaService > 0)
            {
                // Windowsではダイアログ表示しない
                // -- モバゲー警告対応
                if (!SystemInfo.operatingSystem.Contains("Windows"))
                {
                    DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                    DialogManager.Instance.ShowSelectDialog("刀精の代わりにサービスで\nガチャを引きますか？\n\n現在:" + mu.gacha_service, delegate(bool result)
                    {
                        if (result)
                        {
                            // Value 3 makes ImplOnGotGacha take one from gacha_service instead of
                            // five tousei, while still playing the rare animation.
                            selectGacha = 3;

                            // ネットワークのダイアログを出しておく
                            ConnectDialog.Instance.ShowDialog();
                            HttpApi.Instance.TryRareGachaUseGachaService(ImplOnGotGacha, gachaService);
                        }
                        else
                        {
                            isPressOK = true;
                        }
                    });
                }
                else
                {
                    selectGacha = 3;

                    // ネットワークのダイアログを出しておく
                    ConnectDialog.Instance.ShowDialog();
                    HttpApi.Instance.TryRareGachaUseGachaService(ImplOnGotGacha, gachaService);
                }

            }
            else if (tousei > 4)
            {
                // Windowsではダイアログ表示しない
                // -- モバゲー警告対応
                if (!SystemInfo.operatingSystem.Contains("Windows"))
                {
                    DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                    DialogManager.Instance.ShowSelectDialog("刀精5つ消費して\nガチャを引きますか？\n\n現在:" + mu.tousei_count, delegate(bool result)
                    {
                        if (result)
                        {
                            selectGacha = 1;

                            // ネットワークのダイアログを出しておく
                            ConnectDialog.Instance.ShowDialog();
                            HttpApi.Instance.TryRareGacha(ImplOnGotGacha, tousei);
                        }
                        else
                        {
                            isPressOK = true;
                        }
                    });
                }
                else
                {
                    selectGacha = 1;

                    // ネットワークのダイアログを出しておく
                    ConnectDialog.Instance.ShowDialog();
                    HttpApi.Instance.TryRareGacha(ImplOnGotGacha, tousei);
                }
            }
            else
            {
                DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                DialogManager.Instance.ShowSelectDialog("刀精が足りません。\n必要数:5\n\nショップに行きますか？", delegate(bool result)
                {
                    if(result)
                    {
                        // Going to the shop leaves isPressOK false, because the scene is replaced.
                        Application.LoadLevel("Shop");
                    }
                    else
                    {
                        isPressOK = true;
                    }
                });
            }
        }
        else
        {
            DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
            DialogManager.Instance.ShowSubmitDialog("カードの所持数が、最大数を超えています。\nカード枚数を最大数以下にしてください。", delegate(bool result)
            {
                Application.LoadLevel("CardBox");
            });
        }
    }

    /// <summary>
    /// [ B G ] シーズンガチャ 刀精5個消費
    /// </summary>
    public void ClickEventGacha()
    {
        if (isPressOK)
        {
            isPressOK = false;
            ConnectDialog.Instance.ShowDialog();
            HttpApi.Instance.getTUserCardCount(ClickEventGachaCallback);
        }
    }
    public void ClickEventGachaCallback(string callback)
    {
        ConnectDialog.Instance.CloseDialog();

        // Windowsではガチャ確率表示、最大所持数を確認しないで即ガチャを回す
        // -- モバゲー警告対応
        if (SystemInfo.operatingSystem.Contains("Windows"))
        {
            // Value 2 later takes five tousei, the same cost as value 1.
            selectGacha = 2;

            // ネットワークのダイアログを出しておく
            ConnectDialog.Instance.ShowDialog();
            HttpApi.Instance.TrySeasonGacha(ImplOnGotGacha, 9999);

            return;
        }

        Dictionary<string, object> tJson = Json.Deserialize (callback) as Dictionary<string, object>;
        if (isCardCountFailed(tJson)) return;
        Int64 cardCount = (Int64)tJson["data"];
        int cardMaxCount = int.Parse(PlayerPrefs.GetString("muser_max_card_count"));
        // Same strict limit as the other draws. A count equal to the maximum goes to the card box.
        if (cardMaxCount > cardCount)
        {
            MUser mu = MUser.createLoadData();
            int tousei = int.Parse(mu.tousei_count);
            if (tousei > 4)
            {
                DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                DialogManager.Instance.ShowSelectDialog("刀精5つ消費して\nガチャを引きますか？\n\n現在:" + mu.tousei_count, delegate(bool result)
                {
                    if (result)
                    {
                        selectGacha = 2;

                        // ネットワークのダイアログを出しておく
                        ConnectDialog.Instance.ShowDialog();
                        HttpApi.Instance.TrySeasonGacha(ImplOnGotGacha, tousei);
                    }
                    else
                    {
                        isPressOK = true;
                    }
                });
            }
            else
            {
                DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                DialogManager.Instance.ShowSelectDialog("刀精が足りません。\n必要数:5\n\nショップに行きますか？", delegate(bool result)
                {
                    if(result)
                    {
                        Application.LoadLevel("Shop");
                    }
                    else
                    {
                        isPressOK = true;
                    }
                });
            }
        }
        else
        {
            DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
            DialogManager.Instance.ShowSubmitDialog("カードの所持数が、最大数を超えています。\nカード枚数を最大数以下にしてください。", delegate(bool result)
            {
                Application.LoadLevel("CardBox");
            });
        }
    }


    /// <summary>
    /// ガチャ完了
    /// </summary>
    /// <param name="text"></param>
    private void ImplOnGotGacha(string text)
    {
        // ネットワークのダイアログを消しておく
        ConnectDialog.Instance.CloseDialog();

        Dictionary<string, object> tJson = Json.Deserialize (text) as Dictionary<string, object>;
        if (tJson != null)
        {
            // "data" must be an object for a draw to count. A reply whose "data" is missing or not
            // a dictionary falls through to the failure dialog.
            IDictionary tData = tJson["data"] as IDictionary;
            if (tData != null && !"null".Equals (tData.ToString()))
            {
                // A new, empty GameObject carries the card data. It is the object that Awake
                // destroys on the next visit to the menu.
                GameObject tNodeObject = new GameObject ();
                keepCardNode = tNodeObject.AddComponent<CardNode>();
                DontDestroyOnLoad(keepCardNode);

                // A draw reply needs both a TUserCard entry, with per-copy values such as level,
                // attack and costs, and an MCard entry, with shared values such as name, image and
                // reserv.
                IDictionary tCard = (IDictionary)tData["TUserCard"];
                IDictionary tMCard= (IDictionary)tData["MCard"];

                // Adding the values to an empty string turns them into strings, and a null value
                // becomes "". The reserv, is_leader and is_favorite reads use ToString directly,
                // so those values must be present.
                keepCardNode.tUserCardId = "" + tCard["id"];
                keepCardNode.mCardId = "" + tMCard["id"];
                keepCardNode.cardName = "" + tMCard["name"];
                keepCardNode.image = "" + tMCard["image"];
                keepCardNode.zokusei = "" + tMCard["zokusei"];
                keepCardNode.level = "" + tCard["level"];
                keepCardNode.shinka = "" + tMCard["shinka"];
                keepCardNode.rare = tMCard["reserv"].ToString();
                keepCardNode.attackArts = "" + tMCard["a_hissatu"];
                keepCardNode.defenceArts = "" + tMCard["d_hissatu"];
                keepCardNode.attack = "" + tCard["attack"];
                keepCardNode.defence = "" + tCard["defence"];
                keepCardNode.attackCost = "" + tCard["a_cost"];
                keepCardNode.defenceCost = "" + tCard["d_cost"];
                keepCardNode.mCharaCardId = "" + tMCard["char_id"];
                keepCardNode.comment = "" + tMCard["comment"];
                // The flags are true only for the exact text "1", so a value such as "true" reads
                // as false.
                keepCardNode.isLeader = tCard["is_leader"].ToString() == "1";
                keepCardNode.isFavorite = tCard["is_favorite"].ToString() == "1";

                // カード画像をダウンロードしておく
                CardDownload tCardDownload = GameObject.Find ("CardDownload").GetComponent<CardDownload> ();
                // The reserv value picks the download routine. Only "1" uses downloadCard; any
                // other value uses downloadCardForMaterial.
                if (tMCard["reserv"].ToString() == "1")
                {
                    tCardDownload.downloadCard (keepCardNode.mCardId, keepCardNode.image);
                }
                else
                {
                    tCardDownload.downloadCardForMaterial (keepCardNode.mCardId, keepCardNode.image);
                }

                // コインをガチャ分減らす
                MUser mu = MUser.createLoadData();
                // All three balances are parsed here even though each branch changes only one, so
                // every one of them must hold a number.
                int coin = int.Parse(mu.coin);
                int tousei = int.Parse(mu.tousei_count);
                int gachaService = int.Parse(mu.gacha_service);
                // The costs here match what each confirmation dialog stated. For example, a player
                // with 250 coins who made a coin draw is saved with 150 before GachaAnimation
                // loads.
                switch (selectGacha)
                {
                    case 0: // コイン消費ガチャ
                        coin = coin - 100;
                        mu.coin = coin.ToString();
                        // The user is saved before the scene load, so the next scene reads the
                        // reduced balance.
                        MUser.SaveMUser(mu);

                        Application.LoadLevel("GachaAnimation");
                        break;

                    case 1: // 刀精消費ガチャ
                        tousei = tousei - 5;
                        mu.tousei_count = tousei.ToString();
                        MUser.SaveMUser(mu);

                        Application.LoadLevel("RareGachaAnimation");
                        break;

                    case 2: // 刀精消費ガチャ(シーズンガチャ)
                        tousei = tousei - 5;
                        mu.tousei_count = tousei.ToString();
                        MUser.SaveMUser(mu);

                        Application.LoadLevel("RareGachaAnimation");
                        break;

                    case 3: // 刀精の代わりにサービスを消費するガチャ
                        gachaService = gachaService - 1;
                        mu.gacha_service = gachaService.ToString();
                        MUser.SaveMUser(mu);

                        Application.LoadLevel("RareGachaAnimation");
                        break;
                }
            }
            else
            {
                // This dialog covers a "data" value that is not a dictionary, or that prints as
                // "null".
                DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
                DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。", delegate(bool result)
                {
                    isPressOK = true;
                });
            }

        }
        else
        {
            // This dialog covers a reply that did not parse to a JSON object. Closing it makes the
            // draw buttons live again.
            DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
            DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。", delegate(bool result)
            {
                isPressOK = true;
            });
        }
    }

    /// <summary>
    /// ユーザー情報セット
    /// </summary>
    private void userInfoSet()
    {
        // This runs from Awake and reads only PlayerPrefs strings, so it shows values cached by
        // earlier scenes. Each label is found by its object name, which must exist in the loaded
        // scene.
        GameObject.Find("Level").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_level");
        GameObject.Find("coin").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_coin");
        GameObject.Find("attack").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_a_cost");
        GameObject.Find("defence").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_d_cost");
        // The HP label joins current and maximum HP, for example "30 / 50".
        GameObject.Find("hp").GetComponent<UILabel>().text = PlayerPrefs.GetString("NOW_HP") + " / " + PlayerPrefs.GetString("muser_hp");
        // The kaifuku label shows the stored tousei count.
        GameObject.Find("kaifuku").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_tousei_count");
    }
}
