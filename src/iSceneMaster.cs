using UnityEngine;
using System.Collections;

/// <summary>
/// Changes scenes. Each scene's objects sit under one root GameObject named after the scene; the
/// framework objects outside those roots stay.
/// </summary>
public class iSceneMaster : iGoSingleTone<iSceneMaster> {

    public delegate void SceneCallBack(string sceneName);

    private string CurSceneName = string.Empty;
    private string NextSceneName = string.Empty;
    private bool IsChanging = false;

    public string GetCurSceneName() {
        return CurSceneName;
    }

    public static string FindRootSceneName(Transform transform) {
        if (transform == null) {
            return string.Empty;
        }
        return transform.root.name;
    }

    /// <summary>
    /// A request for the scene already shown or already on its way is ignored.
    /// </summary>
    public void ChangeScene(string sceneName, SceneCallBack callback) {
        if (sceneName == CurSceneName || sceneName == NextSceneName) {
            return;
        }
        if (!Application.CanStreamedLevelBeLoaded(sceneName)) {
            Debug.LogError("Not Find Scene:" + sceneName);
            return;
        }
        NextSceneName = sceneName;
        StartCoroutine(_ChangeScene(sceneName, callback));
    }

    IEnumerator _ChangeScene(string sceneName, SceneCallBack callback) {
        // A change still on its way ends first, so its scene is the one taken down.
        while (IsChanging) {
            yield return null;
        }
        IsChanging = true;
        string oldSceneName = CurSceneName;

        if (!string.IsNullOrEmpty(oldSceneName)) {
            GameObject goOldRoot = GameObject.Find(oldSceneName);
            if (goOldRoot != null) {
                Destroy(goOldRoot);
            }
            if (iDownloadMaster.Instance != null) {
                StartCoroutine(iDownloadMaster.Instance.CutInBundlesScene(oldSceneName));
            }
        }

        Application.LoadLevelAdditive(sceneName);

        while (GameObject.Find(sceneName) == null) {
            yield return null;
        }

        CurSceneName = sceneName;
        if (NextSceneName == sceneName) {
            NextSceneName = string.Empty;
        }
        IsChanging = false;

        if (callback != null) {
            callback(sceneName);
        }
    }
}
