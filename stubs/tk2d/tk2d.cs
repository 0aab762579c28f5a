// Stands in for 2D Toolkit's tk2dSpriteAnimator and tk2dSpriteCollectionData (called members only).
using UnityEngine;

public class tk2dSpriteAnimator : MonoBehaviour
{
    /// <summary>The clip last played; it keeps playing.</summary>
    public string CurrentClipName { get; private set; }

    public void Play(string clipName) { CurrentClipName = clipName; }
}

public class tk2dSpriteCollectionData : MonoBehaviour { }
