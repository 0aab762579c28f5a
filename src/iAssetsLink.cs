/*
 * Places a clone of a GameObject as a child of a chosen transform, taken either from
 * TargetObjectLink or from an asset bundle fetched through iDownloadMaster. _AddLink first
 * releases any earlier link, then reuses an existing download or requests one. It waits frame by
 * frame until CompleteDownload stores the download, and then clones the bundle's GameObject.
 * CutLink and OnDestroy destroy the clone and release the file name with the master.
 */
using UnityEngine;
using System.Collections;

public class iAssetsLink : MonoBehaviour {
    public delegate void AssetCallBack(iAssetsLink asset);
    public Transform TransformLinker;  //Not Define == GetComponent<Transform>
    public GameObject TargetObjectLink;

    private GameObject CloneObjectLink; //Not Define == TargetObjectLink
    private iDownload_AssetBundle idownload;

    public string OldFileName = string.Empty;


	void OnDestroy()
	{
        CutLink();
	}

    private bool CreateCloneObject(Object obj) {
        Transform tfBody = this.transform;
        if (TransformLinker != null) {
            tfBody = TransformLinker;
        }
        // Only an object whose exact type is GameObject is cloned; anything else, or null, leaves
        // the current clone in place and returns false.
        if ((obj != null) && (obj.GetType() == typeof(GameObject))) {
            if (CloneObjectLink != null) {
                Destroy(CloneObjectLink);
            }
            CloneObjectLink = Instantiate(obj, tfBody.position, tfBody.rotation) as GameObject;
            CloneObjectLink.transform.parent = tfBody;
            return true;
        }
        return false;
    }
    public void AddLink() {
        CutLink();

        if (TargetObjectLink != null)
        {
            CreateCloneObject(TargetObjectLink);
        }
        else
        {
            Debug.LogError("Not Define TargetObjectLink");
        }
    }
    public void AddLink(string filename) {
        StartCoroutine(_AddLink(filename));
    }
    public IEnumerator _AddLink(string filename) {

        CutLink();
        OldFileName = filename;
        idownload = iDownloadMaster.Instance.GetDownloadTable(filename);
        if (idownload == null) {
            iDownloadMaster.Instance.Add(gameObject, filename, new iDownload_AssetBundle.CALLBACK(CompleteDownload), null);
        }
        // Polls once per frame; if the download never completes, the coroutine keeps waiting.
        while (idownload == null)
        {
            yield return null;
        }
        CreateCloneObject(idownload.GetStreamData<GameObject>(filename));
    }

    public void CutLink() {
        if (CloneObjectLink != null) {

            Destroy(CloneObjectLink);
        }
        if (iDownloadMaster.Instance == null) {
            return;
        }
        if (string.IsNullOrEmpty(OldFileName)) {
            return;
        }
        iDownloadMaster.Instance.Cut(OldFileName);
    }

    private void CompleteDownload(iDownload_AssetBundle iDown, object callback) {
        if (iDownloadMaster.Instance == null) {
            return;
        }
        // Unity's overloaded equality makes a destroyed component compare equal to null, so a
        // callback arriving after destruction only releases the link.
        if (this == null) {
            CutLink();
            return;
        }
        idownload = iDown;
    }
}
