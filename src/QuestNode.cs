/*
 * Holds a quest row's id and number for its try button handler.
 */
using UnityEngine;

public class QuestNode : MonoBehaviour {
	public string quest_id;
	public int quest_num;
}
