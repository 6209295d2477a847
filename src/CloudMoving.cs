/*
 * Moves the object back and forth along local x between left_pos_x and right_pos_x at speed units
 * per second, turning around at either bound.
 */
using UnityEngine;

public class CloudMoving : MonoBehaviour {

	public float speed = 1f;
	public float left_pos_x;
	public float right_pos_x;
	Vector3 tempPos;
	public int direction = 1;

	// Use this for initialization
	void Start () {
		tempPos = this.transform.localPosition;
	}
	
	// Update is called once per frame
	void Update () {
		// Direction 1 moves right and -1 moves left, and any other value leaves the position
		// unchanged; a step past a bound is clamped onto it before the direction flips.
		if (direction == 1) {
			tempPos = this.transform.localPosition;
			tempPos.x += Time.deltaTime * speed;
			if (tempPos.x > right_pos_x) {
				tempPos.x = right_pos_x;
				direction = -1;
			}
		} else if (direction == -1) {
			tempPos = this.transform.localPosition;
			tempPos.x -= Time.deltaTime * speed;
			if (tempPos.x < left_pos_x) {
				tempPos.x = left_pos_x;
				direction = 1;
			}
		}
		
		this.transform.localPosition = tempPos;
	}
}
