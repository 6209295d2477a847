/*
 * Holds one skill's localized description and shows it only while the widget is pressed after a
 * skill has been set.
 */
using UnityEngine;
using TELRIVIO;

public class HeroSkillDesc : MonoBehaviour {

    [SerializeField]
    private GameObject DescObj;
    [SerializeField]
    private SJLabel DescLabel;

    private bool active;

	public void SetNothing()
	{
		active = false;
	}

    public void SetSkillId(string id, int index, int lv)
    {
        IOSkillInfo.Skill skill = IOSkillInfo.GetInstance.GetSkill(id, (IOSkillInfo.SkillType)index);
        active = true;

        // Each description parameter is evaluated at the given level, and the results fill the
        // description key's placeholders in order.
        var parameters = skill.Desc_Parameter;
        var strParams = new string[parameters.Count];

        for (int i = 0; i < parameters.Count; i++)
        {
            strParams[i] = parameters[i].EvalStr(lv);
        }
        DescLabel.SetTextByKey(skill.Description, strParams);
    }

	private void OnPress(bool press)
	{
		if(press && active)
		{
            DescObj.SetActive(true);
		}
		else
		{
            DescObj.SetActive(false);
        }
	}
}
