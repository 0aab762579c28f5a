// Stands in for iTween: Hash and MoveFrom, moving a GameObject back to where it was over time, eased.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear, spring }

    Vector3 from, to;
    bool local;
    float time, delay, elapsed;
    EaseType ease;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable h = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
        return h;
    }

    /// <summary>Puts target at "position" and moves it back to where it was over "time" seconds after "delay".</summary>
    public static void MoveFrom(GameObject target, Hashtable args)
    {
        iTween t = target.AddComponent<iTween>();
        t.local = args.ContainsKey("islocal") && (bool)args["islocal"];
        t.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        t.delay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
        t.ease = args.ContainsKey("easetype") ? (EaseType)args["easetype"] : EaseType.linear;
        t.to = t.local ? target.transform.localPosition : target.transform.position;
        t.from = args.ContainsKey("position") ? (Vector3)args["position"] : t.to;
        t.Set(t.from);
    }

    void Set(Vector3 p)
    {
        if (local) transform.localPosition = p;
        else transform.position = p;
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        if (elapsed < delay) return;
        float v = time <= 0f ? 1f : Math.Min(1f, (elapsed - delay) / time);
        float e = Ease(v);
        Set(from + (to - from) * e);
        if (v >= 1f) Destroy(this);
    }

    float Ease(float v)
    {
        if (ease == EaseType.linear || v >= 1f) return v;
        // spring: overshoots the end and settles on it, the swing dying away
        return (float)(1.0 - Math.Cos(v * Math.PI * 3.5) * Math.Exp(-5.0 * v) * (1.0 - v));
    }
}
