/*
 * Runs the daily attendance popup: a check_attend request returns the attended weekdays with
 * today's weekday last, the cards are set from them and the view is opened, then OnClick steps
 * through states that play today's reward and close the view on the next click. The manual path
 * always opens the view, while the automatic path opens it only on the first attendance of the
 * day. On Sunday the reward sequence swaps the weekday cards for the roulette, which is fed the
 * same response data. Closing the view may start the post-nickname tutorial on first login.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class AttendanceUI : MonoBehaviour
{
    public BaseAttendCard[] attendCards;
    public GameObject attendaceGO;
    public GameObject daysGO;
    public AlphaAnimation daysCloseAni;
    public GameObject rouletteGO;
    public AttendaceRoulette roulette;
    public AlphaAnimation rouletteOpenAni;
    /// <summary>
    /// Weekday parsed from the last attend_date entry; OnClick matches cards against it.
    /// </summary>
    System.DayOfWeek today;
    AnimationState currentState;
    /// <summary>
    /// Last check_attend response, kept for card rewards, the roulette and the current field
    /// applied after receiving.
    /// </summary>
    JsonData attendData;

    public const string key_mon = "mon";
    public const string key_tue = "tue";
    public const string key_wed = "wed";
    public const string key_thu = "thu";
    public const string key_fri = "fri";
    public const string key_sat = "sat";
    public const string key_sun = "sun";

    /// <summary>
    /// Click states in order; receiving and deadState have no case in OnClick, so clicks in those
    /// states do nothing.
    /// </summary>
    private enum AnimationState
    {
        beforeOpen,
        canReceive,
        receiving,
        endReceive,
        deadState
    }

    private void Awake()
    {
        // CheckTutorial runs each time this view closes.
        GetComponent<UIView>().onCloseUI = CheckTutorial;
    }

    void CheckTutorial()
    {
        if (MonoSingletonWithCreate<PlayerContext>.GetInstance.firstLogin == true)
        {
            TutorialManager.GetInstance.BeginTutorial("AfterInputNickname", false);
            // Cleared after starting the tutorial so later closes do not start it again.
            MonoSingletonWithCreate<PlayerContext>.GetInstance.firstLogin = false;
        }
    }

    public void Init(bool manuallyOpend)
    {
        currentState = AnimationState.beforeOpen;
        RequestCheckAttend(manuallyOpend);
    }

    IEnumerator OnClick()
    {
        switch (currentState)
        {
            case AnimationState.beforeOpen:
                if (attendaceGO.activeSelf)
                {
                    currentState = AnimationState.canReceive;
                    // Starts a fresh run in the new state, so one click both leaves beforeOpen and
                    // receives the reward.
                    StartCoroutine(OnClick());
                }
                break;
            case AnimationState.canReceive:
                // Set before the animations so clicks during them match no case and cannot receive
                // twice.
                currentState = AnimationState.receiving;
                for (int i = 0; i < attendCards.Length; i++)
                {
                    if (attendCards[i].day == today) // 오늘이면 보상받기
                    {
                        if (today == DayOfWeek.Sunday)
                        {
                            // Plays the colour animation on each received card except the last
                            // one, since the loop stops before the final index.
                            for (int j = 0; j < attendCards.Length - 1; j++)
                            {
                                if (attendCards[j].isReceived)
                                {
                                    yield return StartCoroutine(attendCards[j].GetComponent<AttendCard>().colorAni.Animation());
                                }
                            }
                            yield return StartCoroutine(daysCloseAni.Animation());
                            yield return StartCoroutine(attendCards[i].ReceiveReward());
                            // The weekday cards are swapped for the roulette only after the close
                            // fade and the Sunday reward have finished.
                            daysGO.SetActive(false);
                            rouletteGO.SetActive(true);
                            yield return StartCoroutine(rouletteOpenAni.Animation());
                            yield return StartCoroutine(roulette.SetRoulette(attendData));
                            attendCards[i].GetComponent<AttendCardSunday>().CompleteAni();
                            // The response's current field is applied only after the roulette
                            // finishes.
                            NetworkManager.GetInstance.CurrentSetting(attendData.GetField("current"));
                        }
                        else
                        {
                            yield return StartCoroutine(attendCards[i].ReceiveReward());
                            NetworkManager.GetInstance.CurrentSetting(attendData.GetField("current"));
                        }
                        // Reached only through the card whose day is today; if no card matches,
                        // the state stays receiving and later clicks do nothing.
                        currentState = AnimationState.endReceive;
                    }
                }
                break;
            case AnimationState.endReceive:
                currentState = AnimationState.deadState;
                GetComponent<UIView>().CloseUI();
                break;
        }
    }

    void SetAttendCards(List<DayOfWeek> days, DayOfWeek today, bool firstReward)
    {
        // 계속 누르는경우 방지해서 여기서도 currnetState를 바꿔준다.
        if (firstReward == false)
        {
            // Today was already attended: it counts as received, and the state jumps to endReceive
            // so the next click closes without receiving again.
            days.Add(today);
            currentState = AnimationState.endReceive;
        }

        for (int i = 0; i < attendCards.Length; i++)
        {
            // Example: days {Monday, Tuesday} with today Wednesday marks the Monday and Tuesday
            // cards received and flags only the Wednesday card as today.
            attendCards[i].SetReward(attendData, days.Contains(attendCards[i].day), attendCards[i].day == today);
        }
    }

    //--------------------------------- Network ---------------------------------

    // 데일리 기프트 출석 체크 요청 함수
    public void RequestCheckAttend(bool mauallyOpend)
    {
        NetworkManager nm = NetworkManager.GetInstance;
        // Sent as an empty body; only the success callback differs between the two paths.
        JsonData json = new JsonData();

        if (mauallyOpend)
        {
            nm.RequestProtocol2("check_attend", json, ResponseCheckAttendManual, OnFailedCheckAttend, true, true);
        }
        else
        {
            nm.RequestProtocol2("check_attend", json, ResponseCheckAttendAuto, OnFailedCheckAttend, true, true);
        }
    }

    void ResponseCheckAttendManual(JsonData data)
    {
        attendData = data;
        // Example: attend_date ["mon","tue","wed"] gives days {Monday, Tuesday} and today
        // Wednesday.
        JsonData attendDates = data.GetField("attend_date");
        List<DayOfWeek> days = new List<DayOfWeek>();

        for (int i = 0; i < attendDates.Count - 1; i++) // - 1은 오늘을 제외
        {
            days.Add(stringToDay(attendDates[i].ToString()));
        }

        today = stringToDay(attendDates[attendDates.Count - 1].ToString()); // attendDates중 데이터의 가장마지막 인덱스는 today가 점겹 있음. 
        SetAttendCards(days, today, (bool)data.GetField("firstAttend"));
        // Opened after the cards are set, whatever firstAttend is.
        GetComponent<UIView>().OpenUI();
    }

    void ResponseCheckAttendAuto(JsonData data)
    {
        attendData = data;
        JsonData attendDates = data.GetField("attend_date");
        List<DayOfWeek> days = new List<DayOfWeek>();

        for (int i = 0; i < attendDates.Count - 1; i++) // - 1은 오늘을 제외
        {
            days.Add(stringToDay(attendDates[i].ToString()));
        }

        today = stringToDay(attendDates[attendDates.Count - 1].ToString()); // attendDates중 데이터의 가장마지막 인덱스는 today가 점겹 있음. 
        // When today was already attended, nothing is set or shown.
        if ((bool)data.GetField("firstAttend") == true)
        {
            // Here SetAttendCards always receives true, so today is not added to days.
            GetComponent<UIView>().OpenUI();
            SetAttendCards(days, today, (bool)data.GetField("firstAttend"));
        }
    }

    void OnFailedCheckAttend(string msg)
    {
        Debug.Log(msg);
    }



    public DayOfWeek stringToDay(string key)
    {
        switch (key)
        {
            case key_mon:
                return DayOfWeek.Monday;
            case key_tue:
                return DayOfWeek.Tuesday;
            case key_wed:
                return DayOfWeek.Wednesday;
            case key_thu:
                return DayOfWeek.Thursday;
            case key_fri:
                return DayOfWeek.Friday;
            case key_sat:
                return DayOfWeek.Saturday;
            case key_sun:
                return DayOfWeek.Sunday;
        }

        // Unknown keys are logged and fall back to Monday.
        Debug.LogError(string.Format("{0} is not valid day of week", key));
        return DayOfWeek.Monday;
    }
}
