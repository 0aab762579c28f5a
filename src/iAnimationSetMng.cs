/*
 * Drives a legacy Animation component by clip name through a list of per-clip settings. Awake
 * finds the Animation on this object or its children and pushes each AnimationSet's speed and wrap
 * mode into its AnimationState. Play then starts a clip by name and remembers the returned state
 * as the current one, which IsPlay, GetCurAni and IsEndOfFrame read. Speed changes are written to
 * the set and reapplied at once.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class AnimationSet {
    public string name = string.Empty;
    public float speed = 1.0f;
    public bool loop = false;
    public bool fade = false;
    public bool queue = true;

    public AnimationSet() {
    }

    public void SetData(Animation ani) {
        AnimationState _state = ani[name];
        // A clip name absent from the Animation gives no state, so nothing is changed.
        if (_state == false) {
            Debug.LogError("Not Find Animation Clip:" + name);
            return;
        }
        _state.speed = speed;
        if (loop == true) {
            _state.wrapMode = WrapMode.Loop;
        }
        else {
            _state.wrapMode = WrapMode.Once;
        }
    }

    public AnimationState Play(Animation ani) {
        if (ani == null) {
            Debug.LogError("Failed Pointer Play");
            return null;
        }

        AnimationState _state = ani[name];
        if (_state == null) {
            return null;
        }
        // With queue set the clip restarts from time zero instead of resuming where it stopped.
        if (queue) {
            _state.time = 0.0f;
        }
        if (fade) {
            ani.CrossFade(_state.name);
        }
        else {
            ani.Play(_state.name);
        }
        return _state;
    }
}

public class iAnimationSetMng : MonoBehaviour {
    private Animation _animation;
    public List<AnimationSet> AniList;
    private AnimationState currentState;

    void Awake() {

        if (AniList == null) {
            AniList = new List<AnimationSet>();
        }
        
        //Animation
        if ((_animation = GetComponentInChildren<Animation>()) == false) {
            Debug.LogError("Not Find Component Animation");
            Debug.Break();
            return;
        }
        // Auto-play is turned off so clips start only through Play.
        _animation.playAutomatically = false;
        _animation.cullingType = AnimationCullingType.BasedOnRenderers;


        foreach (AnimationSet ani in AniList) {
            ani.SetData(_animation);
        }
    }

    public string GetName() {
        return _animation.name;
    }
    public Transform GetBipedRoot() {
        if (_animation != null) {
            return _animation.transform.FindChild("Bip001");
        }
        return null;
    }
    public void ClearAniSet() {
        if (AniList != null) {
            AniList.Clear();
        }
    }

    public void AddAniSet(AnimationState state) {
        if (AniList == null) {
            AniList = new List<AnimationSet>();
        }
        // New sets take the defaults: speed 1, non-looping, no fade, restart on play; SetData is
        // not called here.
        AnimationSet ani = new AnimationSet();
        ani.name = state.name;
        AniList.Add(ani);
    }

    /// <summary>
    /// Returns the first set whose name matches exactly; a miss logs the name and returns null,
    /// which callers treat as an undefined clip.
    /// </summary>
    public AnimationSet GetAniList(string name) {
        foreach (AnimationSet ani in AniList) {
            if (name.Equals(ani.name)) {
                return ani;
            }
        }
        Debug.LogError(name);
        return null;
    }
    public string GetCurAni() {
        if (currentState != null) {
            return currentState.name;
        }
        return string.Empty;
    }
    public bool IsEndOfFrame() {
        if (currentState == null) {
            return false;
        }
        return IsEndOfFrame(currentState.name);
    }
    /// <summary>
    /// True only when the named clip is the current one, is not looping, and the Animation has
    /// stopped playing it; looping clips never report an end.
    /// </summary>
    public bool IsEndOfFrame(string name) {
        if (currentState == null) {
            return false;
        }
        AnimationSet ani = GetAniList(name);
        if (ani == null || ani.loop) {
            return false;
        }


        if (currentState.name.Equals(name) == false) {
            return false;
        }
        return !_animation.IsPlaying(name);
    }

    public void Play(string name) {
        if (_animation == null) {
            Debug.LogError("Faild Pointer _animation");
            return;
        }
        AnimationSet ani = GetAniList(name);
        if (ani != null) {
            currentState = ani.Play(_animation);
        }
        else {
            Debug.LogError("Not Define Play() AniList:" + name);
        }
    }

    public bool IsPlay(string name)
    {
        if (currentState != null)
        {
            return (currentState.name.Equals(name));
        }
        return false;
    }

    public float GetSpeed(string name)
    {
        AnimationSet ani = GetAniList(name);
        if (ani != null)
        {
            return ani.speed;
        }
        return 0.0f;
    }
    public void AddSpeed(string name, float fSpeed)
    {
        AnimationSet ani = GetAniList(name);
        if (ani != null)
        {
            // For example, a speed of 1.0 plus 0.5 becomes 1.5, and SetData pushes it to the live
            // state.
            ani.speed += fSpeed;
            ani.SetData(_animation);
        }
    }
    public void SetSpeed(string name, float fSpeed)
    {
        AnimationSet ani = GetAniList(name);
        if (ani != null)
        {
            ani.speed = fSpeed;
            ani.SetData(_animation);
        }
    }
}
