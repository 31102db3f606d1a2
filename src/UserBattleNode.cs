/*
 * Holds a battle deck as parsed dictionaries: the deck row, four user/master card pairs and a
 * leader pair, the user record, a detail string, and totals.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UserBattleNode : MonoBehaviour
{
	public IDictionary tUserDeck;
	public IDictionary tUserCard1;
	public IDictionary mCard1;
	public IDictionary tUserCard2;
	public IDictionary mCard2;
	public IDictionary tUserCard3;
	public IDictionary mCard3;
	public IDictionary tUserCard4;
	public IDictionary mCard4;
	public IDictionary tUserLeaderCard;
	public IDictionary mLeaderCard;
	public IDictionary mUser;
	public string mDetail;
	public int sumCost = 0;
	public int sumAttack = 0;
	public int sumDefence = 0;
}
