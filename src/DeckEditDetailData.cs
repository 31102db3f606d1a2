/*
 * Widgets of one deck slot, found by name in DeckEditDetail.Awake and then shown or filled by
 * setData.
 */
using UnityEngine;

public class DeckEditDetailData {
	public GameObject addButton;
	public GameObject thumb;
	public GameObject level;
	public GameObject attack;
	public GameObject diffence;
	public GameObject cost;
	public GameObject ex;
	public GameObject changeButton;
	public GameObject delButton;
}
