using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class TutorialManager : MonoSingleton<TutorialManager>
{
    public Camera TutorialCamera;
    public Camera WorldmapCamera;
    public Camera UICamera;
    public UIPanel OverlayPanel;
    public UISprite BackPanel;

    public GameObject FingerPointArrow;
    public SJLabel FingerPointDesc;

    private Dictionary<string, TutorialData> TutorialDatas = new Dictionary<string, TutorialData>();
    private TutorialStep CurrentStep = null;

    public GameObject SkipBtn;

    public Dictionary<string, TutorialData> GetDatas { get { return TutorialDatas; } }

    /// <summary>
    /// The tutorial camera being active is the single flag for a running tutorial.
    /// </summary>
    public bool UnderTutorial
    {
        get
        {
            return TutorialCamera.gameObject.activeSelf;
        }
    }

    void Awake()
    {
        InitializeSingleton(() =>
        {
            string jsonString = BaseJsonIO.LoadFile("TutorialInfo");
            TutorialDatas = JsonMapper.ToObject<Dictionary<string, TutorialData>>(jsonString);    
        });
    }

    /// <summary>
    /// The Escape key acts as the skip button during a tutorial.
    /// </summary>
    void Update()
    {
        if(UnderTutorial)
            if (Input.GetKeyUp(KeyCode.Escape))
                SkipTutorial();
    }

    /// <summary>
    /// 해당 튜토리얼의 플레이 횟수를 기반으로 튜토리얼이 있는지 없는지 확인.
    /// </summary>
    public bool HasTutorial(string name)
    {
        // A tutorial counts as available while the matching stage has been cleared at most once.
        return MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageClearCount(name) <= 1;
    }

    /// <summary>
    /// 튜토리얼 메인 함수.
    /// </summary>
    public void BeginTutorial(string name, bool force)
    {
        if (UnderTutorial)
            return;

        if (!force)
        {
            // This tutorial is gated on stage "10101" rather than on its own name.
            if (name == "AfterInputNickname")
            {
                if (!HasTutorial("10101"))
                    return;
            }
            else if (!HasTutorial(name))
            {
                return;
            }
        }

        TutorialData datas;
        // Unknown names or empty step lists start nothing, and the server is not told.
        if (TutorialDatas.TryGetValue(name, out datas) && datas.TutorialList != null && datas.TutorialList.Count > 0)      
            StartCoroutine(StartTutorial(name, datas));
    }

    IEnumerator StartTutorial(string name, TutorialData datas)
    {
        SkipBtn.SetActive(false);
        // Steps wait for any UI flow change to finish so they target the settled screen.
        while (MonoSingleton<UIFlow>.GetInstance.FlowChanging)
            yield return null;

        TutorialCamera.gameObject.SetActive(true);

        var net = MonoSingletonWithCreate<NetworkManager>.GetInstance;
        var requestData = new JsonData();
        requestData["tid"] = name;
        // The start report sends no callbacks, so its result does not affect the steps.
        net.RequestProtocol2("start_tutorial", requestData, null, null, true);

        bool skipped = false;
        for (int i = 0; i < datas.TutorialList.Count; i++)
        {
            while (MonoSingleton<UIFlow>.GetInstance.FlowChanging)
                yield return null;

            SkipBtn.SetActive(true);
            
            CurrentStep = new TutorialStep();
            OneTutorialData data = datas.TutorialList[i];
            // The step runs as its own coroutine; this loop only polls Finished, then Restoring,
            // before moving on.
            StartCoroutine(CurrentStep.Start(this, data));
            while (!CurrentStep.Finished)
                yield return null;
            StartCoroutine(CurrentStep.Restore(this));
            while (CurrentStep.Restoring)
                yield return null;
            skipped = CurrentStep.Skipped;
            CurrentStep = null;

            SkipBtn.SetActive(false);

            while (MonoSingleton<UIFlow>.GetInstance.FlowChanging)
                yield return null;

            // A skip ends the whole tutorial, and the end report below is not sent.
            if (skipped)
                break;
        }

        // End is reported only for tutorials with a reward; a loading popup blocks input until
        // either callback clears WaitForServer.
        if (!skipped && datas.Carat > 0)
        {
            MonoSingleton<PopupGenerator>.GetInstance.ShowUiLoading(1004); //로딩중 팝업 띄우기. 튜토리얼 종료 보내기전.
            requestData = new JsonData();
            requestData["tid"] = name;
            WaitForServer = true;
            net.RequestProtocol2("end_tutorial", requestData, ResponseTutorial, OnFailResponseTutorial, true);

            while (WaitForServer)
                yield return null;
            MonoSingleton<PopupGenerator>.GetInstance.DropUiLoading(1004); //로딩중 팝업 삭제.
        }

        // Turning the camera off clears UnderTutorial, so another tutorial may begin.
        TutorialCamera.gameObject.SetActive(false);
    }

    private bool WaitForServer = true;
    private void ResponseTutorial(JsonData data)
    {
        WaitForServer = false;

        if (data.GetField("status").ToString() == "succeeded")
        {
            // The reward list opens only on the first completion.
            if (data.HasField("firstComplete") && (bool)data["firstComplete"] == true)
            {
                var popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.reward_list);
                popup.GetComponent<UIView>().OpenUI();
                popup.GetComponent<RewardList>().SetReward(data["reward"], false);
            }
        }
    }

    private void OnFailResponseTutorial(string msg)
    {
        Debug.Log(msg);
        WaitForServer = false;
    }


    public void ShowFingerPoint(FingerPointData data, SubDescriptionData desc, Transform target, bool show)
    {
        if (data == null)
        {
            FingerPointArrow.SetActive(false);
            FingerPointDesc.gameObject.SetActive(false);
            return;
        }

        // Arrow and description are placed relative to the target's local position plus offsets
        // from the data.
        FingerPointArrow.transform.localPosition = target.localPosition + new Vector3(data.x, data.y, 0);
        FingerPointArrow.transform.localRotation = Quaternion.Euler(0, 0, data.rotation);
        FingerPointArrow.SetActive(show);

        if(desc == null)
            FingerPointDesc.gameObject.SetActive(false);
  
        if (desc != null && !string.IsNullOrEmpty(desc.Description))
        {
            FingerPointDesc.SetTextByKey(desc.Description);
            FingerPointDesc.gameObject.SetActive(show);
            FingerPointDesc.transform.localPosition = target.localPosition + new Vector3(desc.x, desc.y, 0);
            
        }          
    }

    public void SkipTutorial()
    {
        // A skip during restore is ignored, so a step cannot be skipped twice.
        if (CurrentStep == null || CurrentStep.Restoring)
            return;

        CurrentStep.Skip();
    }
}
