/*
 * Holds one user record as string properties and converts it between several forms. SaveMUser and
 * createLoadData store and read it in PlayerPrefs under "muser_" plus the column name. toParam
 * builds request parameters, toDictionary builds a plain dictionary keyed by the column constants,
 * and SetParams fills a record back from such a dictionary. Instances come only from createNew,
 * which makes every property an empty string, or from createLoadData, which starts from createNew.
 */
#region

using System.Collections.Generic;
using UnityEngine;

#endregion

public class MUser
{
    /// <summary>
    /// These constants are the dictionary keys used by SetParams and toDictionary. column_kaihuku
    /// has the value "kaifuku", so the property name and its key differ, and every conversion in
    /// this class uses the "kaifuku" spelling.
    /// </summary>
    public const string column_id = "id";
    public const string column_nickname = "nickname";
    public const string column_hikitugi = "hikitugi";
    public const string column_zokusei = "zokusei";
    public const string column_level = "level";
    public const string column_exp = "exp";
    public const string column_coin = "coin";
    public const string column_a_cost = "a_cost";
    public const string column_d_cost = "d_cost";
    public const string column_hp = "hp";
    public const string column_max_card_count = "max_card_count";
    public const string column_tousei_count = "tousei_count";
    public const string column_item = "item";
    public const string column_trap = "trap";
    public const string column_kaihuku = "kaifuku";
    public const string column_battle_his = "battle_his";
    public const string column_login_his = "login_his";
    public const string column_max_friend_count = "max_friend_count";
    public const string column_age = "age";
    public const string column_login_count = "login_count";
    public const string column_login_continue_count = "login_continue_count";
    public const string column_shoutai_user_id = "shoutai_user_id";
    public const string column_uuid = "uuid";
    public const string column_dev_token = "dev_token";
    public const string column_os = "os";
    public const string column_gacha_service = "gacha_service";
    /// <summary>
    /// These four have no matching property, and no method of this class uses them.
    /// </summary>
    public const string column_event_quest = "event_quest";
    public const string column_event_quest_count = "event_quest_count";
    public const string column_information = "information";
    public const string column_information_count = "information_count";
    /// <summary>
    /// Every value is held as a string, numeric ones such as level, exp and coin included; callers
    /// parse them as needed.
    /// </summary>
    public string id { get; set; }
    public string nickname { get; set; }
    public string hikitugi { get; set; }
    public string zokusei { get; set; }
    public string level { get; set; }
    public string exp { get; set; }
    public string coin { get; set; }
    public string a_cost { get; set; }
    public string d_cost { get; set; }
    public string hp { get; set; }
    public string max_card_count { get; set; }
    public string tousei_count { get; set; }
    public string item { get; set; }
    public string trap { get; set; }
    public string kaihuku { get; set; }
    public string battle_his { get; set; }
    public string login_his { get; set; }
    public string max_friend_count { get; set; }
    public string age { get; set; }
    public string login_count { get; set; }
    public string login_continue_count { get; set; }
    public string shoutai_user_id { get; set; }
    public string uuid { get; set; }
    public string dev_token { get; set; }
    public string os { get; set; }
    public string gacha_service { get; set; }

    /// <summary>
    /// Private, so instances come only from the factory methods, and none of them leaves a property
    /// null.
    /// </summary>
    private MUser()
    {
    }

    public static MUser createNew()
    {
        return new MUser
        {
            id = string.Empty,
            nickname = string.Empty,
            hikitugi = string.Empty,
            zokusei = string.Empty,
            level = string.Empty,
            exp = string.Empty,
            coin = string.Empty,
            a_cost = string.Empty,
            d_cost = string.Empty,
            hp = string.Empty,
            max_card_count = string.Empty,
            tousei_count = string.Empty,
            item = string.Empty,
            trap = string.Empty,
            kaihuku = string.Empty,
            battle_his = string.Empty,
            login_his = string.Empty,
            max_friend_count = string.Empty,
            age = string.Empty,
            login_count = string.Empty,
            login_continue_count = string.Empty,
            shoutai_user_id = string.Empty,
            uuid = string.Empty,
            dev_token = string.Empty,
            os = string.Empty,
            gacha_service = string.Empty
        };
    }

    /// <summary>
    /// Reads back what SaveMUser wrote, using the same "muser_" plus column keys.
    /// PlayerPrefs.GetString returns an empty string for a key that was never saved, so on a device
    /// with nothing stored this yields an all-empty user.
    /// </summary>
    public static MUser createLoadData()
    {
        MUser user = createNew();
        user.id = PlayerPrefs.GetString("muser_id");
        user.nickname = PlayerPrefs.GetString("muser_nickname");
        user.hikitugi = PlayerPrefs.GetString("muser_hikitugi");
        user.zokusei = PlayerPrefs.GetString("muser_zokusei");
        user.level = PlayerPrefs.GetString("muser_level");
        user.exp = PlayerPrefs.GetString("muser_exp");
        user.coin = PlayerPrefs.GetString("muser_coin");
        user.a_cost = PlayerPrefs.GetString("muser_a_cost");
        user.d_cost = PlayerPrefs.GetString("muser_d_cost");
        user.hp = PlayerPrefs.GetString("muser_hp");
        user.max_card_count = PlayerPrefs.GetString("muser_max_card_count");
        user.tousei_count = PlayerPrefs.GetString("muser_tousei_count");
        user.item = PlayerPrefs.GetString("muser_item");
        user.trap = PlayerPrefs.GetString("muser_trap");
        user.kaihuku = PlayerPrefs.GetString("muser_kaifuku");
        user.battle_his = PlayerPrefs.GetString("muser_battle_his");
        user.login_his = PlayerPrefs.GetString("muser_login_his");
        user.max_friend_count = PlayerPrefs.GetString("muser_max_friend_count");
        user.age = PlayerPrefs.GetString("muser_age");
        user.login_count = PlayerPrefs.GetString("muser_login_count");
        user.login_continue_count = PlayerPrefs.GetString("muser_login_continue_count");
        user.shoutai_user_id = PlayerPrefs.GetString("muser_shoutai_user_id");
        user.uuid = PlayerPrefs.GetString("muser_uuid");
        user.dev_token = PlayerPrefs.GetString("muser_dev_token");
        user.os = PlayerPrefs.GetString("muser_os");
        user.gacha_service = PlayerPrefs.GetString("muser_gacha_service");
        return user;
    }


    /// <summary>
    ///   ネットワーク送信用Dictionary生成
    /// </summary>
    public static Dictionary<string, object> toParam(MUser data)
    {
        // Keys use the bracketed data[MUser][field] form rather than the bare column names;
        // kaihuku is sent as kaifuku, as elsewhere.
        var dataColumn = new Dictionary<string, object>();
        dataColumn.Add("data[MUser][id]", data.id);
        dataColumn.Add("data[MUser][nickname]", data.nickname);
        dataColumn.Add("data[MUser][hikitugi]", data.hikitugi);
        dataColumn.Add("data[MUser][zokusei]", data.zokusei);
        dataColumn.Add("data[MUser][level]", data.level);
        dataColumn.Add("data[MUser][exp]", data.exp);
        dataColumn.Add("data[MUser][coin]", data.coin);
        dataColumn.Add("data[MUser][a_cost]", data.a_cost);
        dataColumn.Add("data[MUser][d_cost]", data.d_cost);
        dataColumn.Add("data[MUser][max_card_count]", data.max_card_count);
        dataColumn.Add("data[MUser][tousei_count]", data.tousei_count);
        dataColumn.Add("data[MUser][hp]", data.hp);
        dataColumn.Add("data[MUser][item]", data.item);
        dataColumn.Add("data[MUser][trap]", data.trap);
        dataColumn.Add("data[MUser][kaifuku]", data.kaihuku);
        dataColumn.Add("data[MUser][battle_his]", data.battle_his);
        dataColumn.Add("data[MUser][login_his]", data.login_his);        
        dataColumn.Add("data[MUser][max_friend_count]", data.max_friend_count);
        dataColumn.Add("data[MUser][age]", data.age);
        dataColumn.Add("data[MUser][login_count]", data.login_count);
        dataColumn.Add("data[MUser][login_continue_count]", data.login_continue_count);
        dataColumn.Add("data[MUser][shoutai_user_id]", data.shoutai_user_id);
        dataColumn.Add("data[MUser][uuid]", data.uuid);
        dataColumn.Add("data[MUser][dev_token]", data.dev_token);
        dataColumn.Add("data[MUser][os]", data.os);
        dataColumn.Add("data[MUser][gacha_service]", data.gacha_service);

        return dataColumn;
    }

    /// <summary>
    /// Overwrites data in place and returns the same instance. Only some properties are read: item,
    /// trap, battle_his, login_his, login_count and login_continue_count keep the values data
    /// already had. Every key read must be present and hold a string, or the indexer throws
    /// KeyNotFoundException or the cast throws InvalidCastException.
    /// </summary>
    public static MUser SetParams(MUser data, Dictionary<string, object> param)
    {
        data.id = (string) param[column_id];
        data.nickname = (string) param[column_nickname];
        data.hikitugi = (string) param[column_hikitugi];
        data.zokusei = (string) param[column_zokusei];
        data.level = (string) param[column_level];
        data.exp = (string) param[column_exp];
        data.coin = (string) param[column_coin];
        data.a_cost = (string) param[column_a_cost];
        data.d_cost = (string) param[column_d_cost];
        data.hp = (string) param[column_hp];
        data.max_card_count = (string) param[column_max_card_count];
        data.tousei_count = (string) param[column_tousei_count];
        data.hp = (string) param[column_hp];
        data.kaihuku = (string) param[column_kaihuku];
        data.max_friend_count = (string) param[column_max_friend_count];
        data.age = (string) param[column_age];
        data.shoutai_user_id = (string) param[column_shoutai_user_id];
        data.uuid = (string) param[column_uuid];
        data.dev_token = (string) param[column_dev_token];
        data.os = (string) param[column_os];
        data.gacha_service = (string) param[column_gacha_service];

        return data;
    }
    /// <summary>
    /// Covers all 26 properties, keyed by the column constants. Add throws on a repeated key, so
    /// each column may appear only once.
    /// </summary>
    public static Dictionary<string, object> toDictionary(MUser data)
    {
        var dataColumn = new Dictionary<string, object>();
        dataColumn.Add(column_id, data.id);
        dataColumn.Add(column_nickname, data.nickname);
        dataColumn.Add(column_hikitugi, data.hikitugi);
        dataColumn.Add(column_zokusei, data.zokusei);
        dataColumn.Add(column_level, data.level);
        dataColumn.Add(column_exp, data.exp);
        dataColumn.Add(column_coin, data.coin);
        dataColumn.Add(column_a_cost, data.a_cost);
        dataColumn.Add(column_d_cost, data.d_cost);        
        dataColumn.Add(column_max_card_count, data.max_card_count);
        dataColumn.Add(column_tousei_count, data.tousei_count);
        dataColumn.Add(column_hp, data.hp);
        dataColumn.Add(column_item, data.item);
        dataColumn.Add(column_trap, data.trap);
        dataColumn.Add(column_kaihuku, data.kaihuku);
        dataColumn.Add(column_battle_his, data.battle_his);
        dataColumn.Add(column_login_his, data.login_his);
        dataColumn.Add(column_max_friend_count, data.max_friend_count);
        dataColumn.Add(column_age, data.age);
        dataColumn.Add(column_login_count, data.login_count);
        dataColumn.Add(column_login_continue_count, data.login_continue_count);
        dataColumn.Add(column_shoutai_user_id, data.shoutai_user_id);
        dataColumn.Add(column_uuid, data.uuid);
        dataColumn.Add(column_dev_token, data.dev_token);
        dataColumn.Add(column_os, data.os);
        dataColumn.Add(column_gacha_service, data.gacha_service);

        return dataColumn;
    }

    /// <summary>
    ///   ストレージに保存
    /// </summary>
    public static void SaveMUser(MUser data)
    {
        // These key names must stay in step with createLoadData, or saved values will not be found
        // on load.
        PlayerPrefs.SetString("muser_id", data.id);
        PlayerPrefs.SetString("muser_nickname", data.nickname);
        PlayerPrefs.SetString("muser_hikitugi", data.hikitugi);
        PlayerPrefs.SetString("muser_zokusei", data.zokusei);
        PlayerPrefs.SetString("muser_level", data.level);
        PlayerPrefs.SetString("muser_exp", data.exp);
        PlayerPrefs.SetString("muser_coin", data.coin);
        PlayerPrefs.SetString("muser_a_cost", data.a_cost);
        PlayerPrefs.SetString("muser_d_cost", data.d_cost);
        PlayerPrefs.SetString("muser_max_card_count", data.max_card_count);
        PlayerPrefs.SetString("muser_tousei_count", data.tousei_count);
        PlayerPrefs.SetString("muser_hp", data.hp);
        PlayerPrefs.SetString("muser_item", data.item);
        PlayerPrefs.SetString("muser_trap", data.trap);
        PlayerPrefs.SetString("muser_kaifuku", data.kaihuku);
        PlayerPrefs.SetString("muser_battle_his", data.battle_his);
        PlayerPrefs.SetString("muser_login_his", data.login_his);
        PlayerPrefs.SetString("muser_max_friend_count", data.max_friend_count);
        PlayerPrefs.SetString("muser_age", data.age);
        PlayerPrefs.SetString("muser_login_count", data.login_count);
        PlayerPrefs.SetString("muser_login_continue_count", data.login_continue_count);
        PlayerPrefs.SetString("muser_shoutai_user_id", data.shoutai_user_id);
        PlayerPrefs.SetString("muser_uuid", data.uuid);
        PlayerPrefs.SetString("muser_dev_token", data.dev_token);
        PlayerPrefs.SetString("muser_os", data.os);
        PlayerPrefs.SetString("muser_gacha_service", data.gacha_service);
        // Writes to disk now, so the record survives the app being closed before PlayerPrefs would
        // save on its own.
        PlayerPrefs.Save();
    }
}
