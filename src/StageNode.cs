/*
 * Per-stage data StageList writes on build and reads on button tap.
 */
using UnityEngine;

public class StageNode : MonoBehaviour {
	public string id;
	public string quest_id;
	public int stage_num;
	public int consumehp;
	public int background_id;
}
