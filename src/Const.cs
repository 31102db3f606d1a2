/*
 * Holds shared settings: feature switches, the API base URL that image downloads append their
 * paths to, and a PlayerPrefs key name.
 */
using UnityEngine;

public static class Const {
    //全ユーザバトルを有効化するか
    public const bool PLAYABLE_USER_BATTLE = true;
    //イベントクエストを有効化するか
    public const bool PLAYABLE_EVENT_QUEST = true;

    //API-URL
    public static string API_URL = @"https://game.example/api/";
    
    //ユーザー情報の取得先
    public static string USER_GET = string.Empty;

    public static string MY_LEVEL = "MY_LEVEL";
}
