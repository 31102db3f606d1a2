using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// カード情報をキープするクラス
/// </summary>
public class CardNode : MonoBehaviour {
    /// <summary>
    /// Every value but the two flags is kept as a string, built by concatenating the raw JSON
    /// value with "", so a missing key becomes an empty string.
    /// </summary>
    public string tUserCardId;
    public string mCardId;
    public string cardName;
    public string image;
    public string zokusei;
    public string level;
    public string rare;
    public string attackArts;
    public string defenceArts;
    public string attack;
    public string defence;
    public string attackCost;
    public string defenceCost;
    public string comment;
    public string mCharaCardId;
    public string shinka;
    public string exp;
    public bool isLeader;
    public bool isFavorite;
}

public class CardNodeList : MonoBehaviour {
    // カード情報の入ったリスト
    public List<GameObject> cardNodeList;
}
