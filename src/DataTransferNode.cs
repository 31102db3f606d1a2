/*
 * Holds one user record as string properties, one per field, with numbers such as level, coin and
 * counts stored as text too. Start and Update are empty, so the component only carries values and
 * callers must parse any numeric field. Nothing in this class fills or reads the properties.
 */
using UnityEngine;

public class DataTransferNode : MonoBehaviour {

	public string id{ get; set; }
	public string nickname{ get; set; }
	public string hikitugi{ get; set; }
	public string zokusei{ get; set; }
	public string level{ get; set; }
	public string exp{ get; set; }
	public string coin{ get; set; }
	public string a_cost{ get; set; }
	public string d_cost{ get; set; }
	public string hp{ get; set; }
	public string max_card_count{ get; set; }
	public string tousei_count{ get; set; }
	public string item{ get; set; }
	public string trap{ get; set; }
	public string kaihuku{ get; set; }
	public string battle_his{ get; set; }
	public string login_his{ get; set; }
	public string max_friend_count{ get; set; }
	public string age{ get; set; }
	public string login_count{ get; set; }
	public string login_continue_count{ get; set; }
	public string shoutai_user_id{ get; set; }
	public string uuid{ get; set; }
	public string dev_token{ get; set; }
	public string os{ get; set; }
	public string gacha_service{ get; set; }

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

}
