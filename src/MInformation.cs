using UnityEngine;

/// <summary>
/// お知らせモデル.
/// </summary>
public class MInformation : MonoBehaviour
{
	/// <summary>
	/// カラム名：作成日.
	/// </summary>
	public const string column_created = "created";

	/// <summary>
	/// パラメータ名：ショタイ回収数.
	/// </summary>
	public const string params_shotai_id_count = "shotai_id_count";

    //タイトル
    public string title;

    //本文
    public string content;

    //日付
    public string date;

    public string event_id;

    public int shotai_id_count;

    public int boss_id;

	/// <summary>
	/// 最終更新日時を保存する.
	/// </summary>
	/// <param name="created">Created.</param>
	public static void SaveCreated(string created)
	{
		// Save is called right away so the value persists even if the app is killed.
		PlayerPrefs.SetString("m_information_created", created);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// ショタイの回収数を保存する.
	/// </summary>
	/// <param name="count">Count.</param>
	public static void SaveShotaiIdCount(int count)
	{
		PlayerPrefs.SetInt("m_information_shotai_id_count", count);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// 最終更新日時を取得する.
	/// </summary>
	/// <returns>The created.</returns>
	public static string GetCreated()
	{
		return PlayerPrefs.GetString("m_information_created");
	}

	/// <summary>
	/// ショタイの回収数を取得する.
	/// </summary>
	/// <returns>The shotai identifier count.</returns>
	public static int GetShotaiIdCount()
	{
		// Returns 0 when nothing was saved.
		return PlayerPrefs.GetInt("m_information_shotai_id_count");
	}
}
