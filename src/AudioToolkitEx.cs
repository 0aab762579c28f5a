/*
 * Wraps AudioController play, stop and category-volume calls and remembers the last
 * background-music ID given to PlayBGM. When the "BGM" category volume is set above zero, that
 * track is restarted if it is not playing. SetVolume saves each category volume in PlayerPrefs
 * with a flag key, and ResetVolume reads it back, using 1.0 when the flag is absent.
 */
using UnityEngine;

public class AudioToolkitEx : iGoSingleTone<AudioToolkitEx>
{
    /// <summary>
    /// Static, so shared by every instance. It is empty until PlayBGM is called, and while it is
    /// empty no music is restarted.
    /// </summary>
    static private string CurBGMID = System.String.Empty;

    public void Stop(string audioID)
    {
        if (!string.IsNullOrEmpty(audioID))
            AudioController.Stop(audioID);
    }

    public void Play(string audioID)
    {
        if (!string.IsNullOrEmpty(audioID))
            AudioController.Play(audioID);
    }

    public bool IsPlay(string audioID)
    {
        return AudioController.IsPlaying(audioID);
    }

    public void PlayBGM(string audioID)
    {
        CurBGMID = audioID;
        Play(audioID);
    }

    public void StopAll()
    {
        AudioController.StopAll();
    }

    public float ResetVolume(string name)
    {
        float volume = 1.0f;

        // The flag separates "never set" from a saved volume of zero, which would otherwise fall
        // back to 1.0.
        if (PlayerPrefs.GetInt("SetVolume_" + name) == 1)
        {
            volume = PlayerPrefs.GetFloat(name);
        }

        AudioController.SetCategoryVolume(name, volume);

        if (volume != 0.0f &&
            !string.IsNullOrEmpty(CurBGMID) &&
            name.Equals("BGM"))
        {
            if (!AudioController.IsPlaying(CurBGMID))
                Play(CurBGMID);
        }

        return volume;
    }

    public void SetVolume(string name, float volume)
    {
        PlayerPrefs.SetInt("SetVolume_" + name, 1);
        PlayerPrefs.SetFloat(name, volume);
        AudioController.SetCategoryVolume(name, volume);

        if (volume != 0.0f &&
            !string.IsNullOrEmpty(CurBGMID) &&
            name.Equals("BGM"))
        {
            if (!AudioController.IsPlaying(CurBGMID))
                Play(CurBGMID);
        }
    }
}
