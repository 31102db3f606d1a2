/*
 * Shows its GameObject when EnableObject is called and hides it one second later; each new call
 * restarts that one-second timer.
 */
using UnityEngine;
using System.Collections;

public class UserBattleSimulationNode : MonoBehaviour
{

	void Start ()
	{
	}

	void Update ()
	{
	}

	public void EnableObject()
	{
		gameObject.SetActive ( true );
		StopCoroutine ( "autoDisable" );
		StartCoroutine ( "autoDisable" );
	}

	public IEnumerator autoDisable()
	{
		yield return new WaitForSeconds(1.0f);
		gameObject.SetActive ( false );
	}
}
