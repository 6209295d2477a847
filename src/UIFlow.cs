/*
 * Keeps the stack of open UI views and gives their panels depths in three bands: base views count
 * up from 20, overlays from 40, and top views start wherever the overlay counter ends. Registering
 * runs as a coroutine guarded by the arranging flag, and popping runs as one guarded by the
 * popping flag. Pushing a base view first caches the current top unit, which hides its views.
 * Popping a base view restores the unit below and recomputes its depths. Each stack change
 * re-sorts the top views and re-stacks them above the overlays. The Escape key pops the stack, or
 * shows an exit dialog when the stack is empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.Linq;

public class UIFlow : MonoSingleton<UIFlow>
{
    #region Vo
    //ViewStack에서는 optional view를 인식하지 않지만
    //UIFlow의 내부에서는 viewStack에 들어가 있는 view들이 optional view용 stack을 가지고 있기 때문에
    //뷰가 활성화되면서 스스로 optional view를 관리하면되는 구조. UIFlow에서는 각 view들이 optional view로 가지고 있는 view가
    //view인지 action인지는 신경쓰지않고 그냥 UIView 상위 개념으로만 알고 있으면됨 ViewUnit말고
    //basedType의 경우 Home에서 StageMode로 넘어가니 필요하므로 login, home같은식으로 바꾸는것도 좋아보임
    public enum BasedType
    {
        WORLDMAP = 0,
        STAGEMDOE
    }


    /// <summary>
    /// Worked example: a base view with 3 panels gets depths 20, 21 and 22. An overlay with 2
    /// panels gets 40 and 41, and top views then start at 42.
    /// </summary>
    private const int baseViewPanelDepth = 20;
    private const int overlayViewPanelDepth = 40;

    // viewStack
    public List<ViewUnit> viewStack = new List<ViewUnit>();
    public List<UIView> topViews = new List<UIView>();

    /// <summary>
    /// Each counter holds the next free depth in its band. It is raised by the panel count that
    /// SetPanelDepth returns, and it is lowered by the same count on pop.
    /// </summary>
    public int currBaseDepth = baseViewPanelDepth;
    public int currOvelayDepth = overlayViewPanelDepth;
    public int currTopViewDepth = 0;

    // basedType
    public BasedType basedType = BasedType.WORLDMAP;

    public HomeTopUI topUI;
    public GameObject stageUI;
    public GameObject worldmap;

    bool popping; // 뷰가 pop되는 상황인지를 알려주기 위한 flag
    bool arranging; // 뷰가 등록되는 중인지를 알려주기 위한 flag

    static UIFlow _instance;
    #endregion




    #region Unity 함수
    void Awake()
    {
        InitializeSingleton(() =>
        {
            currBaseDepth = baseViewPanelDepth;
            currOvelayDepth = overlayViewPanelDepth;
        });
    }
    #endregion



    /// <summary>
    /// Coroutines are stopped before the flags are cleared, because a stopped register or pop never
    /// reaches the line that clears its own flag.
    /// </summary>
    public void Reset()
    {
        basedType = BasedType.WORLDMAP;

        StopAllCoroutines();
        popping = false;
        arranging = false;

        viewStack.Clear();
        topViews.Clear();

        currBaseDepth = baseViewPanelDepth;
        currOvelayDepth = overlayViewPanelDepth;
        currTopViewDepth = 0;

        InitializeSingleton();
    }



    public bool IsEmpty
    {
        get { return viewStack.Count == 0; }
    }

    public ViewUnit ViewStackTop
    {
        get
        {
            if (viewStack.Count > 0) return viewStack[viewStack.Count - 1];
            return null;
        }
    }


    public void RegisterUIView(UIView view)
    {
        StartCoroutine(RegisterView(view));
    }


    /// <summary>
    /// The unit is pushed at once. It does not wait on the flags, does not cache the unit below,
    /// and gets no depth. Its BaseView is null, so pops and top-bar logic treat it as an action.
    /// </summary>
    public void RegisterAction(GameObject actionHandler, Action action, Func<bool> readyToPopAction)
    {
        ViewUnit actionUnit = new ViewUnit(actionHandler, action, readyToPopAction);

        viewStack.Add(actionUnit);
    }


    /// <summary>
    /// Waits while a pop or another register is running, so registers never interleave.
    /// </summary>
    IEnumerator RegisterView(UIView view)
    {
        // 혹시 view가 pop중이거나 등록중일 경우 기다려줌
        // pop중일때 register될 경우는 WaitPop함수랑 꼬일 수 있고
        // arrange중일때 register될 경우는 onClick이벤트중 UI활성화를 해도 GameObject가 꺼져있어 클릭이 안먹히기 때문임.
        while (popping || arranging) yield return true;

        // Set before the first yield, so any other RegisterView started while this one waits on
        // caching stays in its wait loop.
        arranging = true;

        switch (view.viewType)
        {
            case UIView.ViewType.BaseView:
                {
                    if (!IsEmpty)
                    {
                        // CacheViewUnit hides the current unit with its close animations and
                        // resets both counters, so the new base view starts again at depth 20.
                        yield return StartCoroutine(CacheViewUnit());
                    }

                    ViewUnit baseView = new ViewUnit(view);
                    viewStack.Add(baseView);
                    currBaseDepth += view.SetPanelDepth(currBaseDepth);
                    view.gameObject.SetActive(true);

                    SetTopUI(view);
                }
                break;

            case UIView.ViewType.OverlayView:
                {
                    // With an empty stack the overlay becomes the BaseView of a new unit. This is
                    // why later pops and restores check viewType to choose which counter to use.
                    if (IsEmpty)
                    {
                        ViewUnit overlayView = new ViewUnit(view);
                        viewStack.Add(overlayView);
                    }
                    else
                    {
                        ViewStackTop.AddOverlayView(view);
                    }

                    currOvelayDepth += view.SetPanelDepth(currOvelayDepth);
                    view.gameObject.SetActive(true);
                }
                break;

            case UIView.ViewType.TopView:
                {
                    // Top views are only listed here and are not activated. SetTopView below
                    // assigns their depths.
                    topViews.Add(view);
                    break;
                }
        }

        SetTopView();

        arranging = false;
    }

	/// <summary>
	/// 일반적인 Pop이 아닌 상황에서 ViewFlow를 전부 없애고 초기화할때 사용함. 씬 전환시 사용.
	/// </summary>
	public void InitViewFlow()
	{
		// Only the top unit's views are deactivated. The stack is then cleared without calling
		// onCloseUI or playing close animations.
		if (viewStack.Count > 0) 
		{
			var tmpStackTop = viewStack[viewStack.Count - 1];	

			if (tmpStackTop.HasOverlayView) 
			{
				foreach (var overlayView in tmpStackTop.OverlayViews) 
				{
					overlayView.gameObject.SetActive(false);
				}
			}
			if (tmpStackTop.BaseView != null) 
			{
				tmpStackTop.BaseView.gameObject.SetActive(false);
			}
		}


		viewStack.Clear();
		
		foreach (var topView in topViews) 
		{
			topView.gameObject.SetActive(false);
		}

		currBaseDepth = baseViewPanelDepth;
		currOvelayDepth = overlayViewPanelDepth;
		currTopViewDepth = 0;

		SetTopView();
	}


    /// <summary>
    /// A call made while another pop or register is running is dropped, not queued. ReservePop waits for the
    /// running change and then pops.
    /// </summary>
    public void Pop(bool skipAni = false)
    {
        if (FlowChanging) //이미 pop중이면 그냥 리턴.
        {
            return;
        }

        StartCoroutine(PopView(skipAni));
    }


    public void ReservePop(bool skipAni = false)
    {
        StartCoroutine(WaitPop(skipAni));
    }


    public bool FlowChanging { get { return popping || arranging; } }


    IEnumerator PopView(bool skipAni)
    {
        // Returns before popping is set when nothing can be popped, so no state changes. Flush
        // relies on this to detect a pop that removed nothing.
        if (IsEmpty || !ViewStackTop.Poppable) yield break;

        popping = true;

        // On an action unit, overlays stacked on it pop first. The action runs only once no
        // overlays remain and its readiness predicate returns true; otherwise nothing is removed.
        if (ViewStackTop.HasActionUnit)
        {
            if (ViewStackTop.HasOverlayView)
            {
                UIView view = ViewStackTop.PopOverlayView();

                if (view.onCloseUI != null)
                {
                    view.onCloseUI();
                }

                if (view.closeAni != null && !skipAni)
                {
                    yield return new WaitForSeconds(view.closeAni.Play());
                }

                view.gameObject.SetActive(false);

                // Example: closing a 2-panel overlay while the counter is 42 sets it back to 40,
                // so the next overlay reuses those depths.
                currOvelayDepth -= view.childPanels.Count;
            }
            else if (ViewStackTop.ReadyToPopActionUnit())
            {
                Action action = ViewStackTop.ActionUnit;
                // The unit is removed before the action runs, so the action sees the stack without
                // it. The unit below is not restored on this path.
                viewStack.RemoveAt(viewStack.Count - 1);

                action();
            }
        }
        else if (ViewStackTop.HasOverlayView)
        {
            UIView view = ViewStackTop.PopOverlayView();

            if (view.onCloseUI != null)
            {
                view.onCloseUI();
            }

            if (view.closeAni != null && !skipAni)
            {
                yield return new WaitForSeconds(view.closeAni.Play());
            }

            view.gameObject.SetActive(false);

            currOvelayDepth -= view.childPanels.Count;
        }
        else if (!ViewStackTop.IsEmpty)
        {
            UIView view = ViewStackTop.BaseView;
            // The unit is removed before onCloseUI and the animation wait, so during the wait
            // ViewStackTop is already the unit below.
            viewStack.RemoveAt(viewStack.Count - 1);

            if (view.onCloseUI != null)
            {
                view.onCloseUI();
            }

            if (view.closeAni != null && !skipAni)
            {
                yield return new WaitForSeconds(view.closeAni.Play());
            }

            view.gameObject.SetActive(false);

            // A unit created from an overlay on an empty stack holds that overlay as its BaseView,
            // so the counter to lower is chosen by viewType.
            if (view.viewType == UIView.ViewType.BaseView)
            {
                currBaseDepth -= view.childPanels.Count;
            }
            else
            {
                currOvelayDepth -= view.childPanels.Count;
            }

            if (!IsEmpty)
            {
                // RestoreViewUnit resets both counters and reassigns every depth of the new top
                // unit, so the subtraction above only lasts when the stack becomes empty.
                RestoreViewUnit();

                //topUI 처리
                if (ViewStackTop.BaseView != null)
                    SetTopUI(ViewStackTop.BaseView);
                else //BaseView가 없는 경우는 customAction이므로 뷰의 그 전 뷰를 가져오면 된다고 생각한다.
                {
                    Debug.Log("Base is Action");
                    // The new top is an action unit with no BaseView, so the top bar is set from
                    // the base view of the unit beneath it, if there is one.
                    if (viewStack.Count >= 2)
                    {
                        var recentView = viewStack[viewStack.Count - 2].BaseView;
                        Debug.Log(recentView == null);
                        if (recentView != null)
                        {
                            Debug.Log(recentView.gameObject.name);
                            SetTopUI(recentView);
                        }

                    }
                }
            }
            else
            {
                // An empty stack falls back to the default top bar, which depends on basedType.
                SetDefaultTopUI();
            }

        }

        // The flag is cleared before the analytics call and ReViewUI, so code they run can
        // register or pop again.
        SetTopView();
        popping = false;

        if (IsEmpty)
        {
            // When the last unit is gone, the analytics page reported depends on whether the flow
            // is on the world map or in stage mode.
            if (basedType == BasedType.WORLDMAP)
            {
                Singleton<GoogleAnalyticsLog>.GetInstance.WorldMapView();
            }
            else
            {
                Singleton<GoogleAnalyticsLog>.GetInstance.ReturnChapterView();
            }
        }
        else
        {
            // CurrentShowUI is the top overlay or else the base view. It is null for an action
            // unit with no overlays, and then the call is skipped.
            var ui = ViewStackTop.CurrentShowUI;
            if (ui != null)
            {
                ui.ReViewUI();
            }
        }
    }


    IEnumerator WaitPop(bool skipAni)
    {
        // Checks once per frame until neither a pop nor a register is running.
        while (FlowChanging)
        {
            yield return null;
        }

        StartCoroutine(PopView(skipAni));
    }


    /// <summary>
    /// Every pop skips the animation, but each one still starts a coroutine. The loop stops when a
    /// pop removes nothing from the stack.
    /// </summary>
    public void Flush() // 바로 팝해버림. 중간 함수 처리는 무시.
    {
        while (!IsEmpty)
        {
            // With skipAni set and no close animation to wait on, PopView runs to its end inside
            // StartCoroutine, so the counts read below already show the result.
            int count = viewStack.Count;
            int overlays = ViewStackTop.OverlayViews.Count;
            Pop(true);
            // The stack count is compared first, so when a pop removed the last unit the && stops
            // before ViewStackTop, which would then be null.
            if (viewStack.Count == count && ViewStackTop.OverlayViews.Count == overlays) break;
        }
    }


    /// <summary>
    /// current viewUnit을cache한다. baseView는 oyher mode(pve, worldmap 등)를 사용하지 않는 이상 Ovelaysheld
    /// </summary>
    /// <returns></returns>
    public IEnumerator CacheViewUnit()
    {
        // Waits only on popping, not arranging, because RegisterView calls this while its own
        // arranging flag is set.
        while (popping)
        {
            yield return null;
        }

        yield return StartCoroutine(ViewStackTop.OnCache());

        // When the top unit is an action unit, the unit beneath it is cached too, so its views are
        // hidden as well.
        if (ViewStackTop.HasActionUnit && viewStack.Count >= 2)
        {
            yield return StartCoroutine(viewStack[viewStack.Count - 2].OnCache());
        }

        // Both counters return to their band starts because the base view registered next is
        // numbered from the start again.
        currBaseDepth = baseViewPanelDepth;
        currOvelayDepth = overlayViewPanelDepth;

        SetTopView();
    }


    /// <summary>
    /// 뷰 다시 오픈
    /// </summary>
    public void RestoreViewUnit()
    {
        currBaseDepth = baseViewPanelDepth;
        currOvelayDepth = overlayViewPanelDepth;

        // This mirrors CacheViewUnit: the unit beneath an action unit is reactivated together with
        // the top unit.
        if (ViewStackTop.HasActionUnit && viewStack.Count >= 2)
        {
            viewStack[viewStack.Count - 2].OnRestore();
        }

        ViewStackTop.OnRestore();

        if (ViewStackTop.BaseView != null)
        {
            if (ViewStackTop.BaseView.viewType == UIView.ViewType.BaseView)
            {
                // Example: a restored 3-panel base view gets depths 20 to 22 and leaves
                // currBaseDepth at 23. Its overlays then count up from 40 in list order.
                currBaseDepth += ViewStackTop.BaseView.SetPanelDepth(currBaseDepth);
            }
            else
            {
                currOvelayDepth += ViewStackTop.BaseView.SetPanelDepth(currOvelayDepth);
            }
        }

        for (int i = 0; i < ViewStackTop.OverlayViews.Count; i++)
        {
            currOvelayDepth += ViewStackTop.OverlayViews[i].SetPanelDepth(currOvelayDepth);
        }

        SetTopView();
    }


    void SetDefaultTopUI()
    {
        if (basedType == BasedType.STAGEMDOE)
        {
            topUI.SetPlayerResources(HomeTopUI.ViewResoures.stamina);

            // In stage mode the default top bar also deactivates the child named interruptTouch
            // under stageUI.
            stageUI.transform.Find("interruptTouch").gameObject.SetActive(false);


            topUI.ShowAccountUI(true);
        }
        else
        {
            topUI.SetPlayerResources(HomeTopUI.ViewResoures.stamina);

            topUI.ShowAccountUI(true);
        }
    }


    void SetTopUI(UIView uiView)
    {
        // Only base views change the top bar. Overlay and top views leave it as it is.
        if (uiView.viewType != UIView.ViewType.BaseView)
        {
            return;
        }

        // Each listed base view sets account-UI visibility and the resource display. Any other
        // name logs a warning and gets the stamina display with the account UI hidden.
        switch (uiView.baseViewName)
        {
            case UIView.BaseViewName.arena:
                topUI.ShowAccountUI(false);
                topUI.SetPlayerResources(HomeTopUI.ViewResoures.off_resorces);
                break;

            case UIView.BaseViewName.market_arena:
                topUI.SetPlayerResources(HomeTopUI.ViewResoures.arena);
                break;

            case UIView.BaseViewName.inventory:
            case UIView.BaseViewName.training_reform:
            case UIView.BaseViewName.scholarDungeons:
            case UIView.BaseViewName.market_newtreasure:
			case UIView.BaseViewName.hero_manage_view:
                topUI.ShowAccountUI(false);
				topUI.SetPlayerResources(HomeTopUI.ViewResoures.none);
				break;

			case UIView.BaseViewName.lego_view:
			case UIView.BaseViewName.detail_hero_view:

				topUI.ShowAccountUI(false);
				topUI.SetPlayerResources(HomeTopUI.ViewResoures.stamina);
				break;

			case UIView.BaseViewName.event_quest:
				topUI.ShowAccountUI(false);
				topUI.SetPlayerResources(HomeTopUI.ViewResoures.event_quest);
				break;
				
            default:
                Debug.LogWarning("View has no behavior for TopUI, thus setting to default TopUI");
                topUI.ShowAccountUI(false);
                topUI.SetPlayerResources(HomeTopUI.ViewResoures.stamina);
                break;
        }
    }

    /// <summary>
    /// 스테이지 DropInfoView로 들어갔을시 호출 파라미터는 스테이지 이름.
    /// </summary>
    /// <param name="stage"></param>
    public void StageMode(string stage)
    {
		// Trailing underscores are trimmed, for example "stage_3__" becomes "stage_3", before the
		// name is passed to the tile controller.
		char[] y = { '_' };
		stage = stage.TrimEnd(y);

        basedType = BasedType.STAGEMDOE;
        stageUI.SetActive(true);
        stageUI.GetComponentInChildren<StageTileController>().init(stage);
    }


    public void BackInStageMode()
    {
        basedType = BasedType.WORLDMAP;

        stageUI.SetActive(false);

        topUI.ShowAccountUI(true);
        topUI.ShowBottomSide(true);

        // The camera controller is found in the scene and told by SendMessage to run its method
        // named ZoomOUT.
        GameObject.FindObjectOfType<WorldMapCameraController>().SendMessage("ZoomOUT");
    }


    public void RegisterTopView(UIView view)
    {
        topViews.Add(view);
    }


    void SortTopView()
    {
        // Ordered by the topViewName enum value, so lower values receive lower depths. LINQ
        // OrderBy keeps the list order for equal values.
        topViews = topViews.OrderBy(view => view.topViewName).ToList();
    }


    void SetTopView()
    {
        SortTopView();

        // The top-view counter is rebuilt from the overlay counter on every call. Example: with
        // the overlay counter at 42, a 2-panel top view gets 42 and 43.
        currTopViewDepth = currOvelayDepth;

        topViews.ForEach(v =>
        {
            currTopViewDepth += v.SetPanelDepth(currTopViewDepth);
        });
    }


    private void Update()
    {
        // All back-key handling is skipped while the tutorial runs.
        if (MonoSingleton<TutorialManager>.GetInstance.UnderTutorial) return;

        // In Unity the Android back button arrives as KeyCode.Escape.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // 다음 뷰가 있으면 팝
            if (!IsEmpty)
            {
                Pop();
            }
            else // 없으면 종료 다이얼로그 출력
            {
                Debug.Log("CloseApp");

				PlatformNative.GetPlatformNative().ShowExitDialog("Guillotine", "길로틴을 종료하시겠습니까?", Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_Button_Confirm"), Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_Button_Cancel") );
            }
        }
    }


    /// <summary>
    /// Builds a text listing of every stack unit and top view. Views are listed with their first
    /// and last panel depths, which give the range because SetPanelDepth numbers panels base plus
    /// index.
    /// </summary>
    public string Dump()
    {
        StringBuilder builder = new StringBuilder();

        builder.AppendLine("UIFlow");

        for (int i = 0; i < viewStack.Count; i++)
        {
            if (viewStack[i].HasActionUnit)
            {
                // This line calls the readiness predicate itself, so dumping the stack runs every
                // action unit's check.
                builder.AppendFormat("Action {0}({1}) - {2}\n", viewStack[i].ActionHandler.name,
                    viewStack[i].ActionHandler.GetInstanceID(), viewStack[i].ReadyToPopActionUnit() ? " ready" : "not ready");
            }
            else
            {
                int min = viewStack[i].BaseView.childPanels[0].GetComponent<UIPanel>().depth;
                int max = viewStack[i].BaseView.childPanels[viewStack[i].BaseView.childPanels.Count - 1].GetComponent<UIPanel>().depth;

                builder.AppendFormat("BaseView {0}({1}) - {2} ~ {3}\n", viewStack[i].BaseView.gameObject.name,
                    viewStack[i].BaseView.gameObject.GetInstanceID(), min, max);
            }

            if (viewStack[i].HasOverlayView)
            {
                for (int j = 0; j < viewStack[i].OverlayViews.Count; j++)
                {
                    int min = viewStack[i].OverlayViews[j].childPanels[0].GetComponent<UIPanel>().depth;
                    int max = viewStack[i].OverlayViews[j].childPanels[viewStack[i].OverlayViews[j].childPanels.Count - 1].GetComponent<UIPanel>().depth;

                    builder.AppendFormat("ㄴ OverlayView {0}({1}) - {2} ~ {3}\n", viewStack[i].OverlayViews[j].gameObject.name,
                        viewStack[i].OverlayViews[j].gameObject.GetInstanceID(), min, max);
                }
            }
        }

        for (int i = 0; i < topViews.Count; i++)
        {
            int min = topViews[i].childPanels[0].GetComponent<UIPanel>().depth;
            int max = topViews[i].childPanels[topViews[i].childPanels.Count - 1].GetComponent<UIPanel>().depth;

            builder.AppendFormat("TopView {0}({1}) - {2} ~ {3}\n", topViews[i].gameObject.name,
                topViews[i].gameObject.GetInstanceID(), min, max);
        }

        return builder.ToString();
    }
}

#region fileEnd
#endregion
