using UnityEngine;
using MiniJSON;

public class UserBattleListMovement : MonoBehaviour
{
	Vector3 mPos;

	// Use this for initialization
	void Start () {
		mPos = this.transform.localPosition;
	}
	
	// Update is called once per frame
	void Update () {
		// Slides left 0.5 units per frame until x reaches 0, then rests at x -0.05.
		if (mPos.x > 0){
			this.transform.localPosition = mPos;
			mPos.x -= 0.5f;
		}else{
			this.transform.localPosition = mPos;
			mPos.x = -0.05f;
		}
	}
}
