/*
 * Parallax background that follows the battle camera. Awake caches the camera, its orthographic
 * size and the two checker positions, then Init lays each layer's sprites in a row 640 apart.
 * Update compares the camera's x and size with the previous frame. A size change shifts back and
 * front layers vertically, and an x change moves the checkers with the camera and each layer by
 * its own factor. ScrollObj then wraps sprites that fall behind the checker in the direction of
 * travel to the far end of their row.
 */
using System.Collections.Generic;
using UnityEngine;

public class BGscroll : MonoBehaviour {
	public List<SpriteRenderer> backRenderer;
	public List<SpriteRenderer> midRenderer;
	public List<SpriteRenderer> TfrontRenderer;
	public List<SpriteRenderer> BfrontRenderer;

	public GameObject RightChecker;
	public GameObject LeftChecker;
	public GameObject LightObj;
	
	Vector3 PrevCameraPos;
	int MoveIndex = 0;
	GameObject mainCamera;
	Camera mainCameraInfo;
	float preCameraInfo;

	Vector3 CheckerResetPosR;
	Vector3 CheckerResetPosL;

	void Awake() {
		mainCamera = BattleManager.GetInstance.battleCamera.gameObject;
		PrevCameraPos = mainCamera.transform.localPosition;
		mainCameraInfo = mainCamera.GetComponent<Camera>();
		preCameraInfo = mainCameraInfo.orthographicSize;

		CheckerResetPosR = RightChecker.transform.localPosition;
		CheckerResetPosL = LeftChecker.transform.localPosition;

		Init ();
	}

	public void Init() {
		float backYpos = backRenderer[0].gameObject.transform.localPosition.y;
		float midYpos = midRenderer[0].gameObject.transform.localPosition.y; 

		float BfrontYpos = 0f;
		if(BfrontRenderer.Count != 0)
			BfrontYpos = BfrontRenderer[0].gameObject.transform.localPosition.y;


		Vector3 newPos = Vector3.zero;
		// Columns start at -960 and step by 640; with three sprites they sit at -960, -320 and
		// 320.
		newPos.x = -960f;
		// Top-front sprites use a fixed y instead of their current one.
		Vector3 newPosT = new Vector3 (newPos.x,  -422f, 0f);


		// Indexed by backRenderer's count, so mid and any non-empty front lists need at least as
		// many entries.
		for (int i = 0; i < backRenderer.Count; i ++) {
			newPos.y = backYpos;
			backRenderer[i].gameObject.transform.localPosition = newPos;

			newPos.y = midYpos;
			midRenderer[i].gameObject.transform.localPosition = newPos;

			newPos.y = BfrontYpos;
			if(BfrontRenderer.Count != 0)
			if(BfrontRenderer[i] != null)
			BfrontRenderer[i].gameObject.transform.localPosition = newPos;

			if(TfrontRenderer.Count != 0)
			if(TfrontRenderer[i] != null)
			TfrontRenderer[i].gameObject.transform.localPosition = newPosT;
		

			newPos.x += 640;
			newPosT.x+= 640;
		}

		// Light
		if(LightObj != null)
		{
			LightObj.transform.localPosition = new Vector3(mainCamera.transform.localPosition.x,0f,0f);  
		}

		RightChecker.transform.localPosition = CheckerResetPosR;
		LeftChecker.transform.localPosition = CheckerResetPosL;

		// With the last x at 0, the next Update treats any non-zero camera x as a move and shifts
		// everything by it.
		PrevCameraPos.x = 0f;
	}
	
	void Update () {
		Vector3 CurrentCameraPos = mainCamera.transform.localPosition;
		if(LightObj != null)
		{
			LightObj.transform.localPosition = new Vector3(mainCamera.transform.localPosition.x,0f,0f);  
		}
		if(preCameraInfo != mainCameraInfo.orthographicSize) {
			// Positive when the size shrinks. Back sprites shift by 0.2 of the gap, bottom-front
			// by -0.5 and top-front by +0.5.
			float gapSize = preCameraInfo - mainCameraInfo.orthographicSize;
			for (int i = 0; i < backRenderer.Count; i ++) {
				backRenderer[i].gameObject.transform.Translate(0 ,gapSize * 0.2f , 0);

				
				if(BfrontRenderer.Count != 0)
					BfrontRenderer[i].gameObject.transform.Translate(0 , -gapSize * 0.5f , 0);

				if(TfrontRenderer.Count != 0)
					TfrontRenderer[i].gameObject.transform.Translate(0 , gapSize * 0.5f , 0);
			}

			preCameraInfo = mainCameraInfo.orthographicSize;
		}

		if (PrevCameraPos.x != CurrentCameraPos.x) {
			// Example: a move of 10 shifts the checkers +10, back sprites +8 and front sprites
			// -10; mid sprites are only wrapped.
			float move = CurrentCameraPos.x - PrevCameraPos.x;
			// true : LeftChecker
			// false : RightChecker
			bool isLeft = CurrentCameraPos.x - PrevCameraPos.x < 0f ? true : false;


			RightChecker.transform.Translate (move, 0, 0);
			LeftChecker.transform.Translate (move, 0, 0);

			for (int i = 0; i < backRenderer.Count; i ++) {
				backRenderer[i].gameObject.transform.Translate(move * 0.8f , 0 , 0);
				ScrollObj(backRenderer[i] , isLeft); 


				if(BfrontRenderer.Count != 0)
				{
					BfrontRenderer[i].gameObject.transform.Translate(-move , 0 , 0);
					ScrollObj(BfrontRenderer[i] , isLeft);
				}

				if(TfrontRenderer.Count != 0)
				{
					TfrontRenderer[i].gameObject.transform.Translate(-move , 0 , 0);
					ScrollObj(TfrontRenderer[i] , isLeft);
				}

				ScrollObj(midRenderer[i] , isLeft);
			}
			
			PrevCameraPos = CurrentCameraPos;
		}
	}

	// for example 
	// if bg width 640 and move right then renderer.x + 640 * visual object num
	// and other
	// left -640 * visual object num
	bool ScrollObj(SpriteRenderer renderer , bool isLeft) {
		// Tile count comes from backRenderer for every layer. Example with three tiles moving
		// right: a sprite at x 0 jumps +1920 once the right checker passes 320. The return value
		// shows whether it wrapped and is unused by Update.
		Vector3 checkerPos;

		if(isLeft) {
			checkerPos = LeftChecker.transform.localPosition;
		} else {
			checkerPos = RightChecker.transform.localPosition;
		}

		Vector3 rendererPos = renderer.gameObject.transform.localPosition;

		if(isLeft == false) {
			if(checkerPos.x > rendererPos.x + 320) {
				Vector3 moveSize = renderer.gameObject.transform.localPosition;
				moveSize.x += 640 * backRenderer.Count;
				renderer.gameObject.transform.localPosition = moveSize;
				return true;
			}
		} else {
			// Mirror case: a sprite more than half a tile right of the left checker jumps to the
			// left end.
			if(checkerPos.x < rendererPos.x - 320) {
				Vector3 moveSize = renderer.gameObject.transform.localPosition;
				moveSize.x -= 640 * backRenderer.Count;
				renderer.gameObject.transform.localPosition = moveSize;
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Both front lists share one render-queue value.
	/// </summary>
	public void SetDepth(int back, int mid, int front) {
		for(int i = 0; i < backRenderer.Count; i ++) {
			backRenderer[i].material.renderQueue = back; 
			midRenderer[i].material.renderQueue = mid;

			if(BfrontRenderer.Count != 0)
				BfrontRenderer[i].material.renderQueue = front;
			
			if(TfrontRenderer.Count != 0)
				TfrontRenderer[i].material.renderQueue = front;


		}
	}
}
