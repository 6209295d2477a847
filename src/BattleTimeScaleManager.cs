/*
 * Scales battle time by a selectable game speed and runs time stops. StopScene adds the caster to
 * a requester set and opens or extends a window measured in unscaled Time.time; while it is open,
 * deltaBCTime gives zero to every character outside the set. Resumer counts the remaining stop
 * time down with scaled delta, then ResumeScene ends the blackout, clears requesters and closes
 * the window. FixedUpdate advances the battle clock shown on the BattleManager's selected UI,
 * gated by TimerGoes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SmoothMoves;
using TELRIVIO;

public class BattleTimeScaleManager : MonoSingletonBreakable<BattleTimeScaleManager>
{

    private void Awake()
    {
        this.InitializeSingleton(null);
    }

    public float BattleElapsedTime = 0f;
    /// <summary>
    /// Multiplier of 0 or 1 that pauses or runs the battle clock.
    /// </summary>
    private float TimerGoes = 0f;

    private float _GameSpeed = 1.0f;

    public float GameSpeed
    {
        get
        {
            return _GameSpeed;
        }
        set
        {
            this._GameSpeed = value;
        }
    }

    public bool speed1_5 = true;

    public bool speed2 = true;

    private float _CurrentGameSpeed = 1.0f;

    public float CurrentGameSpeed
    {
        get
        {
            return _CurrentGameSpeed;
        }
    }

    /// <summary>
    /// Cycles 1 to 1.5 to 2 and back to 1. With speed1_5 false it stays at 1, and with speed2 false
    /// 1.5 returns to 1. Setting GameSpeed directly does not change _CurrentGameSpeed, so the cycle
    /// continues from its old value.
    /// </summary>
    public float ChangeGameSpeed()
    {
        if (this._CurrentGameSpeed == 1.0f)
        {
            if(speed1_5)
            {
                this._CurrentGameSpeed = 1.5f;
                _GameSpeed = _CurrentGameSpeed;
            }
        }
        else if (this._CurrentGameSpeed == 1.5f)
        {
            if (speed2)
            {
                this._CurrentGameSpeed = 2.0f;
                _GameSpeed = _CurrentGameSpeed;
            }
            else
            {
                this._CurrentGameSpeed = 1.0f;
                _GameSpeed = _CurrentGameSpeed;
            }
        }
            
        else if (this._CurrentGameSpeed == 2.0f)
        {
            this._CurrentGameSpeed = 1.0f;
            _GameSpeed = _CurrentGameSpeed;
        }
            
        return _CurrentGameSpeed;
    }

    private HashSet<BattleCharacter> TimeStopRequester = new HashSet<BattleCharacter>();
    private float TimeStopRequestTime = 0f;
    private float TimeStopLength = 0f;
    private float TimeStopRemainTime = 0f;
    private bool inBlackOut = false;
    private List<BattleCharacter> casters = new List<BattleCharacter>();

    /// <summary>
    /// Outside the window everyone gets scaled delta, e.g. a stop requested at 10 for 2 seconds
    /// gives everyone delta at 12.5, but at 11 only requesters.
    /// </summary>
    public float deltaBCTime(BattleCharacter caster)
    {
        float timeNow = Time.time;
        if (timeNow - TimeStopRequestTime > TimeStopLength)
        {
            return deltaTime;
        }

        return (TimeStopRequester.Contains(caster) ? deltaTime : 0f);
    }

    private void FixedUpdate()
    {
        if(MonoSingletonBreakable<BattleManager>.GetInstance.SelectedUI != null)
        {
            // Inside FixedUpdate, Unity's Time.deltaTime is the fixed step, so the clock grows by
            // fixed steps times game speed.
            this.BattleElapsedTime += this.TimerGoes * this.deltaTime;
            MonoSingletonBreakable<BattleManager>.GetInstance.SelectedUI.UpdateTimer(this.BattleElapsedTime, IsCountDown);
        }
        

    }

    public float deltaTime
    {
        get
        {
            // Scaled by game speed only; time stops are applied in deltaBCTime.
            return Time.deltaTime * this._GameSpeed;
        }
    }

    public void StartBattleTime()
    {
        this.BattleElapsedTime = 0;
        this.PauseBattleTime();
    }

    public void PauseBattleTime()
    {
        this.TimerGoes = 0;
    }

    public void ResumeBattleTime()
    {
        this.TimerGoes = 1;
    }

    public void StopScene(BattleCharacter caster, BattleTimeStopData stopData)
    {
        TimeStopRequester.Add(caster);
        // A zero duration becomes one second. The window is replaced only when the new end is
        // later: a window ending at 13 is kept when a 1-second stop comes at 11.
        float requestedLength = stopData.Duration == 0 ? 1 : stopData.Duration;
        if (Time.time + requestedLength > TimeStopRequestTime + TimeStopLength)
        {
            TimeStopRequestTime = Time.time;
            TimeStopLength = requestedLength;
        }

        MonoSingletonBreakable<BlackoutManager>.GetInstance.BlackoutStart(caster);
        // Keeps the larger of the new length and what is left. A single Resumer runs while
        // inBlackOut is set.
        TimeStopRemainTime = requestedLength > TimeStopRemainTime ? requestedLength : TimeStopRemainTime;

        if(!inBlackOut)
        {
            inBlackOut = true;
            StartCoroutine(Resumer());
        }
    }


    IEnumerator Resumer()
    {
        while (TimeStopRemainTime > 0)
        {
            // Counts down in scaled time, while the window in deltaBCTime uses unscaled Time.time.
            TimeStopRemainTime -= deltaTime;
            yield return null;
        }

        ResumeScene();
        inBlackOut = false;
        yield break;
    }

    public bool IsCountDown { get; set; }

    public void AddRequester(BattleCharacter bc)
    {
        TimeStopRequester.Add(bc);
    }

    public void RemoveRequester(BattleCharacter bc)
    {
        TimeStopRequester.Remove(bc);
    }

    public void ResumeScene()
    {
        MonoSingletonBreakable<BlackoutManager>.GetInstance.BlackoutEnd();
        TimeStopRequester.Clear();
        TimeStopRequestTime = Time.time;
        TimeStopLength = 0;
    }

    public IEnumerator WaitForSeconds(float time)
    {
        float elapsed = 0;
        // Uses scaled time and waits at least one frame, even for 0.
        while (elapsed <= time)
        {
            elapsed += this.deltaTime;
            yield return null;
        }

        yield break;
    }
}
