/*
 * Holds per-row friend and card values that list screens read back on button clicks.
 */
using UnityEngine;

public class FriendNode : MonoBehaviour
{
	public string friendId;
	public string nickname;
	public string level;
	public string logindate;
	public string cardId;
	public int attack;
	public int deffence;
}
