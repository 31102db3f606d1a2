/*
 * Drives the startup loading screen as a chain of callbacks: a parameter check, then the card,
 * zako, boss, background, sound and treasure lists, each stage requesting the next when it
 * finishes. Each stage downloads the files not yet marked done in PlayerPrefs into folders under
 * persistentDataPath, saves each file's path in PlayerPrefs and sets a done flag so later launches
 * skip it. Progress is shown by lowering a slider stage by stage and printing 100 minus its value
 * as a percentage. A stage pauses now and then through a 0.5 s coroutine that re-runs it with the
 * same JSON. After the last stage, the locally saved user decides between first-time setup,
 * zokusei setup and a server login.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Loading : MonoBehaviour {

	string userId;
	GameObject connect;
	GameObject wait;
	private UILabel percent;
	private UISlider progressslide;
	/// <summary>
	/// Each holds one item's share of the slider for its stage: the stage's total share divided by
	/// the item count, e.g. 0.2 over 40 cards gives 0.005 per card.
	/// </summary>
	private float cardperprogress, zakoperprogress, bgperprogress, bossperprogress, treasureperprogress, soundperprogress;

	void Awake()
	{
		PlayerPrefs.SetInt ("BOSS_BATTLE_SUSPEND_DATA", 0);
		connect = GameObject.Find("connect");
		wait = GameObject.Find("wait");
		// Find returns null when no object has that name, so the scene needs objects named percent
		// and ProgressBar carrying these components, or Awake throws.
		percent = GameObject.Find("percent").GetComponent<UILabel>();
		progressslide = GameObject.Find ("ProgressBar").GetComponent<UISlider> ();
	}

	// Use this for initialization
	void Start () {
		// Keeps the display on while the download chain runs, which can span many 0.5 s pauses.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		// Starts the chain; nothing moves on until parameterGet is called back.
		HttpApi.Instance.getParameter(parameterGet);
	}
    
    /// <summary>
    /// Checks server parameters before any download. Maintenance mode or an outdated Android build
    /// leaves for another scene; otherwise, including when the reply is not a JSON object or has no
    /// data object, it goes on to the card list.
    /// </summary>
    void parameterGet(string callback)
    {
        Dictionary<string, object> _dic = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
        if (_dic != null)
        {
            System.Collections.IDictionary _data = _dic["data"] as System.Collections.IDictionary;
            if (_data != null)
            {
                // Only a MAINTENANCE value of 1 stops the chain here; any other integer falls
                // through.
                if (int.Parse(_data["MAINTENANCE"].ToString()) == 1)
                {
                    Application.LoadLevel("Maintenance");
                    return;
                }
                if (SystemInfo.operatingSystem.Contains("Android"))
                {
                    int versionCodeServer = int.Parse(_data["ANDROID_VERSION_CODE"].ToString());
                    // Reads the installed build's versionCode from the Android package manager
                    // through JNI calls on the current activity.
                    AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                    AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
                    AndroidJavaObject packageManager = context.Call<AndroidJavaObject>("getPackageManager");
                    AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", context.Call<string>("getPackageName"), packageManager.GetStatic<int>("GET_ACTIVITIES"));
                    int versionCode = packageInfo.Get<int>("versionCode");
                    // Strictly lower only: installed 12 against server 13 goes to Update, while 13
                    // against 13 goes on. The URL is stored first so the Update scene can read it
                    // from PlayerPrefs.
                    if (versionCode < versionCodeServer)
                    {
                        PlayerPrefs.SetString("ANDROID_URL", _data["ANDROID_URL"].ToString());
                        Application.LoadLevel("Update");
                        return;
                    }
                }
            }
            
        }
        
        HttpApi.Instance.getMCardList(cardInfoGet);
    }

	/// <summary>
	/// Downloads card thumbnails in batches. Each call walks the whole list and skips cards whose
	/// done flag is 1. Once the successes add up to at least 0.01, it moves the slider, schedules
	/// itself again after 0.5 s with the same JSON and returns, and the re-run skips what this run
	/// finished. Only a full pass that never reaches the threshold falls through to the next stage.
	/// </summary>
	void cardInfoGet(string callback)
	{
        Debug.Log(callback);
		Dictionary<string, object> _dic = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		if(_dic != null){
			IList _datas = _dic ["data"] as IList;
            // 0.2 is the card stage's share. With 10 cards each success adds 0.02, so every
            // download triggers a pause; with 100 cards each adds 0.002, so about five are needed.
            cardperprogress = ((float)0.2 / _datas.Count);
            float addPer = 0;
            foreach (System.Collections.IDictionary _data in _datas)
			{
				var MCard = _data["MCard"] as System.Collections.IDictionary;
				// The done flag is MCardThumDownload plus id, separate from the path key
				// MCardThumb plus id that DownloadThumb writes.
				if(PlayerPrefs.GetInt("MCardThumDownload"+MCard["id"]) != 1){
					bool iFlg = true;
					if(!DownloadThumb(MCard["thumb"].ToString(),MCard["id"].ToString())){
						iFlg = false;
					}
					// A failed download leaves the flag unset and adds nothing, so that card is
					// tried again on the next pass or the next launch.
					if(iFlg){
						PlayerPrefs.SetInt("MCardThumDownload"+MCard["id"],1);
						addPer += cardperprogress;
					}
                    if (addPer >= 0.01f)
                    {
                        // The shown percent is 100 minus the truncated slider value times 100,
                        // e.g. a value of 0.75 shows 25%.
                        progressslide.value -= addPer;
                        percent.text = (100 - (int)(progressslide.value * 100)) + "%";
                        StartCoroutine(waitSecondCardDownload(callback));
                        return;
                    }
				}
			}
		}
		// Each stage ends by setting an absolute value, which corrects drift from the step
		// decrements: 0.8 after cards, then 0.6, 0.4, 0.2, 0.1, and 0 after treasure.
		progressslide.value = (float)0.8;
		percent.text = "20%";
		HttpApi.Instance.getMZakoList(zakoInfoGet);
	}

	/// <summary>
	/// Same batching as cardInfoGet for zako images, using MZako plus id as the done flag and 0.2
	/// of the slider.
	/// </summary>
	void zakoInfoGet(string callback)
	{
		Dictionary<string, object> _dic = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		if(_dic != null){
			IList _datas = _dic ["data"] as IList;
			zakoperprogress = ((float)0.2 / _datas.Count);
            float addPer = 0;
            foreach (System.Collections.IDictionary _data in _datas)
			{
				var MZako = _data["MZako"] as System.Collections.IDictionary;
				if(PlayerPrefs.GetInt("MZako"+MZako["id"]) !=1){
					bool iFlg = true;
					if(!DownloadZako(MZako["filename"].ToString(),MZako["id"].ToString())){
						iFlg = false;
					}	
					if(iFlg){
						PlayerPrefs.SetInt("MZako"+MZako["id"],1);
						addPer += zakoperprogress;
					}
                    if (addPer >= 0.01f)
                    {
                        progressslide.value -= addPer;
                        percent.text = (100 - (int)(progressslide.value * 100)) + "%";
                        StartCoroutine(waitSecondZakoDownload(callback));
                        return;
                    }
				}
			}
		}
		progressslide.value = (float)0.6;
		percent.text = "40%";
		HttpApi.Instance.getMBossList(bossInfoGet);
	}

	/// <summary>
	/// Same batching for boss images, using MBoss plus id as the done flag and 0.2 of the slider.
	/// </summary>
	void bossInfoGet(string callback)
	{
		Dictionary<string, object> _dic = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		if(_dic != null){
			IList _datas = _dic ["data"] as IList;
			bossperprogress = ((float)0.2 / _datas.Count);
            float addPer = 0;
            foreach (System.Collections.IDictionary _data in _datas)
			{
				var MBoss = _data["MBoss"] as System.Collections.IDictionary;
				if(PlayerPrefs.GetInt("MBoss"+MBoss["id"]) != 1){
					bool iFlg = true;
					if(!DownloadBoss(MBoss["filename"].ToString(),MBoss["id"].ToString())){
						iFlg = false;
					}
					if(iFlg){
						PlayerPrefs.SetInt("MBoss"+MBoss["id"],1);
						addPer += bossperprogress;
					}
                    if (addPer >= 0.01f)
                    {
                        progressslide.value -= addPer;
                        percent.text = (100 - (int)(progressslide.value * 100)) + "%";
                        StartCoroutine(waitSecondBossDownload(callback));
                        return;
                    }
				}
			}
		}
		progressslide.value = (float)0.4;
		percent.text = "60%";
		HttpApi.Instance.getMBackGroundList(backgroundInfoGet);
	}

	/// <summary>
	/// Same batching for background images, using MBackground plus id as the done flag and 0.2 of
	/// the slider.
	/// </summary>
	void backgroundInfoGet(string callback)
	{
		Dictionary<string, object> _dic = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		if(_dic != null){
			IList _datas = _dic ["data"] as IList;
			bgperprogress = ((float)0.2 / _datas.Count);
            float addPer = 0;
            foreach (System.Collections.IDictionary _data in _datas)
			{
				var MBackground = _data["MBackground"] as System.Collections.IDictionary;
				if(PlayerPrefs.GetInt("MBackground"+MBackground["id"]) != 1){
					bool iFlg = true;
					if(!DownloadBackground(MBackground["filename"].ToString(),MBackground["id"].ToString())){
						iFlg = false;
					}	
					if(iFlg){
						PlayerPrefs.SetInt("MBackground"+MBackground["id"],1);
						addPer += bgperprogress;
					}
                    if (addPer >= 0.01f)
                    {
                        progressslide.value -= addPer;
                        percent.text = (100 - (int)(progressslide.value * 100)) + "%";
                        StartCoroutine(waitSecondBGDownload(callback));
                        return;
                    }

				}
			}
		}
		progressslide.value = (float)0.2;
		percent.text = "80%";
		HttpApi.Instance.getMSoundList(soundInfoGet);
	}

	/// <summary>
	/// Same batching for sounds, using MSound plus id as the done flag and only 0.1 of the slider,
	/// e.g. 4 sounds give 0.025 each.
	/// </summary>
	void soundInfoGet(string callback)
	{
		Dictionary<string, object> _dic = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		if(_dic != null){
			IList _datas = _dic ["data"] as IList;
			soundperprogress = ((float)0.1 / _datas.Count);
            float addPer = 0;
            foreach (System.Collections.IDictionary _data in _datas)
			{
				var MSound = _data["MSound"] as System.Collections.IDictionary;
				if(PlayerPrefs.GetInt("MSound"+MSound["id"]) != 1){
					bool iFlg = true;
					if(!DownloadSound(MSound["filename"].ToString(),MSound["id"].ToString())){
						iFlg = false;
					}
					if(iFlg){
						PlayerPrefs.SetInt("MSound"+MSound["id"],1);
						addPer += soundperprogress;
					}
                    if (addPer >= 0.01f)
                    {
                        progressslide.value -= addPer;
                        percent.text = (100- (int)(progressslide.value * 100)) + "%";
                        StartCoroutine(waitSecondSoundDownload(callback));
                        return;
                    }
				}
			}
		}
		progressslide.value = (float)0.1;
		percent.text = "90%";
		HttpApi.Instance.getMTreasureList(treasureInfoGet);
	}

	/// <summary>
	/// Same batching for treasure images with a 0.1 share; it is the last stage, so its
	/// fall-through also chooses where the user goes next.
	/// </summary>
	void treasureInfoGet(string callback)
	{
		Dictionary<string, object> _dic = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		if(_dic != null){
			IList _datas = _dic ["data"] as IList;
			treasureperprogress = ((float)0.1 / _datas.Count);
            float addPer = 0;
            foreach (System.Collections.IDictionary _data in _datas)
			{
				var MTreasure = _data["MTreasure"] as System.Collections.IDictionary;
				if(PlayerPrefs.GetInt("MTreasure"+MTreasure["id"]) != 1){
					bool iFlg = true;
					// The stored path is keyed by series, zokusei and num, while the done flag
					// still uses id.
					if(!DownloadTreasure(MTreasure["image"].ToString(),MTreasure["m_series_id"].ToString(),MTreasure["zokusei"].ToString(),MTreasure["num"].ToString())){
						iFlg = false;
					}	
					if(iFlg){
						PlayerPrefs.SetInt("MTreasure"+MTreasure["id"],1);
						addPer += treasureperprogress;
					}
                    if (addPer >= 0.01f)
                    {
                        progressslide.value -= addPer;
                        percent.text = (100 - (int)(progressslide.value * 100)) + "%";
                        StartCoroutine(waitSecondTreasureDownload(callback));
                        return;
                    }
				}
			}
		}
		progressslide.value = (float)0;
		percent.text = "100%";
        // The locally saved user picks the next step: no id means first-time setup, an id without
        // zokusei means zokusei setup, and both present means login.
        MUser _user = MUser.createLoadData();
        if (_user.id == null || _user.id.Length == 0)
        {
            // Coroutines started by name must match the method name exactly; renaming FirstTimeTop
            // or ZokuseiSetting breaks these calls at run time with no compile error.
            StartCoroutine("FirstTimeTop");
        }
        else if (_user.zokusei == null || _user.zokusei.Length == 0)
        {
            StartCoroutine("ZokuseiSetting");
        }else{
            HttpApi.Instance.login_update(ImplOnLogin);
		}
	}

	/// <summary>
	/// Like every Download method, it fetches one file from Const.API_URL and writes it only if the
	/// resolved path stays inside the target folder. It then records the path in PlayerPrefs and
	/// returns true. A request error or a path outside the folder returns false without writing.
	/// </summary>
	bool DownloadNormal(string filename,string cardId)
	{
		Debug.Log("DownloadNormal "+filename);
		WWW loader = new WWW(Const.API_URL+"img/normal/"+filename+".png");
		while (!loader.isDone) {
			StartCoroutine(waitSecond());
		}
		if (loader.error == null){
			string _path = 	Application.persistentDataPath +"/alpha/" + filename +".png";
			// Filenames come from the server, so a name such as ../x resolves outside the folder
			// and is refused before anything is written.
			if (!IsInsideFolder(Application.persistentDataPath +"/alpha", _path)){
				Debug.Log ("DownloadNormal write fail "+filename);
				return false;
			}
			// CreateDirectory returns without error when the folder already exists, so it can run
			// for every file.
			System.IO.Directory.CreateDirectory (Application.persistentDataPath +"/alpha");
			System.IO.File.WriteAllBytes (_path, loader.bytes);
			Debug.Log ("DownloadNormal write success "+filename);
			PlayerPrefs.SetString("MCardNormal"+cardId, _path);
			return true;
		}else{
			Debug.Log ("DownloadNormal write fail "+filename);
			return false;
		}
	}

	bool DownloadAlpha(string filename,string cardId)
	{
		Debug.Log("DownloadAlpha "+filename);
		WWW loader = new WWW(Const.API_URL+"img/alpha/"+filename+".png");
		
		while (!loader.isDone) {
			StartCoroutine(waitSecond());
		}
		if (loader.error == null){
			string _path = 	Application.persistentDataPath +"/normal/" + filename +".png";
			if (!IsInsideFolder(Application.persistentDataPath +"/normal", _path)){
				Debug.Log ("DownloadAlpha write fail "+filename);
				return false;
			}
			System.IO.Directory.CreateDirectory (Application.persistentDataPath +"/normal");
			System.IO.File.WriteAllBytes (_path, loader.bytes);
			Debug.Log ("DownloadAlpha write success "+filename);
			PlayerPrefs.SetString("MCardAlpha"+cardId, _path);
			return true;
		}else{
			Debug.Log ("DownloadAlpha write fail "+filename);
			return false;
		}
	}

	/// <summary>
	/// The only download used by the card stage; the path goes under MCardThumb plus cardId for
	/// later lookup.
	/// </summary>
	bool DownloadThumb(string filename,string cardId)
	{
		Debug.Log("DownloadThumb "+filename);
		WWW loader = new WWW(Const.API_URL+"img/thumb/"+filename+".png");
		
		while (!loader.isDone) {
			StartCoroutine(waitSecond());
		}
		if (loader.error == null){
			string _path = 	Application.persistentDataPath +"/thumb/" + filename +".png";
			if (!IsInsideFolder(Application.persistentDataPath +"/thumb", _path)){
				Debug.Log ("DownloadThumb write fail "+filename);
				return false;
			}
			System.IO.Directory.CreateDirectory (Application.persistentDataPath +"/thumb");
			System.IO.File.WriteAllBytes (_path, loader.bytes);
			Debug.Log ("DownloadThumb write success "+filename);
			PlayerPrefs.SetString("MCardThumb"+cardId, _path);
			return true;
		}else{
			Debug.Log ("DownloadThumb write fail "+filename);
			return false;
		}
	}
	
	bool DownloadBackground(string filename,string Id)
	{
		Debug.Log("DownloadBackground "+filename);
		WWW loader = new WWW(Const.API_URL+"img/background/"+filename+".png");
		while (!loader.isDone) {
			StartCoroutine(waitSecond());
		}
		if (loader.error == null){
			string _path = 	Application.persistentDataPath +"/background/" + filename +".png";
			if (!IsInsideFolder(Application.persistentDataPath +"/background", _path)){
				Debug.Log ("DownloadBackground write fail "+filename);
				return false;
			}
			System.IO.Directory.CreateDirectory (Application.persistentDataPath +"/background");
			System.IO.File.WriteAllBytes (_path, loader.bytes);
			Debug.Log ("DownloadBackground write success "+filename);
			PlayerPrefs.SetString("MBackgroundImage"+Id, _path);
			return true;
		}else{
			Debug.Log ("DownloadBackground write fail "+filename);
			return false;
		}
	}

	bool DownloadSound(string filename,string Id)
	{
		Debug.Log("DownloadSound "+filename);
		// Sound filenames are used as given, with no .png suffix added to the URL or the saved
		// path.
		WWW loader = new WWW(Const.API_URL+"sounds/"+filename);
		while (!loader.isDone) {
			StartCoroutine(waitSecond());
		}
		if (loader.error == null){
			string _path = 	Application.persistentDataPath +"/sounds/" + filename;
			if (!IsInsideFolder(Application.persistentDataPath +"/sounds", _path)){
				Debug.Log ("DownloadSound write fail "+filename);
				return false;
			}
			System.IO.Directory.CreateDirectory (Application.persistentDataPath +"/sounds");
			System.IO.File.WriteAllBytes (_path, loader.bytes);
			Debug.Log ("DownloadSound write success "+filename);
			PlayerPrefs.SetString("MSoundImage"+Id, _path);
			return true;
		}else{
			Debug.Log ("DownloadSound write fail "+filename);
			return false;
		}
	}

	bool DownloadZako(string filename,string Id)
	{
		Debug.Log("DownloadZako "+filename);
		WWW loader = new WWW(Const.API_URL+"img/zako/"+filename+".png");
		while (!loader.isDone) {
			StartCoroutine(waitSecond());
		}
		if (loader.error == null){
			string _path = 	Application.persistentDataPath +"/zako/" + filename +".png";
			if (!IsInsideFolder(Application.persistentDataPath +"/zako", _path)){
				Debug.Log ("DownloadZako write fail "+filename);
				return false;
			}
			System.IO.Directory.CreateDirectory (Application.persistentDataPath +"/zako");
			System.IO.File.WriteAllBytes (_path, loader.bytes);
			Debug.Log ("DownloadZako write success "+filename);
			PlayerPrefs.SetString("MZakoImage"+Id, _path);
			return true;
		}else{
			Debug.Log ("DownloadZako write fail "+filename);
			return false;
		}
	}

	bool DownloadBoss(string filename,string Id)
	{
		Debug.Log("DownloadBoss "+filename);
		WWW loader = new WWW(Const.API_URL+"img/boss/"+filename+".png");
		while (!loader.isDone) {
			StartCoroutine(waitSecond());
		}
		if (loader.error == null){
			string _path = 	Application.persistentDataPath +"/boss/" + filename +".png";
			if (!IsInsideFolder(Application.persistentDataPath +"/boss", _path)){
				Debug.Log ("DownloadBoss write fail "+filename);
				return false;
			}
			System.IO.Directory.CreateDirectory (Application.persistentDataPath +"/boss");
			System.IO.File.WriteAllBytes (_path, loader.bytes);
			Debug.Log ("DownloadBoss write success "+filename);
			PlayerPrefs.SetString("MBossImage"+Id, _path);
			return true;
		}else{
			Debug.Log ("DownloadBoss write fail "+filename);
			return false;
		}
	}

	bool DownloadTreasure(string filename,string series_id,string zokusei,string num)
	{
		Debug.Log("DownloadTreasure "+filename);
		WWW loader = new WWW(Const.API_URL+"img/treasure/"+filename+".png");
		while (!loader.isDone) {
			StartCoroutine(waitSecond());
		}
		if (loader.error == null){
			string _path = Application.persistentDataPath +"/treasure/" + filename +".png";
			if (!IsInsideFolder(Application.persistentDataPath +"/treasure", _path)){
				Debug.Log ("DownloadTreasure write fail "+filename);
				return false;
			}
			System.IO.Directory.CreateDirectory (Application.persistentDataPath +"/treasure");
			System.IO.File.WriteAllBytes (_path, loader.bytes);
			Debug.Log ("DownloadTreasure write success "+filename);
			// E.g. series 3, zokusei 2, num 1 gives the key MTreasuerThumb3zokusei2num1, spelling
			// as it stands.
			PlayerPrefs.SetString("MTreasuerThumb"+series_id+"zokusei"+zokusei+"num"+num, _path);
			return true;
		}else{
			Debug.Log ("DownloadTreasure write fail "+filename);
			return false;
		}
	}

	private static bool IsInsideFolder(string folder, string path)
	{
		// Resolving both paths to absolute form collapses .. segments before the comparison. The
		// appended separator stops a sibling such as thumb2/a.png from passing for the folder
		// thumb, and the ordinal check is case-sensitive.
		string root = System.IO.Path.GetFullPath(folder).TrimEnd('/', '\\') + System.IO.Path.DirectorySeparatorChar;
		return System.IO.Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
	}

	/// <summary>
	/// Delayed login that does the same thing as the direct call in treasureInfoGet; OK on the
	/// connection failure dialog starts it again.
	/// </summary>
	IEnumerator Login()
	{
        yield return new WaitForSeconds(3.0f);
		HttpApi.Instance.login_update(ImplOnLogin);
	}	

	//ログイン
	void ImplOnLogin(string text){
		// A null or empty reply counts as a connection failure. Otherwise, an error object in the
		// reply sends the user back to zokusei setting; with no error, the server's MUser data
		// updates the locally saved user.
		Debug.Log (text);
		if (text != null && text.Length != 0) {
			MUser _muser = MUser.createLoadData ();
			Dictionary<string, object> _dic = MiniJSON.Json.Deserialize (text) as Dictionary<string, object>;
			var _error = (Dictionary<string, object>)_dic ["error"];
			if(_error == null){ 
				var _data = (Dictionary<string, object>)_dic ["data"];
				var _dataMUser = (Dictionary<string, object>)_data ["MUser"];
				// The updated user is saved before MyPage loads, so the next scene reads the
				// server's values.
				_muser = MUser.SetParams (_muser, _dataMUser);
				MUser.SaveMUser (_muser);
				Application.LoadLevel ("MyPage");
			} else {
				DialogManager.Instance.SetLabel("OK", "CANCEL", "閉じる");
				DialogManager.Instance.ShowSubmitDialog("エラーが発生しました、初めからやり直してください", result => 
				{
					Application.LoadLevel("ZokuseiSetting");
				});
				Debug.Log ("FATAL ERROR");
			}
		} else {
			DialogManager.Instance.SetLabel("OK", "CANCEL", "閉じる");
			DialogManager.Instance.ShowSubmitDialog("通信に失敗しました、もう一度やり直してください", result => 
			{
				// Restarted by name, so the Login method name must stay as it is; each retry waits
				// 3 s, and another failure brings this dialog back.
				StartCoroutine("Login");
			});
			Debug.Log ("CONNECTION ERROR");
		}
	}

    /// <summary>
    /// Switches scene 3 s after treasureInfoGet starts it by name.
    /// </summary>
    IEnumerator ZokuseiSetting()
    {
        yield return new WaitForSeconds(3.0f);
        Application.LoadLevel("ZokuseiSetting");
    }

    /// <summary>
    /// Switches scene 3 s after treasureInfoGet starts it by name, used when no saved user id
    /// exists.
    /// </summary>
    IEnumerator FirstTimeTop()
    {
        yield return new WaitForSeconds(3.0f);
        Application.LoadLevel("FirstTimeTop");
    }

    IEnumerator waitSecond()
    {
        yield return new WaitForSeconds(3.0f);
    }

    /// <summary>
    /// Each waitSecond…Download coroutine lets frames render the new slider and percent for 0.5 s,
    /// then re-runs its stage with the original JSON. Items finished so far are skipped through
    /// their PlayerPrefs flags.
    /// </summary>
    IEnumerator waitSecondCardDownload(string callback)
    {
        yield return new WaitForSeconds(0.5f);
        cardInfoGet(callback);
    }

    IEnumerator waitSecondZakoDownload(string callback)
    {
        yield return new WaitForSeconds(0.5f);
        zakoInfoGet(callback);
    }

    IEnumerator waitSecondBossDownload(string callback)
    {
        yield return new WaitForSeconds(0.5f);
        bossInfoGet(callback);
    }

    IEnumerator waitSecondBGDownload(string callback)
    {
        yield return new WaitForSeconds(0.5f);
        backgroundInfoGet(callback);
    }

    IEnumerator waitSecondSoundDownload(string callback)
    {
        yield return new WaitForSeconds(0.5f);
        soundInfoGet(callback);
    }

    IEnumerator waitSecondTreasureDownload(string callback)
    {
        yield return new WaitForSeconds(0.5f);
        treasureInfoGet(callback);
    }

}
