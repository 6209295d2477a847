/*
 * Attendance cards built on BaseAttendCard. AttendCard shows the reward for its inherited weekday,
 * read from data.rewards under a three-letter day key. AttendCardSunday instead shows a chest
 * whose tier depends on attend_count. SetReward sets each card's static look, and the
 * ReceiveReward coroutine plays the collection animation.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System;
using UnityEngine;
using LitJson;
using TELRIVIO;

public class AttendCard : BaseAttendCard {
	public UISprite cardTab;
	public Color todayColor;
	public Color otherColor;

	public UISprite rewardSprite;
	public UITexture rewardTex;
	public SJLabel rewardLabel;
	public SJLabel rewardCountLabel;
	public GameObject completedGO;

	public ScaleAnimation completeAni1;
	public AlphaAnimation completeAni2;
	public AlphaAnimation completeAni3;
	public ColorAnimation colorAni;

	/// <summary>
	/// Received cards show the completion mark with its animations stopped, so it appears in its
	/// final state. The reward is read under the card's day key, e.g. Tuesday reads
	/// rewards.tue.type and rewards.tue.amount.
	/// </summary>
	public override void SetReward(JsonData data, bool _isReceived, bool isToday) {
		isReceived = _isReceived;
		if (isReceived) {
			completedGO.SetActive(isReceived);

			completeAni1.StopAnimation();
			completeAni2.StopAnimation();
			completeAni3.StopAnimation();
		} else {
			completedGO.SetActive(isReceived);
		}

		SetRewardIcon(data.GetField("rewards").GetField(DayToString(day)).GetField("type").ToString(), (int)data.GetField("rewards").GetField(DayToString(day)).GetField("amount"));
	}

	/// <summary>
	/// Gold, carat and stamina use fixed sprites with their own sizes. Any other type is treated as
	/// a material id whose icon is loaded into the texture and whose name is localized.
	/// </summary>
	private void SetRewardIcon(string type, int amount) {
		switch (type) {
		case "gold" :
			rewardTex.gameObject.SetActive(false);
			rewardSprite.spriteName = "Gold";
			rewardSprite.width = 64;
			rewardSprite.height = 64;
			rewardLabel.SetTextByKey("Common_Goods_Gold");
			rewardCountLabel.SetText(amount.ToString());
			break;
		case "carat" :
			rewardTex.gameObject.SetActive(false);
			rewardSprite.spriteName = "Carat";
			rewardSprite.width = 40;
			rewardSprite.height = 63;
			rewardLabel.SetTextByKey("Common_Goods_Carat");
			rewardCountLabel.SetText(amount.ToString());
			break;
		case "stamina" :
			rewardTex.gameObject.SetActive(false);
			rewardSprite.spriteName = "Stamina";
			rewardSprite.width = 34;
			rewardSprite.height = 64;
			rewardLabel.SetTextByKey("Common_Goods_MainStamina");
			rewardCountLabel.SetText(amount.ToString());
			break;
		default :
			rewardTex.gameObject.SetActive(true);
			rewardSprite.spriteName = "HeroBox1";
			rewardSprite.width = 90;
			rewardSprite.height = 90;
			MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, MaterialBaseInfo.GetInstance.GetIcon(type), rewardTex);
			rewardLabel.SetText(Singleton<Locale>.GetInstance.GetValue(MaterialBaseInfo.GetInstance.GetName(type)));
			rewardCountLabel.SetTextByKey("Home_AttendanceCheck_Material", amount.ToString());
			break;
		}
	}

	/// <summary>
	/// The two fades start alongside the scale animation, but the coroutine waits only for the
	/// scale animation to finish.
	/// </summary>
	public override IEnumerator ReceiveReward() {
		completedGO.SetActive(true);
		StartCoroutine(completeAni2.Animation());
		StartCoroutine(completeAni3.Animation());
		yield return StartCoroutine(completeAni1.Animation());
	}

	/// <summary>
	/// Gives the keys used under "rewards"; the default branch also returns "mon".
	/// </summary>
	public string DayToString(DayOfWeek day) {
		switch (day) {
		case DayOfWeek.Monday :
			return "mon";
		case DayOfWeek.Tuesday :
			return "tue";
		case DayOfWeek.Wednesday :
			return "wed";
		case DayOfWeek.Thursday :
			return "thu";
		case DayOfWeek.Friday :
			return "fri";
		case DayOfWeek.Saturday :
			return "sat";
		case DayOfWeek.Sunday :
			return "sun";
		default :
			return "mon";
		}
	}
}

public class AttendCardSunday : BaseAttendCard {
	public MoveAnimation moveAni;

	public GameObject unknownBox;
	public AlphaAnimation unknownBoxAni;
	public GameObject[] chestBox;
	public AlphaAnimation[] chestBoxAni;

	public Color todayColor;
	public Color otherColor;
	public UIWidget cardTab;

	public GameObject completeGo;
	public AlphaAnimation completeAni1;
	public AlphaAnimation completeAni2;
	public ScaleAnimation completeAni3;

	private int chestValue;
	public float auraDuration = 0.2f;

	public override void SetReward(JsonData data, bool isReceived, bool isToday) {
		unknownBox.SetActive(true);
		for (int i = 0; i < chestBox.Length; i++) {
			chestBox[i].SetActive(false);
		}

		// Counts 1 to 3 pick chest 0, 4 to 6 chest 1, and 7 chest 2; any other count leaves
		// chestValue as it was, which starts at 0.
		switch ((int)data.GetField("attend_count")) {
		case 1 :
			chestValue = 0;
			break;
		case 2 :
			chestValue = 0;
			break;
		case 3 :
			chestValue = 0;
			break;
		case 4 :
			chestValue = 1;
			break;
		case 5 :
			chestValue = 1;
			break;
		case 6 :
			chestValue = 1;
			break;
		case 7 :
			chestValue = 2;
			break;
		}

		if (isReceived) {
			completeGo.SetActive(true);

			completeAni1.StopAnimation();
			completeAni2.StopAnimation();
			completeAni3.StopAnimation();
		} else {
			completeGo.SetActive(false);
		}
	}
	
	/// <summary>
	/// Runs in sequence: fade the unknown box, swap in the chosen chest, play its animation, wait
	/// auraDuration, then the move animation.
	/// </summary>
	public override IEnumerator ReceiveReward() {
		yield return StartCoroutine(unknownBoxAni.Animation());
		unknownBox.SetActive(false);
		chestBox[chestValue].SetActive(true);
		yield return StartCoroutine(chestBoxAni[chestValue].Animation());
		yield return new WaitForSeconds(auraDuration);
		yield return StartCoroutine(moveAni.Animation());
	}

	/// <summary>
	/// Starts the completion animations, whereas SetReward stops them for cards already received.
	/// </summary>
	public void CompleteAni() {
		completeGo.SetActive(true);
		completeAni1.StartAnimation();
		completeAni2.StartAnimation();
		completeAni3.StartAnimation();
	}
}
