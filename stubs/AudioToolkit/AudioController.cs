// Stands in for Audio Toolkit's AudioController: no sound device here, it keeps which audio IDs play and each category's volume.
using System.Collections.Generic;

public static class AudioController
{
    static readonly HashSet<string> playing = new HashSet<string>();
    static readonly Dictionary<string, float> volumes = new Dictionary<string, float>();

    public static void Play(string audioID) { playing.Add(audioID); }
    public static void Stop(string audioID) { playing.Remove(audioID); }
    public static bool IsPlaying(string audioID) { return audioID != null && playing.Contains(audioID); }
    public static void StopAll() { playing.Clear(); }
    public static void SetCategoryVolume(string name, float volume) { volumes[name] = volume; }

    public static float GetCategoryVolume(string name)
    {
        float v;
        return volumes.TryGetValue(name, out v) ? v : 1f;
    }
}
