/*
 * Groups the GameObjects of one deck entry: leader and four card thumbnails, add, edit, copy and
 * delete buttons, a text object and a deck button.
 */
using UnityEngine;

public class DeckListData {
	public GameObject thumbL;
	public GameObject thumb1;
	public GameObject thumb2;
	public GameObject thumb3;
	public GameObject thumb4;
	public GameObject addButton;
	public GameObject editButton;
	public GameObject copyButton;
	public GameObject delButton;
	public GameObject textObj;
	public GameObject deckButton;
}
