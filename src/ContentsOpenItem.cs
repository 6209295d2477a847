/*
 * Fills one row of the contents-open popup. SetData stores the owning popup and kind, sets the
 * description from a locale key, and shows the icon that matches the kind. SetVisible first hides
 * all twelve icon objects and then turns on at most one. Because of this, reusing a row for a
 * different kind never leaves the previous icon showing.
 */
using UnityEngine;

	public class ContentsOpenItem : MonoBehaviour
	{
		#region 프리팹 연결 목록
		[SerializeField] private SJLabel Desc;

		[SerializeField] private GameObject BtnGoto;
		
		[SerializeField] private GameObject IconStage;
		[SerializeField] private GameObject IconBattleArena;
		[SerializeField] private GameObject IconMonster;
		[SerializeField] private GameObject IconSchoolDungeon01;
		[SerializeField] private GameObject IconSchoolDungeon02;
		[SerializeField] private GameObject IconSchoolDungeon03;
		[SerializeField] private GameObject IconSchoolDungeon04;
		[SerializeField] private GameObject IconTrainingArea;
		[SerializeField] private GameObject IconTreasure;
		[SerializeField] private GameObject IconTreasureDungeon01;
		[SerializeField] private GameObject IconTreasureDungeon02;
		[SerializeField] private GameObject IconTreasureShop;
		#endregion


		#region 내부변수
		private string Kind;
		private ContentsOpenPopup PopUp;

		#endregion

		/// <summary>
		/// desc goes to SetTextByKey, so it is a key that the label resolves, not display text. The
		/// Goto button is hidden on every call.
		/// </summary>
		public void SetData(ContentsOpenPopup popup, string kind, string desc, bool enableGotoBtn)
		{
			PopUp = popup;
			Kind = kind;
			Desc.SetTextByKey (desc);
            SetVisible(kind);
            BtnGoto.SetActive(false);
		}

        private void SetVisible(string kind)
        {
            IconStage.SetActive(false);
            IconBattleArena.SetActive(false);
            IconMonster.SetActive(false);
            IconSchoolDungeon01.SetActive(false);
            IconSchoolDungeon02.SetActive(false);
            IconSchoolDungeon03.SetActive(false);
            IconSchoolDungeon04.SetActive(false);
            IconTrainingArea.SetActive(false);
            IconTreasure.SetActive(false);
            IconTreasureDungeon01.SetActive(false);
            IconTreasureDungeon02.SetActive(false);
            IconTreasureShop.SetActive(false);

            // Kinds are compared exactly and are case-sensitive. "DailyDungeon02" shows
            // IconTreasureDungeon01, and "DailyDungeon01" shows IconTreasureDungeon02. "Guild"
            // leaves every icon hidden. Any other kind, including null, falls through to the stage
            // icon.
            switch (kind)
            {
                case "DailyDungeon02": IconTreasureDungeon01.SetActive(true); break;
                case "DailyDungeon01": IconTreasureDungeon02.SetActive(true); break;
                case "ConditionDungeon01": IconSchoolDungeon01.SetActive(true); break;
                case "ConditionDungeon02": IconSchoolDungeon02.SetActive(true); break;
                case "ConditionDungeon03": IconSchoolDungeon03.SetActive(true); break;
                case "ConditionDungeon04": IconSchoolDungeon04.SetActive(true); break;
                case "Arena": IconBattleArena.SetActive(true); break;
                case "Training": IconTrainingArea.SetActive(true); break;
                case "Guild": break;
                case "TreasureMarket": IconTreasureShop.SetActive(true); break;
                default: IconStage.SetActive(true); break;
            }
        }


		public void OnClick()
		{

		}
	}
