/*
 * Sends form-encoded POST requests to endpoints under Const.API_URL from a lazily created Unity
 * singleton and hands each response body to a caller-supplied callback. Each public method follows
 * the same path: it fills a string-keyed dictionary from its arguments, PlayerPrefs or MUser data,
 * turns it into a WWWForm with createForm, builds a WWW through createConnector with the shared
 * hsHeader table, and starts the connect coroutine on this component. connect waits for the
 * response, closes ConnectDialog and reduces the outcome to null, the body text or an empty
 * string. connectToSetCookie is an alternative coroutine that copies a Set-Cookie response header
 * into hsHeader, so requests built after it finishes carry that Cookie.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Being a MonoBehaviour lets this class own the request coroutines. StartCoroutine ties each wait
/// to this component, so destroying or deactivating its GameObject stops pending requests, and
/// their callbacks never run.
/// </summary>
public class HttpApi : MonoBehaviour{

	/// <summary>
	/// Assigned only inside the Instance getter; nothing else in this class sets it.
	/// </summary>
	private static HttpApi instance;
	public static HttpApi Instance{
		get{
			// Unity overloads == so that a destroyed object compares equal to null. After the
			// HttpApi GameObject is destroyed this test is true again, and a fresh GameObject with
			// a new HttpApi component replaces it, starting with a new hsHeader.
			if(instance == null){
				GameObject obj = new GameObject("HttpApi");
				instance = obj.AddComponent<HttpApi>();
				// Passing the component marks its whole GameObject as persistent, so the same
				// instance and the headers it holds survive scene loads.
				GameObject.DontDestroyOnLoad(instance);
			}
			return instance;
		}
	}

	/// <summary>
	/// Header table handed to every WWW when it is constructed. connectToSetCookie is the only code
	/// in this class that changes it, either setting Cookie or clearing every entry. Because
	/// createConnector reads it when a request is built, a cookie captured later does not reach
	/// requests already in flight.
	/// </summary>
	private Hashtable hsHeader;

	/// <summary>
	/// Through connect it receives null when the error text contains 208, the body on success, and
	/// an empty string for any other failure or an empty body; through connectToSetCookie it
	/// receives api.text with no such mapping.
	/// </summary>
	public delegate void connectCallback(string text);

	/// <summary>
	/// Copies each pair into the form as a text field, in dictionary enumeration order. Non-string
	/// values are stringified here, so an int 25 becomes "25" while a bool would become "True";
	/// UpdateUserCardFavorite therefore passes "1" or "0" strings instead of a bool.
	/// </summary>
	private WWWForm createForm(Dictionary<string, object> entries)
	{
		WWWForm form = new WWWForm();
		foreach(KeyValuePair<string, object> entry in entries)
		{
			// A null value throws NullReferenceException here, before any request starts.
			// PlayerPrefs.GetString returns an empty string for a missing key, so values read from
			// it are never null, but string arguments from callers can be.
			form.AddField(entry.Key, entry.Value.ToString());
		}
		return form;
	}

	/// <summary>
	/// Adds every pair of source into target, storing values as strings, and returns the same
	/// target instance it changed rather than a copy.
	/// </summary>
	private Dictionary<string, object> jointDictionary(Dictionary<string, object> target, Dictionary<string, object> source)
	{
		foreach(KeyValuePair<string, object> entry in source)
		{
			// A key already present in target makes Dictionary.Add throw ArgumentException,
			// leaving the pairs added before it in place.
			target.Add(entry.Key, entry.Value.ToString());
		}
		return target;
	}

	private WWW createConnector(string url, WWWForm form)
	{
		// Supplying body data makes WWW issue a POST, and the request starts as soon as the object
		// is constructed, before connect yields on it.
		return new WWW(url, form.data, hsHeader);
	}

	/// <summary>
	/// Every public method finishes through this coroutine. It runs on Unity's main thread, so the
	/// callback may touch scene objects directly.
	/// </summary>
	private IEnumerator connect(WWW api, connectCallback callback)
	{
		// Yielding a WWW suspends the coroutine until the download finishes or fails, so every
		// check below sees a completed request.
		yield return api;
		// Runs once for each finished request, whatever the outcome. With two requests pending,
		// the first one to finish closes the dialog while the second is still waiting.
		ConnectDialog.Instance.CloseDialog();
		
		// Matching is a substring search, so an error message containing 208 anywhere yields null
		// regardless of the rest of its text.
		if(api.error != null && api.error.IndexOf("208") != -1){
			// 処理完走したが、結果は空
			callback(null);
		}else if(string.IsNullOrEmpty(api.error) && api.text != null && !string.Empty.Equals(api.text)){
			// 帰ってきたデータIN
			callback(api.text);
		}else{
			// Reached for any other error and also for a successful response with an empty body,
			// so callers cannot tell those two cases apart from the argument alone.
			callback(string.Empty);
		}
		// Disposal comes after the callback, so the body has already been read out as a string.
		// The callback never receives the WWW itself.
		api.Dispose();
	}
	
	/// <summary>
	/// Same wait and dialog handling as connect, plus cookie capture from the response headers.
	/// </summary>
	private IEnumerator connectToSetCookie(WWW api, connectCallback callback)
	{
		yield return api;
		ConnectDialog.Instance.CloseDialog();

		// responseHeaders is a dictionary, so at most one value per header name is visible here.
		Dictionary<string, string> headers = api.responseHeaders;
		foreach(KeyValuePair<string, string> kvPair in headers)
		{
			// Header names are compared after lowering the key, so Set-Cookie, set-cookie and
			// SET-COOKIE all match.
			if(kvPair.Key.ToLower().Equals("set-cookie")){
				string stHeader = string.Empty;
				string stJoint = string.Empty;
				// Splits on a semicolon followed by a space; for example "sid=abc; path=/;
				// HttpOnly" gives three parts: "sid=abc", "path=/" and "HttpOnly".
				string[] astCookie =kvPair.Value.Split(new string[]{"; "}, System.StringSplitOptions.None);
				foreach(string stCookie in astCookie) {
					// Drops only the parts that start with lowercase path=. stJoint stays empty
					// until the first kept part, so the rebuilt value has no leading separator;
					// continuing the example, the Cookie value becomes "sid=abc; HttpOnly".
					if(!stCookie.StartsWith("path=")){
						stHeader += stJoint + stCookie;
						stJoint = "; ";
					}
				}
				
				// When every part was a path attribute nothing remains, and the else branch clears
				// the entire header table, not just the Cookie entry.
				if(stHeader.Length > 0){
					hsHeader["Cookie"] = stHeader;
				}else{
					hsHeader.Clear();
				}
				
			}
		}
		// The callback runs after header handling, so any request it starts is built with the
		// newly stored Cookie.
		callback(api.text);
		api.Dispose();
	}

	// ############################################################
	//                           ユーザ関連
	// ############################################################
	
	/**
	 * ユーザーデータ問い合わせ
	 */
	public void getMUser(connectCallback callback){

		string url = Const.API_URL+ "MUsers/get";
		// Sends exactly the fields MUser.toDictionary produces for the object MUser.createLoadData
		// returns. login_update, the three friend-approval queries, findMUserRandom,
		// getUserTreasureCount and getParameter build the same form and differ only in endpoint.
		MUser data = MUser.createLoadData();
		Dictionary<string, object> entries = MUser.toDictionary(data);
		WWWForm form = createForm(entries);

		WWW api = createConnector(url, form);

		// Returns as soon as the coroutine starts. The result arrives later through callback, so
		// nothing is available to the caller when this method returns.
		StartCoroutine(connect(api, callback));
	}

	// ユーザー登録前の確認
	public void ValidateCheck(string userId, connectCallback callback){

		string url = Const.API_URL+ "MUsers/validate_check";
		// Starts from MUser.createNew instead of loaded data and stores the userId argument in its
		// nickname property, so the posted nickname field carries that argument.
		MUser data = MUser.createNew();
		data.nickname = userId;
		Dictionary<string, object> entries = MUser.toDictionary(data);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}

	// ユーザー新規登録
	public void RegistMUser(MUser data, connectCallback callback){

		string url = Const.API_URL+ "MUsers/regist";
		// Uses MUser.toParam on the caller's object rather than toDictionary, so the field set
		// comes from toParam. RegistZokusei builds its form the same way.
		Dictionary<string, object> entries = MUser.toParam(data);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}

	// ログイン時更新
	public void login_update(connectCallback callback){

		string url = Const.API_URL+ "MUsers/login_update";
		// Posts the same loaded-user form as getMUser.
		MUser data = MUser.createLoadData();
		Dictionary<string, object> entries = MUser.toDictionary(data);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}

	// 属性更新
	public void RegistZokusei(MUser data, connectCallback callback){

		string url = Const.API_URL + "MUsers/zokusei_update";
		Dictionary<string, object> entries = MUser.toParam(data);
		WWWForm form = createForm(entries);

		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}
	
	// ############################################################
	//                            フレンド関連
	// ############################################################
	public void getTFriendGetApproval(connectCallback callback){

		// The approval, non-approval and approval-count queries post identical forms built from
		// loaded MUser data.
		string url = Const.API_URL+ "TFriends/get_approval";
		MUser data = MUser.createLoadData();
		
		Dictionary<string, object> entries = MUser.toDictionary(data);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}

	public void getTFriendGetNotApproval(connectCallback callback){

		string url = Const.API_URL+ "TFriends/get_not_approval";
		MUser data = MUser.createLoadData();
		
		Dictionary<string, object> entries = MUser.toDictionary(data);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}

	public void deleteTFriend(connectCallback callback, string myId, string friendId){

		// deleteTFriend, requestTFriend and approvalTFriend each post the same two flat fields, id
		// and friend_user_id, both taken from arguments.
		string url = Const.API_URL+ "TFriends/delete_friend";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", myId);
		entries.Add("friend_user_id", friendId);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}

	public void getUserbyNickname(connectCallback callback, string nickname){

		// Posts only the nickname field; a null nickname throws in createForm before anything is
		// sent.
		string url = Const.API_URL+ "MUsers/find_nickname";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("nickname", nickname);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));

	}

	public void requestTFriend(connectCallback callback, string myId, string friendId){

		string url = Const.API_URL+ "TFriends/request_friend";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", myId);
		entries.Add("friend_user_id", friendId);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));

	}

	public void approvalTFriend(connectCallback callback, string myId, string friendId){
		
		string url = Const.API_URL+ "TFriends/approval_friend";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", myId);
		entries.Add("friend_user_id", friendId);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}

	public void getTFriendGetApprovalCount(connectCallback callback){

		string url = Const.API_URL+ "TFriends/get_approval_count";
		MUser data = MUser.createLoadData();
		
		Dictionary<string, object> entries = MUser.toDictionary(data);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}

	public void updateMUserMaxFriendCount(connectCallback callback){
		
		// Both values are derived from PlayerPrefs strings rather than arguments. For example,
		// stored "20" and "3" post max_friend_count 25 and tousei_count 2. The new values are not
		// written back to PlayerPrefs here, so a second call before they are updated posts the
		// same numbers.
		string url = Const.API_URL+ "MUsers/max_friend_count_update";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		// int.Parse throws FormatException when the key is missing, because GetString then returns
		// an empty string, or when the key holds non-numeric text; in either case no request is
		// sent.
		int count = int.Parse(PlayerPrefs.GetString("muser_max_friend_count"));
		count += 5;
		entries.Add("max_friend_count", count);
		
		int tousei = int.Parse(PlayerPrefs.GetString("muser_tousei_count"));
		tousei -= 1;
		entries.Add("tousei_count", tousei);
		
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}

	public void findMUserRandom(connectCallback callback){

		string url = Const.API_URL+ "MUsers/find_rand";
		MUser data = MUser.createLoadData();
		
		Dictionary<string, object> entries = MUser.toDictionary(data);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}

	// ############################################################
	//                         カード関連
	// ############################################################
	
	/**
	 * カード一覧取得
	 */
	public void GetTCardList(connectCallback callback, string id, string zokusei, string order){

		// Card requests use bracketed keys such as data[MUser][id], which go out verbatim as form
		// field names.
		string url = Const.API_URL+ "TUserCards/get_card_list";

		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("data[MUser][id]", id);
		// Filters are optional. A null or empty zokusei or order leaves its field out entirely
		// instead of sending an empty value, so GetTCardList(cb, "5", "", null) posts only
		// data[MUser][id].
		if(!string.IsNullOrEmpty(zokusei)){
			entries.Add("data[MCard][zokusei]", zokusei);
		}
		if(!string.IsNullOrEmpty(order)){
			entries.Add("data[MCard][order]", order);
		}
		WWWForm form = createForm(entries);

		WWW api = createConnector(url, form);


		StartCoroutine(connect(api, callback));

	}
	
	/**
	 * カードをリーダーにする
	 */
	public void UpdateUserCardLeader(connectCallback callback, string id, int isDeckDelete){

		string url = Const.API_URL+ "TUserCards/update_user_card_leader";

		//ユーザ情報を取得
		MUser muser = MUser.createLoadData();

		Dictionary<string, object>entries = new Dictionary<string, object>();
		entries.Add("data[TUserCard][id]", id);
		// The owner id comes from the loaded MUser data, while the card id comes from the
		// argument.
		entries.Add("data[TUserCard][m_user_id]", muser.id);
		// is_leader is always the string "1", so this method can only set the leader flag.
		entries.Add("data[TUserCard][is_leader]", "1");
		// isDeckDelete is an int and is stringified by createForm, so 1 is sent as "1".
		entries.Add("data[Option][is_deck_delete]", isDeckDelete);

		WWWForm form = createForm(entries);
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}
	
	/**
	 * カードをお気に入りにする
	 */
	public void UpdateUserCardFavorite(connectCallback callback, string id, bool isFavorite){

		string url = Const.API_URL+ "TUserCards/update_user_card_favorite";

		Dictionary<string, object>entries = new Dictionary<string, object>();
		entries.Add("data[TUserCard][id]", id);
		// Sends the flag as "1" or "0"; passing the bool itself would send "True" or "False".
		entries.Add("data[TUserCard][is_favorite]", isFavorite ? "1" : "0");

		WWWForm form = createForm(entries);
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}
	
	/**
	 * カード所持上限数と当選回数の更新
	 */
	public void MaxCardCountUpdate(connectCallback callback, string id, int max_count, int tousei){
		
		// Unlike updateMUserMaxFriendCount, both the new card maximum and the tousei count come
		// from arguments and are sent unchanged.
		string url = Const.API_URL+ "MUsers/max_card_count_update";
		
		Dictionary<string, object>entries = new Dictionary<string, object>();
		entries.Add("data[MUser][id]", id);
		entries.Add("data[MUser][max_card_count]", max_count);
		entries.Add("data[MUser][tousei_count]", tousei);
		
		
		WWWForm form = createForm(entries);
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}
	
	
	/**
	 * デッキリスト取得
	 */
	public void getTUserDeckList(connectCallback callback){
		
		string url = Const.API_URL+ "TUserDecks/get_list";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		// Deck endpoints identify the user by the PlayerPrefs key muser_id, read at call time. An
		// empty string is sent if that key was never set.
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
		
	}

	/**
	 * デッキ削除
	 */
	public void deleteTUserDeck(connectCallback callback,string type,string num){
		
		string url = Const.API_URL+ "TUserDecks/delete";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		// type and num pass through as strings without any checking, here and in the other deck
		// methods.
		entries.Add("type", type);
		entries.Add("num", num);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
		
	}

	public void copyTUserDeck(connectCallback callback,string type, string base_num, string copy_num) {
		
		string url = Const.API_URL+ "TUserDecks/copy";

		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		entries.Add("type", type);
		// base_num and copy_num are sent exactly as given, with no comparison between them.
		entries.Add("base_num", base_num);
		entries.Add("copy_num", copy_num);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
		
	}

	public void getTUserDeck(connectCallback callback, string type, string num){
	
		string url = Const.API_URL+ "TUserDecks/get";
	
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		entries.Add("type", type);
		entries.Add("num", num);
		WWWForm form = createForm(entries);
	
		WWW api = createConnector(url, form);
	
		StartCoroutine(connect(api, callback));
	}

	public void updateTUserDeckName(connectCallback callback, string type, string num, string name){
		
		string url = Const.API_URL+ "TUserDecks/update_name";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		entries.Add("type", type);
		entries.Add("num", num);
		// The deck name goes into the form unmodified, whatever characters it contains.
		entries.Add("name", name);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}

	public void deleteTUserDeckCard(connectCallback callback, string type, string num, int card_num){
		
		string url = Const.API_URL+ "TUserDecks/delete_card";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		entries.Add("type", type);
		entries.Add("num", num);
		// Builds the column name from the slot number; card_num 3 yields "t_user_card3".
		entries.Add("delete_column_name", "t_user_card" + card_num);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}

	// ############################################################
	//                     トレジャー関連
	// ############################################################

	/**
	 * シリーズ毎のトレジャーの取得
	 */
	public void CountTreasureSeries(connectCallback callback){
		
		string url = Const.API_URL+ "TUserTreasures/count_treasure_series";
		
		MUser data = MUser.createLoadData();
		Dictionary<string, object> dic = new Dictionary<string, object>();
		// Only the loaded user's id is posted.
		dic.Add("data[TUserTreasure][m_user_id]", data.id);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}

	/**
	 * シリーズ毎のトレジャー取得
	 */
	public void GetTreasureSeries(connectCallback callback, string mSeriesId){
		
		string url = Const.API_URL+ "TUserTreasures/get_treasure_series";
		
		MUser data = MUser.createLoadData();
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("data[TUserTreasure][m_user_id]", data.id);
		// Adds the series id to the same user id used by CountTreasureSeries.
		dic.Add("data[TUserTreasure][m_series_id]", mSeriesId);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}

	/**
	 * カードレベル一覧取得
	 */
	public void GetCardLevelAll(connectCallback callback){
		
		string url = Const.API_URL+ "MCardLevels/get_card_level_all";
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		// The only field is data[dummy] with an empty value; no user data is sent.
		dic.Add("data[dummy]", string.Empty);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}

	public void SearchCardLevel(connectCallback callback, string zokusei, string shinki, string level){

		string url = Const.API_URL+ "MCardLevels/search_card_level";
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		// All three values are sent even when they are empty, unlike the optional filters in
		// GetTCardList.
		dic.Add("data[zokusei]", zokusei);
		dic.Add("data[shinki]", shinki);
		dic.Add("data[level]", level);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));

	}

	// ユーザーカードIDでMカードを取得
	public void GetCardData(connectCallback callback, string tUserCardId){

		string url = Const.API_URL+ "TUserCards/get_card_data";
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		// The tUserCardId argument is posted under the key data[MCard][id].
		dic.Add("data[MCard][id]", tUserCardId);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));

	}

	// デッキセッティング画面用のカードリストを取得
	public void GetTCardListForDeck(connectCallback callback, string id, string zokusei, string order, int type, int num){
		
		string url = Const.API_URL+ "TUserCards/get_card_list_for_deck";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("data[MUser][id]", id);
		// Follows the same optional-filter rule as GetTCardList.
		if(!string.IsNullOrEmpty(zokusei)){
			entries.Add("data[MCard][zokusei]", zokusei);
		}
		if(!string.IsNullOrEmpty(order)){
			entries.Add("data[MCard][order]", order);
		}
		
		// type and num are added as ints here, while the deck methods take them as strings;
		// createForm stringifies them, so 1 is sent as "1".
		entries.Add("data[TUserDeck][type]", type);
		entries.Add("data[TUserDeck][num]", num);

		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
	}

	public void setTUserDeckCard(connectCallback callback, string type, string num, int card_num, string t_user_card_id){
		
		string url = Const.API_URL+ "TUserDecks/set_card";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		entries.Add("type", type);
		entries.Add("num", num);
		entries.Add("tuser_card_id", t_user_card_id);
		// For example, card_num 2 with id "77" posts set_column_name "t_user_card2" and
		// tuser_card_id "77", the same column pattern deleteTUserDeckCard uses.
		entries.Add("set_column_name", "t_user_card" + card_num.ToString());

		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}

	// カードを廃棄する
	public void DisposeUserCard(connectCallback callback, string tUserCardId, int updateCoin){

		string url = Const.API_URL + "TUserCards/dispose_user_card";

		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("data[TUserCard][id]", tUserCardId);
		// The coin amount travels with the card id in one request; as an int it is stringified by
		// createForm.
		entries.Add("data[MUser][coin]", updateCoin);

		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));

	}

	// トレジャーで交換してもらうカードをセットする
	public void TreasureChangeCard(connectCallback callback, string mSeriesId, string mUserId, string mCardId){

		string url = Const.API_URL + "TUserTreasures/treasure_change_card";

		Dictionary<string, object> entries = new Dictionary<string, object>();
		
		// All three ids come from arguments; nothing is read from PlayerPrefs or MUser.
		entries.Add("data[MSeries][id]", mSeriesId);
		entries.Add("data[MUser][id]", mUserId);
		entries.Add("data[MCard][id]", mCardId);

		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));

	}

	// ############################################################
	//                     クエスト関連
	// ############################################################

	// クエスト一覧
	public void getQuestList(connectCallback callback){
		
		string url = Const.API_URL+ "MQuests/get";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		// Quest requests use flat keys and read the user id from PlayerPrefs at call time.
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
		
	}

	// ステージ一覧
	public void getStageList(connectCallback callback, string quest_id){
		
		string url = Const.API_URL+ "MQuests/get_stage";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		// quest_id is passed through as a string without checking.
		entries.Add("quest_id", quest_id);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
		
	}

	// ステージ情報取得
	public void getStageInfo(connectCallback callback, string quest_id, int stage_num){
		
		string url = Const.API_URL+ "MQuests/get_stage_info";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		entries.Add("quest_id", quest_id);
		// stage_num is stringified before insertion, which gives the same text createForm would
		// produce from the int.
		entries.Add("stage_num", stage_num.ToString());
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
		
	}

	// ボス情報取得
	public void getBossInfo(connectCallback callback, string quest_id){
		
		string url = Const.API_URL+ "MQuests/get_boss_info";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		// Only the quest id is posted; no user id is included.
		entries.Add("m_quest_id", quest_id);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
		
	}

	// ボスバトルの前に 情報を取得
	public void getInfoBeforeBossBattle(connectCallback callback, string quest_id, int deck_num){
		
		string url = Const.API_URL+ "MQuests/get_info_before_boss_battle";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("m_quest_id", quest_id);
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		// deck_num is stringified here, so deck 2 is sent as "2".
		entries.Add("deck_num", deck_num.ToString());
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
		
	}
	
	// ステージクリア
	public void setStageClear(connectCallback callback, string stage_id){
		
		string url = Const.API_URL+ "MQuests/set_stage_clear";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		entries.Add("exp", PlayerPrefs.GetString("muser_exp")); // ユーザー経験値はクライアント保持のをPOST
		// The stage id sits alongside the user id and the exp value taken from PlayerPrefs.
		entries.Add("m_stage_id", stage_id);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));

	}

	// ステージコンティニュー
	public void setStageResume(connectCallback callback, string stage_id, int zako_count){
		
		string url = Const.API_URL+ "MQuests/set_stage_resume";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		entries.Add("exp", PlayerPrefs.GetString("muser_exp")); // ユーザー経験値はクライアント保持のをPOST
		entries.Add("m_stage_id", stage_id);
		// The count is stringified before insertion.
		entries.Add("zako_get_count", zako_count.ToString());
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
		
	}


	// アイテム取得
	public void getStageItem(connectCallback callback, string t_stage_item_id, string stage_id, int zako_count){
		
		string url = Const.API_URL+ "MQuests/get_stage_item";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		// Sends more client-held state than the other quest calls: id, zokusei and exp come from
		// PlayerPrefs, plus the item, stage and count arguments.
		entries.Add("zokusei", PlayerPrefs.GetString("muser_zokusei"));
		entries.Add("exp", PlayerPrefs.GetString("muser_exp")); // ユーザー経験値はクライアント保持のをPOST
		entries.Add("t_stage_item_id", t_stage_item_id);
		entries.Add("m_stage_id", stage_id);
		entries.Add("zako_get_count", zako_count.ToString());
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
	}

	// ニックネームが存在しない場合、IDで入れてしまう処理
	public void AutoCreateUserId(connectCallback callback){
		
		string url = Const.API_URL+ "MUsers/auto_create_user_id";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		// The id field is the fixed text none_used, not a PlayerPrefs value.
		entries.Add("id", "none_used");
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}
	
	// ############################################################
	//                         トレジャー関連
	// ############################################################
	
	/**
	 * トレジャー一覧取得
	 */
	public void GetTreasureList(connectCallback callback, string mUserId){
		
		string url = Const.API_URL+ "TUserTreasures/get_treasure_list";
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		// The user id comes from the argument, unlike CountTreasureSeries, which uses the loaded
		// MUser data.
		dic.Add("data[TUserTreasure][m_user_id]", mUserId);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}

	// ############################################################
	//                          お知らせ関連
	// ############################################################
	
	/**
	 * お知らせ一覧取得
	 */
	public void getInformationList(connectCallback callback){
		
		string url = Const.API_URL+ "MInformations/get";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		// EVENT_ACTIVE is sent exactly as stored in PlayerPrefs; an unset key sends an empty
		// string.
		entries.Add("event_active", PlayerPrefs.GetString("EVENT_ACTIVE"));
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}

	// ############################################################
	//                          当選料関連
	// ############################################################
	
	/**
	 * 当選回数のアップデート
	 */
	public void updateTouseiCount(connectCallback callback, int count){
		
		string url = Const.API_URL+ "MUsers/tousei_count_update";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		// updateTouseiCount and its two WithPurchaseInfo variants all post to tousei_count_update.
		// This one sends only id and tousei_count.
		entries.Add("tousei_count", count);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}
	
	/**
	 * 当選回数のアップデート  誰でも引けるの
	 */
	public void updateTouseiCountWithPurchaseInfo(connectCallback callback, int count, int payment){
		
		string url = Const.API_URL+ "MUsers/tousei_count_update";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		entries.Add("tousei_count", count);
		// Adds payment to the same id and tousei_count fields that updateTouseiCount sends.
		entries.Add("payment", payment);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}
	
	/**
	 * 当選回数のアップデート  女性キャラの
	 */
	public void updateTouseiWomanCountWithPurchaseInfo(connectCallback callback, int count, int payment){

		string url = Const.API_URL+ "MUsers/tousei_count_update";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		// Sends tousei_woman_count instead of tousei_count, so the same endpoint receives a
		// different field name.
		entries.Add("tousei_woman_count", count);
		entries.Add("payment", payment);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}
	
	/**
	 * 年齢のアップデート
	 */
	public void updateAge(connectCallback callback, int age){
		
		string url = Const.API_URL+ "MUsers/update_age";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		// age is an int and is stringified by createForm.
		entries.Add("age", age);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}
	
	/**
	 * トレジャー数の取得
	 */
	public void getUserTreasureCount(connectCallback callback){
		
		string url = Const.API_URL+ "TUserTreasures/get_count";
		
		MUser data = MUser.createLoadData();
		// Same loaded-user form as getMUser.
		Dictionary<string, object> entries = MUser.toDictionary(data);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}

	// ############################################################
	//                        トレジャー関連
	// ############################################################

	public void CountTreasureAllSeries(connectCallback callback, string orderby){
		
		string url = Const.API_URL+ "TUserTreasures/count_treasure_all_series";
		
		MUser data = MUser.createLoadData();
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("data[TUserTreasure][m_user_id]", data.id);
		// orderby is added even when null or empty; a null value throws in createForm.
		dic.Add("data[order_by]", orderby);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}
	
	
	// ############################################################
	//                          当選料関連
	// ############################################################
	
	/**
	 * 購入情報の取得
	 */
	public void getTUserPurchace(connectCallback callback){
		
		string url = Const.API_URL+ "TUserPurchaces/get";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		// Posts only the user id read from PlayerPrefs.
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}
	
	// ############################################################
	//                    カード図鑑関連
	// ############################################################
	public void GetCardHistoryList(connectCallback callback, string zokusei){
		
		string url = Const.API_URL+ "TUserCardHistories/get_card_history_list";
		
		MUser data = MUser.createLoadData();
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("data[TUserCardHistory][m_user_id]", data.id);
		// Optional filter; an empty zokusei omits the field.
		if(!string.IsNullOrEmpty(zokusei)){
			dic.Add("data[MCard][zokusei]", zokusei);
		}
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}
	
	// トラップトレジャー仕掛ける
	public void TreasureSetATrap(connectCallback callback, string treasureId){
		
		string url = Const.API_URL+ "TUserTreasures/treasure_set_trap";
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		// Posts only the treasure id from the argument.
		dic.Add("data[TUserTreasure][id]", treasureId);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}

	/**
	 * ランダムなユーザーのデッキを取得
	 */
	public void GetDeckAtRandomUser(connectCallback callback, string type, string num, string treasure_id){
		
		string url = Const.API_URL+ "TUserDecks/get_random_user";
		
		MUser entity = MUser.createLoadData();
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("data[m_user_id]", entity.id);
		dic.Add("data[treasure_id]", treasure_id);
		dic.Add("data[type]", type);
		dic.Add("data[num]", num);
		// level comes from the loaded MUser data and is stringified by createForm, while type and
		// num are passed as given.
		dic.Add("data[level]", entity.level);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}

	// ############################################################
	//                      カードマスター関連
	// ############################################################

	public void getMCardList(connectCallback callback){

		string url = Const.API_URL+ "MCards/get";

		Dictionary<string, object> entries = new Dictionary<string, object>();
		// Each master-data list request (cards, zakos, backgrounds, sounds, bosses, treasures)
		// posts only this fixed dummy pair and differs from the others only in endpoint.
		entries.Add("dummy", "dummy");
		WWWForm form = createForm(entries);

		WWW api = createConnector(url, form);

		StartCoroutine(connect(api, callback));
	}

	/**
	 * デッキリスト取得
	 */
	public void GetTUserDeckListWithLeader(connectCallback callback, string type){
		
		string url = Const.API_URL+ "TUserDecks/get_list_with_leader";

		MUser entity = MUser.createLoadData();
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("data[id]", entity.id);
		// The user id comes from loaded MUser data and the deck type from the argument.
		entries.Add("data[type]", type);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}

	// ############################################################
	//                         ザコ関連
	// ############################################################
	
	/**
	 * ザコ一覧取得
	 */
	public void getMZakoList(connectCallback callback){

		string url = Const.API_URL+ "MZakos/get";

		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("dummy", "dummy");
		WWWForm form = createForm(entries);

		WWW api = createConnector(url, form);

		StartCoroutine(connect(api, callback));
	}

	// ############################################################
	//                    背景マスター関連
	// ############################################################

	// 背景一覧取得
	public void getMBackGroundList(connectCallback callback){
		
		string url = Const.API_URL+ "MBackgrounds/get";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("dummy", "dummy");
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}
	// サウンド一覧取得
	public void getMSoundList(connectCallback callback){
		
		string url = Const.API_URL+ "MSounds/get";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("dummy", "dummy");
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}
	// ボスマスター取得
	public void getMBossList(connectCallback callback){
		
		string url = Const.API_URL+ "MBosses/get";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("dummy", "dummy");
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}
	// トレジャーマスター取得
	public void getMTreasureList(connectCallback callback){
		
		string url = Const.API_URL+ "MTreasures/get";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("dummy", "dummy");
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}

	public void TreasureUseTrap(connectCallback callback, string id, string userId, string treasureId){
		
		string url = Const.API_URL+ "TUserTreasures/treasure_use_trap2";
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		// All three values come from arguments and use flat keys under data.
		dic.Add("data[id]", id);
		dic.Add("data[user_id]", userId);
		dic.Add("data[treasure_id]", treasureId);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}
	
	public void TreasurePleasant(connectCallback callback, string takeUserId, string giveUserId, string treasureId){
		
		string url = Const.API_URL+ "TUserTreasures/treasure_pleasant";
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		// TreasurePleasant and TreasureSteal build identical forms from take and give user ids
		// plus a treasure id, differing only in endpoint.
		dic.Add("data[take][user_id]", takeUserId);
		dic.Add("data[give][user_id]", giveUserId);
		dic.Add("data[treasure_id]", treasureId);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}
	
	public void TreasureSteal(connectCallback callback, string takeUserId, string giveUserId, string treasureId){
		
		string url = Const.API_URL+ "TUserTreasures/treasure_steal";
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("data[take][user_id]", takeUserId);
		dic.Add("data[give][user_id]", giveUserId);
		dic.Add("data[treasure_id]", treasureId);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}
	
	public void GetTreasureData(connectCallback callback, string userId, string treasureId){
		
		string url = Const.API_URL+ "TUserTreasures/get_treasure_data";
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		// Posts the user id and treasure id exactly as given.
		dic.Add("data[user_id]", userId);
		dic.Add("data[treasure_id]", treasureId);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}
	
	public void HikitugiRegist(connectCallback callback, string nickname, string password){
		
		string url = Const.API_URL+ "MUsers/hikitugi_regist";
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("data[MUser][nickname]", nickname);
		// The password argument is posted under data[MUser][hikitugi], next to the nickname.
		dic.Add("data[MUser][hikitugi]", password);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}
	
	public void UseCoin(connectCallback callback, int coin){
		
		string url = Const.API_URL+ "MUsers/use_coin";
		
		MUser entity = MUser.createLoadData();
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("data[id]", entity.id);
		// coin is an int and is stringified by createForm.
		dic.Add("data[coin]", coin);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}
	
	/**
	 * デッキの数を返す
	 */
	public void IssetUserDeck(connectCallback callback){
		
		string url = Const.API_URL+ "TUserDecks/isset_user_deck";

		MUser entity = MUser.createLoadData();

		Dictionary<string, object> dic = new Dictionary<string, object>();
		// Only the loaded user's id is posted.
		dic.Add("data[id]", entity.id); 
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}
	
	/**
	 * カード進化
	 */
	public void UpgradeUserCard(connectCallback callback, string upgradeTUserCardId, IList<CardNode> materialCards){
		
		string url = Const.API_URL+ "TUserCards/upgread_user_card";
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("data[id]", upgradeTUserCardId);
		
		// Material ids get consecutive indexes starting at 0, so two materials post
		// data[materials][0] and data[materials][1], and an empty list posts only data[id]. A null
		// list throws before any request starts.
		for(int i = 0; i < materialCards.Count; i += 1){
			dic.Add("data[materials][" + i + "]" , materialCards[i].tUserCardId);
		}
		
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}

	/**
	 * 進化する前にデッキの確認ロジックを通す
	 */
	public void beforeUpgradeUserCard(connectCallback callback, string upgradeTUserCardId, IList<CardNode> materialCards){
		
		string url = Const.API_URL+ "TUserCards/before_upgrade_check";
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		// Uses the same field layout as UpgradeUserCard and EvolutionUserCard, so the same id and
		// material list can be passed to this check and then to either of them.
		dic.Add("data[id]", upgradeTUserCardId);
		
		for(int i = 0; i < materialCards.Count; i += 1){
			dic.Add("data[materials][" + i + "]" , materialCards[i].tUserCardId);
		}
		
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}

	/**
	 * カードのExp全振り
	 */
	public void EvolutionUserCard(connectCallback callback, string upgradeTUserCardId, IList<CardNode> materialCards){
		
		string url = Const.API_URL+ "TUserCards/evolution_user_card";
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		// Same indexed material layout as UpgradeUserCard, posted to the evolution endpoint.
		dic.Add("data[id]", upgradeTUserCardId);
		
		for(int i = 0; i < materialCards.Count; i += 1){
			dic.Add("data[materials][" + i + "]" , materialCards[i].tUserCardId);
		}
		
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}
	/**
	 * ユーザーレベルアップ
	 */
	public void updateMUserLevel(connectCallback callback, string stage_id, int zako_count){
		
		string url = Const.API_URL+ "MUsers/level_up";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		entries.Add("exp", PlayerPrefs.GetString("muser_exp"));
		// level is read from PlayerPrefs as a string and sent unchanged, next to exp.
		entries.Add("level", PlayerPrefs.GetString("muser_level"));
		entries.Add("m_stage_id", stage_id);
		entries.Add("zako_get_count", zako_count.ToString());
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);

		StartCoroutine(connect(api, callback));
		
	}

	public void updateMUserStatusDivide(connectCallback callback, int hp, int a_cost, int d_cost){
		
		string url = Const.API_URL+ "MUsers/status_divide";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		// Each stat is stringified before insertion, so hp 10 is sent as "10".
		entries.Add("hp", hp.ToString());
		entries.Add("a_cost", a_cost.ToString());
		entries.Add("d_cost", d_cost.ToString());
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}

	// クエストクリア
	public void setQuestClear(connectCallback callback, string quest_id){
		
		string url = Const.API_URL+ "MQuests/set_quest_clear";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		// zokusei is read from PlayerPrefs, and the quest id comes from the argument.
		entries.Add("zokusei", PlayerPrefs.GetString("muser_zokusei"));
		entries.Add("m_quest_id", quest_id);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
		
	}

	// イベントクエストのボスバトル情報取得
	public void setEventQuest(connectCallback callback, int quest_num){
		
		string url = Const.API_URL+ "MEventQuests/get";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		// quest_num is stringified and posted with the user id to MEventQuests/get.
		entries.Add("quest_num", quest_num.ToString());
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
		
	}

	// イベントボスゲット
	public void getEventQuest(connectCallback callback, string t_event_quest_id){
		
		string url = Const.API_URL+ "TEventQuests/get";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		// Posts the event quest id with the user id.
		entries.Add("t_event_quest_id", t_event_quest_id);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
		
	}

	// イベントクエストのボスバトルの前に 情報を取得
	public void getInfoBeforeEventBossBattle(connectCallback callback, string t_event_quest_id, int deck_num){
		
		string url = Const.API_URL+ "TEventQuests/get_info_before_boss_battle";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("t_event_quest_id", t_event_quest_id);
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		// deck_num is stringified, as in getInfoBeforeBossBattle.
		entries.Add("deck_num", deck_num.ToString());
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
		
	}

	// イベント参加ダメージ更新
	public void setEventBossDamage(connectCallback callback, string t_event_quest_id, int damage){
		
		string url = Const.API_URL+ "TEventQuests/set_damage";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("t_event_quest_id", t_event_quest_id);
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		// damage is stringified, so 1500 is sent as "1500".
		entries.Add("damage", damage.ToString());
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
		
	}
	
	/**
	 * ガチャを回します（誰でもを回してます
	 */
	public void TryGacha(connectCallback callback, int coin){
		
		string url = Const.API_URL+ "MSeasonGachas/try_gacha";
		
		MUser entity = MUser.createLoadData();
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("data[id]", entity.id);
		// coin is an int and is stringified by createForm.
		dic.Add("data[coin]", coin);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}
	
	/**
	 * ガチャを回します（女性キャラを回してます
	 */
	public void TryRareGacha(connectCallback callback, int tousei_count){

		string url = Const.API_URL+ "MSeasonGachas/try_rare_gacha";
		
		MUser entity = MUser.createLoadData();
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("data[id]", entity.id);
		// Sends gacha_service 0 with the given tousei_count. TryRareGachaUseGachaService posts to
		// the same endpoint with the given value in gacha_service and tousei_count 0.
		dic.Add("data[gacha_service]", 0);
		dic.Add("data[tousei_count]", tousei_count);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));

	}
	
	/**
	 * ガチャを回します（女性キャラを回してます
	 */
	public void TryRareGachaUseGachaService(connectCallback callback, int gacha_service){
		
		string url = Const.API_URL+ "MSeasonGachas/try_rare_gacha";
		
		MUser entity = MUser.createLoadData();
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("data[id]", entity.id);
		dic.Add("data[gacha_service]", gacha_service);
		dic.Add("data[tousei_count]", 0);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}

	/**
	 * 季節ガチャが動いているかチェック
	 */
	public void IsEnableSeasonGacha(connectCallback callback){

		string url = Const.API_URL+ "MSeasonGachas/is_enable_season_gacha";

		Dictionary<string, object> dic = new Dictionary<string, object>();
		// The form holds one fixed pair and no user data.
		dic.Add("dummy", "cafebabe");
		WWWForm form = createForm(dic);

		WWW api = createConnector(url, form);

		StartCoroutine(connect(api, callback));

	}

	public void TrySeasonGacha(connectCallback callback, int tousei_count){
		
		string url = Const.API_URL+ "MSeasonGachas/try_season_gacha";
		
		MUser entity = MUser.createLoadData();
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("data[id]", entity.id);
		// Uses the same field set as TryRareGacha, posted to try_season_gacha.
		dic.Add("data[gacha_service]", 0);
		dic.Add("data[tousei_count]", tousei_count);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));

	}
	
	public void Loginbonus_Check(connectCallback callback){
		
		string url = Const.API_URL+ "TUserLogins/loginbonus_check";
		
		MUser entity = MUser.createLoadData();
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		// Only the loaded user's id is posted.
		dic.Add("data[id]", entity.id);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}
	
	public void GetRecently(connectCallback callback, string created){
		
		string url = Const.API_URL+ "MInformations/get_recently";
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		MUser entity = MUser.createLoadData();
		dic.Add("data[id]", entity.id);
		dic.Add("data[created]", created);
		// Uses bracketed keys but reads EVENT_ACTIVE straight from PlayerPrefs, as
		// getInformationList does with flat keys.
		dic.Add("data[event_active]", PlayerPrefs.GetString("EVENT_ACTIVE"));
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}
	
	public void setEventFriendOK(connectCallback callback, string t_event_quest_id){
		
		string url = Const.API_URL+ "TEventQuests/set_friendbattle";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		// setEventFriendOK and getEventFriendList post the same two fields and differ only in
		// endpoint.
		entries.Add("t_event_quest_id", t_event_quest_id);
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
		
	}

	public void getEventFriendList(connectCallback callback, string t_event_quest_id){
		
		string url = Const.API_URL+ "TEventQuests/get_friend_list";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("t_event_quest_id", t_event_quest_id);
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
		
	}

	public void isEventJoinable(connectCallback callback, string t_event_quest_id){
		
		string url = Const.API_URL+ "TEventQuests/is_joinable";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("t_event_quest_id", t_event_quest_id);
		// Only the event quest id is posted; no user id is included.
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
		
	}

	public void getFriendEventList(connectCallback callback){
		
		string url = Const.API_URL+ "TEventQuests/get_friend_event_list";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		// Posts only the user id read from PlayerPrefs.
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
		
	}

	public void GetShotaiIdCount(connectCallback callback){

		string url = Const.API_URL+ "MUsers/get_shotai_id_count";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		// Same single-field form as getFriendEventList, posted to a user endpoint.
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		
		StartCoroutine(connect(api, callback));
	}

	public void getEventQuestClearBonus(connectCallback callback, string m_event_quest_id, string t_event_quest_id){
		
		string url = Const.API_URL+ "TEventQuests/get_clear_bonus";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		// Combines zokusei from PlayerPrefs with both event quest ids from the arguments.
		entries.Add("zokusei", PlayerPrefs.GetString("muser_zokusei"));
		entries.Add("m_event_quest_id", m_event_quest_id);
		entries.Add("t_event_quest_id", t_event_quest_id);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);

		StartCoroutine(connect(api, callback));
	}

	public void getEventQuestResult(connectCallback callback, string t_event_quest_id){
		
		string url = Const.API_URL+ "TEventQuests/get_event_result";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		// Posts the user id and the event quest id.
		entries.Add("t_event_quest_id", t_event_quest_id);
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}

	public void getTUserCardCount(connectCallback callback){
		
		string url = Const.API_URL+ "TUserCards/get_card_count";
		
		Dictionary<string, object> entries = new Dictionary<string, object>();
		// Posts only the user id read from PlayerPrefs.
		entries.Add("id", PlayerPrefs.GetString("muser_id"));
		WWWForm form = createForm(entries);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}

	// 初回ガチャ（誰でもを回してます
	public void TryFirstGacha(connectCallback callback){
		
		string url = Const.API_URL+ "MSeasonGachas/try_first_gacha";
		
		MUser entity = MUser.createLoadData();
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("data[id]", entity.id);
		// zokusei comes from the loaded MUser data, not from PlayerPrefs.
		dic.Add("data[zokusei]", entity.zokusei);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}

	// 初回女性キャラガチャを回します
	public void TryFirstRareGacha(connectCallback callback, int tousei_count){
		
		string url = Const.API_URL+ "MSeasonGachas/try_first_rare_gacha";
		
		MUser entity = MUser.createLoadData();
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("data[id]", entity.id);
		dic.Add("data[gacha_service]", 0);
		dic.Add("data[tousei_count]", tousei_count);
		// Uses the same fields as TryRareGacha plus the loaded zokusei, posted to the first-rare
		// endpoint.
		dic.Add("data[zokusei]", entity.zokusei);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}

	/**
	 * カード廃棄前のチェック
	 */
	public void DisposeCheck(connectCallback callback, string zokusei, string shinka, string level){
		
		string url = Const.API_URL+ "TUserCards/dispose_check";
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		// All three values are sent even when empty, as in SearchCardLevel.
		dic.Add("data[zokusei]", zokusei);
		dic.Add("data[shinka]", shinka);
		dic.Add("data[level]", level);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}
	
	/**
	 * カードの進化素材を取得します
	 */
	public void getEvolutionCombination(connectCallback callback, string char_id){
		
		string url = Const.API_URL+ "MCards/get_evolution_combination";
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		// char_id is posted under the flat key id.
		dic.Add("id", char_id);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
	}

	public void getParameter(connectCallback callback){
		
		string url = Const.API_URL+ "Parameters/get";
		
		MUser entity = MUser.createLoadData();
		
		// Same loaded-user form as getMUser, posted to the Parameters endpoint.
		Dictionary<string, object> dic = MUser.toDictionary(entity);
		WWWForm form = createForm(dic);
		
		WWW api = createConnector(url, form);
		
		StartCoroutine(connect(api, callback));
		
	}

}
