/*
 * Flies a textured object between fixed waypoints on the map. OnEnable places it at a random
 * waypoint and MoveInvke starts a flight, then re-invokes itself every 40 to 60 seconds, stopping
 * the previous flight each time. Each flight shows the next texture in TextureList, picks a
 * different waypoint, turns toward it and moves at 150 units per second. OnDisable stops the
 * flight and the pending invoke.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WorldMapMoveObject : MonoBehaviour
{
	public List<Texture> TextureList;
	
	private List<Vector3> targetPos = new List<Vector3>();
	
	public float Speed = 150.0f;
	
	public UITexture ObjTexture;
	
	private int CurrentPosIndex;

	Coroutine corout;

	void OnEnable()
	{
		targetPos.Clear();
		targetPos.Add(new Vector3(-1179, 198, -95));
		targetPos.Add(new Vector3(0, -549, -95));
		targetPos.Add(new Vector3(1164, 247, -95));
		targetPos.Add (new Vector4 (833, -1300, -95));
		CurrentPosIndex = UnityEngine.Random.Range(0, targetPos.Count - 1);
		gameObject.transform.position = targetPos[CurrentPosIndex];
		
		gameObject.transform.forward = new Vector3(1, 0, 0);
		gameObject.transform.up = new Vector3(0, 0, -1);
		
		gameObject.transform.localRotation = Quaternion.Euler(Vector3.zero);

		MoveInvke();
	}
	
	void OnDisable()
	{
		Debug.Log ("MoveObj disable");

		if(corout != null)
		{
			StopCoroutine(corout);
		}

		CancelInvoke("MoveInvke");
	}
	
	int temp;
	void MoveInvke()
	{
		if(corout != null)
		{
			StopCoroutine(corout);
		}
		
		corout = StartCoroutine(MoveObject());
		
		Invoke("MoveInvke", UnityEngine.Random.Range(40f, 60f));
	}
	
	IEnumerator MoveObject()
	{
		int targetIndex = 0;
		int TextureIndex = temp;
		
		temp++;
		
		if(temp >= TextureList.Count)
		{
			temp = 0;
		}
		
		ObjTexture.mainTexture = TextureList[TextureIndex];
		ObjTexture.width = TextureList[TextureIndex].width;
		ObjTexture.height = TextureList[TextureIndex].height;
		
		// Re-picks once per frame until the target differs from the current waypoint.
		while(targetIndex == CurrentPosIndex)
		{
			targetIndex = UnityEngine.Random.Range(0, targetPos.Count - 1);
			yield return null;
		}
		
		Vector3 target = targetPos[targetIndex];
		
		CurrentPosIndex = targetIndex;
		
		Vector3 pos = gameObject.transform.position;
		
		Vector3 lookVec = (target - pos).normalized;
		
		// The z rotation is the angle, in degrees, of the difference between the direction to the
		// target and the current forward vector.
		float dy = lookVec.y - gameObject.transform.forward.y;
		float dx = lookVec.x - gameObject.transform.forward.x;
		float rotateDegree = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
		
		gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, rotateDegree));
		
		// MoveTowards lands exactly on the target, so the x comparison is met on arrival.
		while (pos.x != target.x)
		{
			gameObject.transform.position = Vector3.MoveTowards(pos, target, Time.deltaTime * 150);
			pos = gameObject.transform.position;
			
			yield return null;
		}
	}
}
