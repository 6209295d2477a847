/*
 * Each frame turns this object to face the same direction as camTrans.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
	public Transform camTrans;
	Transform myTrans;
	
	void Start()
	{
		myTrans = transform;
	}
	void Update()
	{
		myTrans.forward = camTrans.forward;
	}

	void OnDestory()
	{
		camTrans = null;
	}
}
