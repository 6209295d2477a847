/*
 * Abstract attendance card tying a weekday to received state, reward setup and a reward coroutine.
 */
using UnityEngine;
using System.Collections;
using LitJson;

public abstract class BaseAttendCard : MonoBehaviour
{
    public System.DayOfWeek day;
    public bool isReceived;
    abstract public void SetReward(JsonData data, bool isReceived, bool isToday);
    abstract public IEnumerator ReceiveReward();
}
