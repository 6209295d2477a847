/*
 * Shows one brick's icon, name, owned count, stats and change cost, with the count read from the
 * brick list of the open LegoView. ChangeLego sends a change_lego request. The response removes
 * one of the old brick, adds the brick the server returned, and calls SetInfo again so the popup
 * now shows the new brick. Characters 1–2 of the brick Id act as a level: "05" blocks changing and
 * hides the cost.
 */
using UnityEngine;
using TELRIVIO;

public class LegoPopup : MonoBehaviour {

	[SerializeField]
	private UITexture icon;

	[SerializeField]
	private SJLabel legoName;

	[SerializeField]
	private UILabel legoCount;

	[SerializeField]
	private UILabel costLabel;

	[SerializeField]
	private GameObject btnBlock;

	[SerializeField]
	private GameObject[] statGos;

	[SerializeField]
	private UILabel[] statLabels;

	[SerializeField]
	private GameObject noCostBtn;

	[SerializeField]
	private GameObject CostBtn;

	private LegoBrickInst inst;

	public void SetInfo(LegoBrickInst _inst)
	{
		inst = _inst;

		MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.LEGO, inst.Icon, icon);

		legoName.SetTextByKey(inst.Name);

		var lego = ViewContainer.GetViewUI(UIView.BaseViewName.lego_view).GetComponent<LegoView>();

		legoCount.text = lego.brickList.GetCount(inst.Id).ToString();

		int i = 0;

		// Fills stat rows in order until either the stats or the slots run out. The loop below
		// hides any slots left over, so rows from a previously shown brick do not remain visible.
		foreach (var kv in inst.LegoStatus.GetAvailablStatStrings())
		{
			if(i>= statGos.Length)
				break;

			statGos[i].SetActive(true);
			statLabels[i].text = Singleton<Locale>.GetInstance.GetValue("Common_HeroStatus_" + kv.Key) + ": " + kv.Value;

			++i;
		}

		for(int j=i;j<statGos.Length;++j)
		{
			statGos[j].SetActive(false);
		}

		// Characters 1–2 of the Id are parsed and reduced by one to form the cost index; for
		// example "03" gives index 2. int.Parse throws if those characters are not digits.
		var cost = Singleton<LegoSystemInfo>.GetInstance.GetLegoChangeGold(int.Parse(inst.Id.Substring(1,2)) - 1);

		if(cost > 0)
		{
			CostBtn.SetActive(true);
			noCostBtn.SetActive(false);
			costLabel.text = cost.ToString ();
		}
		else
		{
			CostBtn.SetActive(false);
			noCostBtn.SetActive(true);
		}

		bool isFullEvol = inst.Id.Substring(1,2) == "05";

		btnBlock.SetActive(isFullEvol);
		costLabel.transform.parent.gameObject.SetActive(!isFullEvol);

	}

	public void ChangeLego()
	{
		if(inst.Id.Substring(1,2) == "05")
		{
			Debug.Log("Can't change, Full Evol");
			return;
		}

		RequestChangeLego();
	}

	void RequestChangeLego()
	{
		var lego = ViewContainer.GetViewUI(UIView.BaseViewName.lego_view).GetComponent<LegoView>();

		// Makes no request when the player holds none of this brick.
		var cnt = lego.brickList.GetCount(inst.Id);

		if(cnt <= 0)
			return;

		var data = new LitJson.JsonData();

		// The whole Id must parse as an int, or int.Parse throws before any request is sent.
		data["lego_id"] = int.Parse (inst.Id);

		MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2("change_lego",data,ResponseChangeLego,OnFail, true, true);

	}

	void ResponseChangeLego(LitJson.JsonData data)
	{
		var lego = ViewContainer.GetViewUI(UIView.BaseViewName.lego_view).GetComponent<LegoView>();

		var tmpData = LitJson.ExJsonData.GetField(data,"reward");

		// The new brick id is the "base" field of the first entry in reward.materials.
		var newbase = LitJson.ExJsonData.GetField(LitJson.ExJsonData.GetField(tmpData,"materials")[0],"base").ToString();

		lego.brickList.SubItem(inst.Id,1);
		lego.brickList.AddItem(newbase,1);

		SetInfo(Singleton<LegoBaseInfo>.GetInstance.GetBrickInst(newbase));

	}

	void OnFail (string msg)
	{
		Debug.Log(msg);
	}
}
