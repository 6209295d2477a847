/*
 * Holds one entry of the UIFlow stack. An entry is either a base view with overlays stacked on it,
 * or a custom action made of a handler object, a callback and a readiness predicate, which can
 * also carry overlays. Poppable and CurrentShowUI are decided by the top overlay while one exists.
 * OnCache hides the views from the top down and waits for each close animation. OnRestore
 * reactivates them from the bottom up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// UIFlow에 들어가는 Unit이다. 베이스인 page 뷰와 그 이후에 팝업되는 오버레이 뷰이다.
/// 두개가 가질 수 있는 optional한 view container(stack 및 queue)가 있다.
/// 클래스에서 view와 custom action은 차이가 없다
/// </summary>
public class ViewUnit
{
	public UIView BaseView{ get; private set; }
	/// <summary>
	/// The action constructor does not set this list, so it relies on this initializer for an empty
	/// list.
	/// </summary>
	public List<UIView> OverlayViews = new List<UIView> ();

	public ViewUnit (UIView baseView)
	{
		this.BaseView = baseView;
		OverlayViews = new List<UIView> ();
	}

	public GameObject ActionHandler;
	public Action ActionUnit;
	public Func<bool> ReadyToPopActionUnit;

	public ViewUnit (GameObject actionHandler, Action action, Func<bool> readyToPopActionUnit)
	{
		ActionHandler = actionHandler;
		ActionUnit = action;
		ReadyToPopActionUnit = readyToPopActionUnit;
	}

	/// <summary>
	/// For an action unit with no overlays, the unit is poppable when its readiness predicate
	/// returns true.
	/// </summary>
	public bool Poppable {
		get {
			if (HasActionUnit) {
				if (HasOverlayView) {
					return OvelayViewTop.Poppable;
				} else {
					return ReadyToPopActionUnit ();
				}
			} else {

				if (HasOverlayView) {
					return OvelayViewTop.Poppable;
				} else {
					return BaseView.Poppable;
				}
			}
		}
	}

	public bool IsEmpty {
		get { return (OverlayViews.Count == 0) && (BaseView == null); }
	}

	public UIView CurrentShowUI {
		get {
			if (HasOverlayView) return OverlayViews [OverlayViews.Count - 1];
			return BaseView;
		}
	}

	public bool HasOverlayView {
		get { return OverlayViews.Count > 0; }
	}

	public UIView OvelayViewTop {
		get {
			if (!HasOverlayView) return null;
			return OverlayViews [OverlayViews.Count - 1];
		}
	}

	public bool HasActionUnit {
		// A unit counts as an action only when both the callback and the predicate are set.
		get { return ActionUnit != null && ReadyToPopActionUnit != null; }
	}

	public void AddOverlayView (UIView overlayView)
	{
		OverlayViews.Add (overlayView);	
	}

	public UIView PopOverlayView ()
	{
		UIView v = OvelayViewTop;
		OverlayViews.RemoveAt (OverlayViews.Count - 1);

		return v;
	}

	/// <summary>
	/// 각 유니트에 있는 모든 view(BaseView 및 Optional OverlayViews)에 caching 및 restore 메시지를 보내는 함수
	/// </summary>
	/// <returns>The cache.</returns>
	public IEnumerator OnCache ()
	{
		int i = 0;
		while (i < OverlayViews.Count) {
			// Index Count - i - 1 walks from the top overlay down. With 3 overlays the order is 2,
			// 1, 0, and the base view goes last.
			yield return OverlayViews [OverlayViews.Count - i - 1].StartCoroutine (OverlayViews [OverlayViews.Count - i - 1].CacheUI ());
			OverlayViews [OverlayViews.Count - i - 1].gameObject.SetActive (false);
			
			i++;
		}
		if (BaseView != null) {
			yield return BaseView.StartCoroutine (BaseView.CacheUI ());
			BaseView.gameObject.SetActive (false);
		}
	}

	public void OnRestore ()
	{
		// Restores in the reverse order of OnCache: base view first, then overlays from the bottom
		// up.
		if (BaseView != null) {
			BaseView.RestoreUI ();
			BaseView.gameObject.SetActive (true);
		}
		for (int i = 0; i < OverlayViews.Count; i++) {
			OverlayViews [i].RestoreUI ();
			OverlayViews [i].gameObject.SetActive (true);
		}
	}
}

#region fileEnd
#endregion
