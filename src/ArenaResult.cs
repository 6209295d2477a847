/*
 * Component with empty Start and Update; it does no work.
 */
using UnityEngine;

public class ArenaResult : MonoBehaviour {

	void Start () {
	    
	}
	
	void Update () {
	
	}
}
