using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A view is a group of NGUI panels that UIFlow moves as one block in depth order.
/// </summary>
[RequireComponent (typeof(NewUIPanel))]
public class UIView : MonoBehaviour
{
	public enum ViewType
	{
		BaseView,
		OverlayView,
		TopView
	}

	public enum BaseViewName
	{
		hero_manage_view = 0, // 히어로 매니지 화면
		detail_hero_view = 1, // 상세 히어로 화면
		arena = 2, // 아레나 화면
		deck_setting = 3, // 덱 세팅 화면
		market_arena = 8, //  상점 아레나 용병 화면
		market_guild = 10, // 상점 길드 기부 화면
		market_cash = 11, // 상점 캐쉬 화면
		inventory = 12, // 인벤토리 화면
		training_reform = 13, // 훈련 강화화면
		invasion = 14, // 침공전 화면
		/// <summary>
		/// With no explicit value this entry is 15 and the next one is 16, filling the gap before
		/// 17.
		/// </summary>
		scholarDungeons,
		treasureDungeons,
		market_newtreasure = 17, // 새로운 보물상점화면.
		lego_view = 18,
		treasure_gold_dungeon = 19,
		event_quest = 20,		//이벤트 퀘스트 화면입니다.	
	}

	public enum OverlayViewName
	{
		material_route = 0, // 재료 보유처 화면
		popup_ui = 1, // 불가능 UI들
		mail = 3, // 우편함 화면
		highpass = 4, // 하이패스 화면
		difficulty = 5, // 난이도 선택하기 화면
		simple_popup = 6, // 간단한 팝업 화면
		main_quest = 7, // 일일 미션 화면
		daily_quest = 8, // 일일 던전 화면
		buy_popup_gold = 9, // 골드 구매하기 화면
		buy_popup_stamina = 10, // 스테미너 구매하기 화면
		account_info = 11, // 액카운트 창 화면
		check_attend = 12, // 출석부 화면
		carat_tree = 13, // 캐럿 나무 화면
		praise = 14, // 칭찬하기 화면
		equip_selected = 15, // 장착창 화면
		stage_info_from_home = 16, // 스테이지 간단 정보 창
		upgrade_hero = 17, // 넉백 확률 올리는 창
		summon_hero = 18, //소환창
		reward_popup = 19, // 보상 결과 창 팝업
		reward_list = 20, // 보상 결과 리스트 팝업
		option_ui = 21, // 옵션,공지,이벤트 창
		contents_open_popup = 22, // 던전 오픈
		invasion_rule = 23,
		mission = 25,		//action description
		iconchange = 26,		//icon 교체 화면
		cash_market_desc = 27,		//캐시 마켓의 설명들 보여주는 창
		arena_reward = 28,		//우주전 보상정보보여주는곳. 22대 점수별순위
		vip_benefit = 29,		//VIP 혜택
		coupon_popup = 30,		//쿠폰 코드 입력하는 곳
		lego_popup = 31,		//레고 보드에서 레고가 있는 스테이지에서 무엇인지 대충보기.
		lego_rewardpop = 32,		//기타 임시보상들이 여기 풀어진다
	}

	public enum TopViewName
	{
		chatting = 3, // 채팅 화면
	}

	public delegate void OnViewStateChange ();

	public ViewType viewType;

	public BaseViewName baseViewName;

	public OverlayViewName overlayViewName;
	
	public TopViewName topViewName;

	// 이 UIView가 포함하는 UI판넬들. 만약 init() 등으로 코드로서 판넬을 생성했다면 꼭
	// childPanels.Add()로 판넬을 넣어줘야함
	public List<NewUIPanel> childPanels = new List<NewUIPanel> ();

	public UIViewCloseAni closeAni;

	public delegate bool PoppableFunc ();

	public PoppableFunc IsPoppable;

	public OnViewStateChange onOpenUI;

	public OnViewStateChange onCloseUI;

	public OnViewStateChange onRestoreUI;

	public OnViewStateChange onCacheUI;

	public OnViewStateChange onReViewUI;

	public virtual bool Poppable {
		get {
			if (IsPoppable != null) {
				return IsPoppable ();
			}

			return true;
		}
	}

	/// <summary>
	/// 이 UIView가 가진 모든 UIPanel의 depth를 설정한다. UIFlow에서 사용됨
	/// </summary>
	/// <returns>The panel depth.</returns>
	/// <param name="baseDepth">Base depth.</param>
	public int SetPanelDepth (int baseDepth)
	{	
		for (int i = 0; i < childPanels.Count; i++) {
			childPanels [i].SetPanelDepth (baseDepth + i);
		}	
		return childPanels.Count;
	}

	[ContextMenu ("OpenUI")]
	public void OpenUI ()
	{
		if (onOpenUI != null) onOpenUI ();

		if (viewType == ViewType.TopView) {
			this.gameObject.SetActive (true);
		} else {
			// An active base or overlay view is not registered again, so calling OpenUI twice
			// never pushes it twice.
			if (!this.gameObject.activeSelf)
				UIFlow.GetInstance.RegisterUIView (this);
		}
	}
	[ContextMenu ("CloseUI")]
	public void CloseUI ()
	{
		if (viewType == ViewType.TopView) {
			this.gameObject.SetActive (false);
		} else {
			// This pops whatever is on top of the stack, which may not be this view.
			UIFlow.GetInstance.Pop ();
		}
	}

	public void RestoreUI ()
	{
		if (onRestoreUI != null) onRestoreUI ();
	}

	public IEnumerator CacheUI ()
	{
		// Cache waits for the close animation before onCacheUI runs, so the callback sees the
		// animation finished.
		yield return StartCoroutine ("CacheAni");
	}

	IEnumerator CacheAni ()
	{
		if (closeAni != null) {
			yield return new WaitForSeconds (closeAni.Play ());
		}

		if (onCacheUI != null) onCacheUI ();
	}

	public void ReViewUI ()
	{
		if (onReViewUI != null) onReViewUI ();
	}
}


#region fileEnd
#endregion
