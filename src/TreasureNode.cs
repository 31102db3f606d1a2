/*
 * Data holder for one treasure series and its reward card. The treasure screens fill it from JSON
 * and pass it between scenes through static fields, and mDetailText holds raw reply JSON.
 */
using UnityEngine;
using MiniJSON;

public class TreasureNode : MonoBehaviour
{
	public int count;
	public int trap_count = 0; //罠をしかけた数
	public string mCardId;
	public string mCardName;
	public string mSeriesId;
	public string mSeriesName;
	public string mCharaImg;
	public string mDetailText;
	public string mTreasureThumbZokusei;
	public string mTreasureThumbNum;
	
	public string zokusei;
	public string shinka;
	public string level;
	public string rare;
	public string attackArts;
	public string defenceArts;
	public string attack;
	public string defence;
	public string attackCost;
	public string defenceCost;
	public string comment;
}
