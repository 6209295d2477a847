// Stand-in for iTween (global class): ValueTo runs a float from `from` to `to` over `time` seconds (linear) and sends
// it each frame to `onupdate` on `onupdatetarget`; Stop ends the tweens on an object.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear }

    [NonSerialized] float from, to, duration, elapsed;
    [NonSerialized] bool ignoreTimeScale;
    [NonSerialized] string onUpdate;
    [NonSerialized] GameObject updateTarget;

    public static void ValueTo(GameObject target, Hashtable args)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.from = Convert.ToSingle(args["from"]);
        tween.to = Convert.ToSingle(args["to"]);
        tween.duration = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        tween.ignoreTimeScale = args.ContainsKey("ignoretimescale") && (bool)args["ignoretimescale"];
        tween.onUpdate = args["onupdate"] as string;
        tween.updateTarget = (args["onupdatetarget"] as GameObject) ?? target;
    }

    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>()) Destroy(tween);
    }

    void Update()
    {
        elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
        if (onUpdate != null && updateTarget != null)
            updateTarget.SendMessage(onUpdate, Mathf.Lerp(from, to, t), SendMessageOptions.DontRequireReceiver);
        if (t >= 1f) Destroy(this);
    }
}
