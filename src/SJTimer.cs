/*
 * Keeps a clock set from a server time string and runs keyed countdown timers from it. Init sets
 * the UTC base time, and each Update then advances currentTime and deltaTime by real elapsed
 * seconds taken from realtimeSinceStartup, so timeScale does not affect them. ResgisterTimer
 * starts one coroutine per key that subtracts deltaTime each frame and fires its callback.
 * timeElapse exposes the seconds left for each key.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SJTimer : MonoSingletonWithCreate<SJTimer> {
    public enum Timers
    {
        skillPoint,
        stamina
    }

    private Dictionary<Timers, Coroutine> timerDictionary;
    public Dictionary<Timers, double> timeElapse = new Dictionary<Timers, double>();
    public DateTime currentTime { get; private set; }
    public float deltaTime { get; private set; }
    private float lastTime { get; set; }
    public int timezone { get; private set; }

    void Awake() {
        lastTime = Time.realtimeSinceStartup;

        InitializeSingleton(() => {
            timerDictionary = new Dictionary<Timers, Coroutine>();
        });
    }

	private void Update() {
		deltaTime = (Time.realtimeSinceStartup - lastTime);
        currentTime += TimeSpan.FromSeconds(deltaTime);
        lastTime = Time.realtimeSinceStartup;
    }

    public void Init(string time, int timezone) {
        StopAllCoroutines();

        // Resetting lastTime stops the next Update from adding time that passed before the sync.
        lastTime = Time.realtimeSinceStartup;
        currentTime = DateTime.Parse(time).ToUniversalTime();
        this.timezone = timezone;
    }

    public void ResgisterTimer(TimeSpan timeDiff, TimeSpan timeInterval, Action callback, Timers KEY) {
        if (!timeElapse.ContainsKey(KEY))
        {
            timeElapse.Add(KEY, 0);
        }
        else
        {
            timeElapse[KEY] = 0;
        }
        
        var coroutine = StartCoroutine(Timer(timeDiff, timeInterval, callback, KEY));
        // Dictionary.Add throws if KEY already has a running timer, so StopTimer must be called
        // before the same key is registered again.
        timerDictionary.Add(KEY, coroutine);
    }

    public void StopTimer(Timers key) {
        if (timerDictionary.ContainsKey(key)) {
            StopCoroutine(timerDictionary[key]);
            timerDictionary.Remove(key);
        }
        if (timeElapse.ContainsKey(key))
            timeElapse.Remove(key);
    }

    IEnumerator Timer(TimeSpan timeDiff, TimeSpan timeInterval, Action callback, Timers KEY) {
        timeElapse[KEY] = timeDiff.TotalSeconds;

        //Add a initial time to elapse
        if (timeElapse[KEY] > 0) {
            while (timeElapse[KEY] > 0) {
                timeElapse[KEY] -= deltaTime;
                yield return null;
            }

            callback();
        }

		//Interval
		timeElapse[KEY] = timeInterval.TotalSeconds;
        // This repeats without end. For example, with a 60 s interval the callback fires each time
        // 60 s of deltaTime has accumulated, and the counter then refills. An interval of zero or
        // less ends the coroutine at once.
        while (timeElapse[KEY] > 0) {
            timeElapse[KEY] -= deltaTime;
            if (timeElapse[KEY] <= 0) {
                callback();
               timeElapse[KEY] = timeInterval.TotalSeconds;
            }
            yield return null;
        }
    }

    public static DateTime ParseDateTime(string timeString) {
        return DateTime.Parse(timeString).ToUniversalTime();
    }

    public static bool IsExpireTime(string timeString) {
        // Null or empty strings count as already expired.
        if (string.IsNullOrEmpty(timeString)) {
            return true;
        }

        var timer = SJTimer.GetInstance;
        var time = ParseDateTime(timeString);

        // The comparison uses the synced clock, not the device clock.
        return (timer.currentTime >= time);
    }

    IEnumerator WaitForUnscaledSeconds(float time) {
        var elapsed = 0f;
		while (elapsed <= time) {
            // The wait uses real-time deltas, so it is not slowed by timeScale.
            elapsed += deltaTime;
            yield return null;
        }
    }
}
