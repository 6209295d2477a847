/*
 * Builds a horizontal strip of RouletteCard items from data.roulette, repeating the whole list
 * until there are at least minItemCount items, and finds the first card matching the single entry
 * of data.reward. SetRoulette must run first, since it sets items, targetItem and the stopping
 * mode that the Roulette coroutine uses. Roulette slides every item right each frame and moves the
 * last item to the front whenever the first passes one cell, so the strip loops. After the target
 * has reached the front maxSpinCount times it slows down and stops, with an optional overshoot and
 * return.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using LitJson;

public class AttendaceRoulette : MonoBehaviour {
	public UIGrid roulette;
	public GameObject baseItem;

	public int centerItemPos = 0;

	public float speed;
	public float maxSpinCount;
	public ColorAnimation edgeAni;

	private Vector2 cellSize;
	private List<GameObject> items;
	private GameObject targetItem;

	private int minItemCount = 8;

	/// <summary>
	/// Items from an earlier run are destroyed first. Whole copies of the list are added until the
	/// count reaches minItemCount, e.g. 3 entries give 3, then 6, then 9 items.
	/// </summary>
	public IEnumerator SetRoulette(JsonData data) {
		waitForEndOfFrame = new WaitForEndOfFrame();
		if (items != null) {
			items.ForEach(delegate(GameObject go) {
				DestroyImmediate(go);
			});
		}
		items = new List<GameObject>();
		cellSize = new Vector2(roulette.cellWidth, roulette.cellWidth);

		int itemCount = minItemCount;

		JsonData rouletteData = data.GetField("roulette");

		for (int i = 0; i < rouletteData.Count; i++) {
			GameObject item = Instantiate(baseItem, Vector3.zero, Quaternion.identity) as GameObject;
			item.transform.parent = roulette.transform;
			item.transform.localScale = Vector3.one;
			item.transform.SetSiblingIndex(i);
			item.SetActive(true);
			item.GetComponent<RouletteCard>().SetRewardIcon(rouletteData[i].GetField("type").ToString(), (int)rouletteData[i].GetField("amount"));
			item.name = i.ToString();
			items.Add(item);
		}

		while (items.Count < itemCount) {
			for (int i = 0; i < rouletteData.Count; i++) {
				GameObject item = Instantiate(baseItem, Vector3.zero, Quaternion.identity) as GameObject;
				int realI = i + rouletteData.Count;
				item.transform.parent = roulette.transform;
				item.transform.localScale = Vector3.one;
				item.transform.SetSiblingIndex(realI);
				item.SetActive(true);
				item.GetComponent<RouletteCard>().SetRewardIcon(rouletteData[i].GetField("type").ToString(), (int)rouletteData[i].GetField("amount"));
				item.name = realI.ToString();
				items.Add(item);
			}
		}

		Reposition();

		for (int i = 0; i < items.Count; i++) {
			RouletteCard card = items[i].GetComponent<RouletteCard>();
			string type = string.Empty;
			// The last key of the reward object is taken as the type and its value as the amount,
			// e.g. {"gold": 500} gives type gold and amount 500.
			foreach (string key in data.GetField("reward").Keys) {
				type = key;
			}
			int amount = (int)data.GetField("reward").GetField(type);
			
			if (card.type == type && card.amount == amount) {
				targetItem = items[i];
				break;
			}
		}

		if (targetItem == null) {
			Debug.LogError("No reward in roulette list");
			yield break;
		}

		// Half the time the wheel stops directly with a minimum speed of 200; otherwise the
		// minimum is 500 and it overshoots and comes back.
		float ranNum = UnityEngine.Random.Range(0f, 1f);
		if (ranNum <= 0.5) {
			stopImmediately = true;
			minSpeed = 200f;
		} else {
			stopImmediately = false;
			minSpeed = 500f;
		}

		yield return StartCoroutine("Roulette");
	}

	private WaitForEndOfFrame waitForEndOfFrame;
	private bool stopImmediately;
	private float minSpeed;

	public IEnumerator Roulette() {
		float offset = 0;
		int count = 0;
		while (true) {
			// Unscaled delta time keeps the spin moving when Time.timeScale is 0.
			offset = Time.unscaledDeltaTime * speed;
			MoveAllGO(new Vector3(offset, 0, 0));

			if (items[0].transform.localPosition.x > cellSize.x) {
				PopAndPush();
				Reposition();
				offset = 0;
				if (items[0] == targetItem) 
					count++;
			}

			if (count == maxSpinCount) {
				// Speed falls in a straight line with each wrap, e.g. speed 1000, centerItemPos 0
				// and 9 items give 1000, about 889, about 778, and so on, never dropping below
				// minSpeed. It stops after that many more wraps.
				int decreaseCount = (centerItemPos + items.Count);
				while (true) {
					float currentSpeed = speed * decreaseCount / (centerItemPos + items.Count);
					if (currentSpeed < minSpeed) {
						currentSpeed = minSpeed;
					}
					offset = Time.unscaledDeltaTime * currentSpeed;
					MoveAllGO(new Vector3(offset, 0, 0));

					if (items[0].transform.localPosition.x > cellSize.x) {
						PopAndPush();
						Reposition();
						offset = 0;

						decreaseCount--;
					}
					currentSpeed = 100;
					if (decreaseCount == 0) {
						if (!stopImmediately) {							
							// Overshoot: moves right at 100 until the first item reaches x 40,
							// then back left at 200 until it reaches x 0; Reposition then snaps
							// the strip to the grid.
							while (items[0].transform.localPosition.x < 40) {
								offset = Time.unscaledDeltaTime * currentSpeed;
								MoveAllGO(new Vector3(offset, 0, 0));
								yield return waitForEndOfFrame;
							}
							currentSpeed = 200;
							while (items[0].transform.localPosition.x > 0) {
								offset = Time.unscaledDeltaTime * currentSpeed;
								MoveAllGO(new Vector3(-offset, 0, 0));
								yield return waitForEndOfFrame;
							}
						}
						Reposition();
						edgeAni.StartAnimation();
						yield break;
					}
					yield return waitForEndOfFrame;
				}
			}

			yield return waitForEndOfFrame;
		}
	}

	/// <summary>
	/// Rotates the last item to index 0 in both the hierarchy and the list, keeping their order the
	/// same.
	/// </summary>
	private void PopAndPush() {
		items[items.Count - 1].transform.SetSiblingIndex(0);
		items.Insert(0, items[items.Count - 1]);
		items.RemoveAt(items.Count - 1);
	}

	private void MoveAllGO(Vector3 offSet) {
		for (int i = 0; i < items.Count; i++) {
			items[i].transform.localPosition = items[i].transform.localPosition + offSet;
		}
	}

	/// <summary>
	/// Places item i at x equal to i times the cell width, dropping the leftover offset from the
	/// last frame.
	/// </summary>
	private void Reposition() {
		Vector3 center = new Vector3(cellSize.x, 0, 0);
		for (int i = 0; i < items.Count; i++) {
			items[i].transform.localPosition = center * i;
		}
	}
}
