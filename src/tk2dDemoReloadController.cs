using UnityEngine;


/// <summary>
///  Controller used to reload the current level
/// </summary>
[AddComponentMenu("2D Toolkit/Demo/tk2dDemoReloadController")]
public class tk2dDemoReloadController : MonoBehaviour
{
    /// <summary>
    /// Reloads the active scene by index, so every object in it restarts fresh.
    /// </summary>
    void Reload()
    {
        // Reload the current level
        Application.LoadLevel(Application.loadedLevel);
    }
}
