/*
 * Shows a brick that was just received: its icon, its name and a title chosen by localization key.
 * It fills and hides stat rows the same way as LegoPopup but shows no count or cost.
 */
using UnityEngine;
using TELRIVIO;

public class LegoRewardPopup : MonoBehaviour {

	[SerializeField]
	private SJLabel title;

	[SerializeField]
	private UITexture icon;

	[SerializeField]
	private SJLabel legoName;

	[SerializeField]
	private GameObject[] statGos;

	[SerializeField]
	private UILabel[] statLabels;

	private LegoBrickInst inst;

	public void SetInfo(LegoBrickInst _inst, string titleKey)
	{
		inst = _inst;

		MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.LEGO, inst.Icon, icon);
		title.SetTextByKey(titleKey);
		legoName.SetTextByKey(inst.Name);

		int i = 0;
		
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
		
		
	}
}
