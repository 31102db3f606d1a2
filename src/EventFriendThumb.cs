/*
 * Holds a single public y value and has no behaviour.
 */
using UnityEngine;

public class EventFriendThumb : MonoBehaviour {

	public float y;
	
}
