/*
 * Keeps a single registry of downloaded asset bundles. Each is keyed by its lowercased file name,
 * or by its containing directory when that directory is listed as a packed bundle in the version
 * table. Add creates a child GameObject with an iDownload_AssetBundle, registers it and waits for
 * any running front download, cut and progress bar before fetching from the stream or FTP path.
 * IsDownloadComplete keeps these front downloads to one at a time. Cut and CutInBundlesScene
 * destroy child bundle objects and drop their entries. Once the version-table pre-download
 * completes, BackgroundDownload walks the listed bundles through the cache, and OnGUI draws the
 * front bar or a quit button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class iDownloadMaster : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake and cleared in OnApplicationQuit, so Instance is null before Awake and
	/// after quit.
	/// </summary>
	private static iDownloadMaster s_instance = null;
	public static iDownloadMaster Instance { get { return s_instance; } }
	
	// 에셋번들의 버전을 체크할 테이블-
	AssetsVersionTable assetsVersionTable = null;
	// 다운로드된 에셋번들을 관리하기 위한 테이블-
	private Dictionary<string, iDownload_AssetBundle> DownloadTable = null;
	
	// 이 변수가 Enable이면 컷씬 블록이 제거 될때 자동으로 에셋번들들이 언로드 됨- 
	public bool AutoDestroyBundles = true;
	
	// 크리티컬 섹션-
	private bool IsCuttingComplete = true;
	/// <summary>
	/// False while one Add coroutine is fetching; Load and every other Add spin on it, which keeps
	/// front downloads strictly sequential.
	/// </summary>
	public bool IsDownloadComplete = true;
	
	/// <summary>
	/// Set by BegingProgress and cleared by EndProgress; each new bundle copies it into
	/// ActiveProgress, and Add holds its download back while it is true.
	/// </summary>
	private bool bActiveProgress = false;
	private float fProgress = 0.0f;
	public Texture2D Progress_EmptyTex;
	public Texture2D Progress_FullTex;
	/// <summary>
	/// Both are set in Start: a 440x10 bar centred horizontally and 20 units above the bottom of
	/// MAX_SCREENSIZE.
	/// </summary>
	public static Vector2 Progress_Size = Vector2.zero;
	public static Vector2 Progress_Pos = Vector2.zero;
	
	public static string CurDownloadFileName = string.Empty;

	/// <summary>
	/// Key that BackgroundDownload is fetching right now; Add waits while it equals its own file
	/// name so the same file is not requested twice at once.
	/// </summary>
	private string CurBackgroundLoading_FileName = string.Empty;

	/// <summary>
	/// Set when a front download ends in DOWNLOAD_FAILED; OnGUI then shows only the quit button.
	/// </summary>
	public static bool IsFaildDownloadFile = false;
	
	/// <summary>
	/// -1 means no bar to draw, otherwise a 0..1 fraction; the front value is rebuilt every
	/// LateUpdate and the background value by BackgroundDownload.
	/// </summary>
	public static float fAccumProgress_Front = -1.0f;
	public static float fAccumProgress_Background = -1.0f;
	
	public float GetProgress() { return fProgress; }
	public bool IsActiveProgress() { return bActiveProgress; }
		
	void Awake()
	{
		// A second copy destroys its whole GameObject, not just this component.
		if(null!=s_instance && Instance!=this)
		{
			Destroy(this.gameObject);
			return;
		}
			
		s_instance = (iDownloadMaster)FindObjectOfType(typeof(iDownloadMaster));
		if(null==s_instance)
		{
			Debug.LogError("an instance of is need in the scene, but ther is none.");
		}
	}
	
	// Use this for initialization
	void Start() 
	{
		Progress_Size = new Vector2(440,10);
		// For a MAX_SCREENSIZE of 1280x720 this gives x = 640 - 220 = 420 and y = 700.
		Progress_Pos = new Vector2(iUtil.Instance.MAX_SCREENSIZE.x*0.5f -  Progress_Size.x*0.5f,
				iUtil.Instance.MAX_SCREENSIZE.y-20);
		
		DownloadTable = new Dictionary<string, iDownload_AssetBundle>();
	
		// The version table lives on this same GameObject; with FTP off it reads from the
		// streaming path instead.
		assetsVersionTable = gameObject.AddComponent(typeof(AssetsVersionTable)) as AssetsVersionTable;

		if(WWWPATH.Instance.wwwMODE == WWWPATH.WWW_MODE.FTP_OFF)
			assetsVersionTable.path_type = XML_Hader.PATH_TYPE.STREAMING;
		
		if(null==assetsVersionTable)
			Debug.LogError("Faild Pointer assetsVersionTable");
		
		// PreDownloadXML reports through ResultDownloadTable into preDownloadState, which
		// BackgroundDownload polls before it starts.
		StartCoroutine( iPreDownloading.PreDownloadXML(this.gameObject, new iPreDownloading.fpResultDownloadTable(ResultDownloadTable), false));
		StartCoroutine( BackgroundDownload() );
	}
	
	void OnApplicationQuit()
	{
		s_instance = null;
	}
	
	public void BegingProgress()
	{
		if(bActiveProgress)
		{
			Debug.LogError("Already Define BeginProgress");
			return;
		}
		
		bActiveProgress = true;
		fProgress = 0;
	}
	
	public void EndProgress()
	{
		if(bActiveProgress==false)
		{
			Debug.LogError("Not Define BeginProgress");
			return;
		}
		
		bActiveProgress = false;
	}
	
	/// <summary>
	/// Directory part of the name, the key under which packed bundles are registered; "chars/hero"
	/// gives "chars".
	/// </summary>
	private string ConverPackingPath(string filename)
	{
		return Path.GetDirectoryName(filename);
	}
	
	/// <summary>
	/// Lowercases, then tries the directory key before the full name; "Chars/Hero" checks "chars"
	/// and then "chars/hero".
	/// </summary>
	public iDownload_AssetBundle GetDownloadTable(string filename)
	{
		if(null==DownloadTable) return null;
		
		filename = filename.ToLower();

		string pathPacking = ConverPackingPath(filename);
		if(DownloadTable.ContainsKey(pathPacking)) return DownloadTable[pathPacking];

		if(DownloadTable.ContainsKey(filename)) return DownloadTable[filename];

		return null;
	}
	
	/// <summary>
	/// Add's coroutine registers its entry before its first yield, so the lookup straight after Add
	/// finds it; only that fresh entry is awaited until it stops downloading.
	/// </summary>
	public IEnumerator Load(GameObject caller, string filename, string contents)
	{
		while(false==IsDownloadComplete)
		{
			yield return new WaitForSeconds(iUtil.yieldTime);
		}

		iDownload_AssetBundle iDownload = GetDownloadTable(filename);
		if(null==iDownload)
		{
			Add(caller, filename, null, null);
			
			iDownload = GetDownloadTable(filename);
			if(null==iDownload)
			{
				Debug.LogError("Faild GetDownloadTable ():"+filename);
				yield break;
			}
			while(iDownload.IsDownloading())
			{
				yield return new WaitForSeconds(iUtil.yieldTime);
			}
		}
		// The loaded asset is handed back as the last yielded value.
		yield return iDownload.GetStreamData<Object>(filename);
	}
	/// <summary>
	/// Matches children by the "(scene)" prefix that Add puts in names when a caller is given;
	/// children added without a caller are never matched.
	/// </summary>
	public IEnumerator CutInBundlesScene(string sceneName)
	{
		if(false==AutoDestroyBundles)
		{
			yield break;	
		}

		foreach(Transform child in transform)
		{
			// 루트씬 이름이 포함되어있는지 체크-
			if(child.name.Contains("("+sceneName+")"))
			{
				// 컷씬하고자 하는 오브젝트의 참조를 얻어옴-
				iDownload_AssetBundle iDown = child.GetComponent<iDownload_AssetBundle>();
				if(null!=iDown)
				{
					// Started on this master rather than on iDown, so the coroutine keeps running
					// after iDown's GameObject is destroyed.
					StartCoroutine(iDown.DestroyObject());
					// The file name stored by download is the same key Add registered, the
					// directory for packed bundles, so this removes the right entry.
					DownloadTable.Remove(iDown.GetFileName().ToLower());
				}
			}
		}
	}
	
	public void Cut(string filename)
	{
		StartCoroutine(_Cut(filename));
	}
	private IEnumerator _Cut(string filename)
	{
		if(null==DownloadTable) yield break;

		filename = filename.ToLower();
		
		if(null==GetDownloadTable(filename))
		{
			Debug.LogError("[ERROR]Not Find DownloadTable:"+filename);
			yield break;
		}
		
		// Packing Bundles 체크-
		string pathPacking = ConverPackingPath(filename);
		// Switches to the directory key when the directory is a packed bundle, mirroring how Add
		// keyed it.
		if(null!=assetsVersionTable.FindData(pathPacking))
		{
			filename = pathPacking;
		}
		
		iDownload_AssetBundle iDown = DownloadTable[filename];
		if(null==iDown)
		{
			Debug.LogError("Faild Pointer");
			yield break;
		}
		
		// A packed bundle serves every asset in its directory, so cutting one asset leaves it
		// loaded; only CutInBundlesScene removes those.
		if(iDown.UsingPacking) yield break;
		
		DownloadTable.Remove(filename);
		
		// Held false until DESTROY_COMPLETE so Add does not start a new download while a bundle is
		// being unloaded.
		IsCuttingComplete = false;

		StartCoroutine(iDown.DestroyObject());
		while(iDownload_AssetBundle.STATE.DESTROY_COMPLETE != iDown.m_eStateDownload) 
		{
			yield return new WaitForSeconds(iUtil.yieldTime);
		}
		
		IsCuttingComplete = true;
	}

	public void Add(GameObject caller, string filename
		, iDownload_AssetBundle.CALLBACK OnCompleteDownload, object callback)
	{
		StartCoroutine(AddDownloadTalbe(caller, filename, OnCompleteDownload, callback));
	}
	private IEnumerator AddDownloadTalbe(GameObject caller, string filename	
		, iDownload_AssetBundle.CALLBACK OnCompleteDownload, object callback)
	{
		if(null==DownloadTable || null==WWWPATH.Instance)
		{
			Debug.LogError("Failed Pointer");
			yield break;
		}
		
		// A duplicate request gets the existing entry through its callback at once, even if that
		// entry is still downloading.
		iDownload_AssetBundle iDown = GetDownloadTable(filename);
		if(null!=iDown)
		{
			Debug.LogWarning("[Warning]Already Define DownloadTable:"+filename);
			if(null!=OnCompleteDownload)
				OnCompleteDownload(iDown, callback);
			yield break;
		}
	
		bool UsingPacking = false;
	
		// Packing Bundles 체크-
		string pathPacking = ConverPackingPath(filename);
		AssetBundleVersionData BundleData = assetsVersionTable.FindData(pathPacking);
		if(null!=BundleData)
		{
			filename = pathPacking;
			UsingPacking = true;
		}
		else
		{
			BundleData = assetsVersionTable.FindData(filename);
			if(null==BundleData)
			{
				Debug.LogError("Not Find Data AssetsVersionTable:"+filename);
				// Debug.Break pauses the editor so a missing version entry is noticed immediately.
				Debug.Break();
				yield break;
			}
		}

		string callerRootSceneName = string.Empty;

		string strName = string.Empty;
		// Example: a caller under root scene "Town" asking for "chars" gives "(Town)chars"; with
		// no caller it is ">>chars". Source tags are appended once the download starts.
		if(caller)
		{
			callerRootSceneName = iSceneMaster.FindRootSceneName(caller.transform);
			strName += "("+callerRootSceneName+")";
		}
		else
			strName += ">>";

		strName += filename;

		GameObject go = new GameObject(strName);
		go.transform.parent = transform;

		iDown = go.AddComponent("iDownload_AssetBundle") as iDownload_AssetBundle;
		iDown.UsingPacking = UsingPacking;
		iDown.ActiveProgress = bActiveProgress;
		iDown.RootSceneName = callerRootSceneName;
		iDown.OnCompleteDownload = OnCompleteDownload;
		iDown.callback = callback;
		
		// Registered before any wait, so Load and duplicate Adds see the entry immediately; the
		// waits below only delay the actual fetch.
		DownloadTable.Add (filename.ToLower(), iDown);
		
		while(false==IsDownloadComplete)
		{
			yield return new WaitForSeconds(iUtil.yieldTime);
		}
		while(false==IsCuttingComplete)
		{
			yield return new WaitForSeconds(iUtil.yieldTime);
		}
		while(bActiveProgress)
		{
			yield return new WaitForSeconds(iUtil.yieldTime);
		}
		
		
		if(string.IsNullOrEmpty(CurBackgroundLoading_FileName)==false)
		{
			while(CurBackgroundLoading_FileName == filename)
			{
				Debug.LogWarning("Same Download BackgroundLoading:"+ 
					CurBackgroundLoading_FileName +"=="+ filename);
				
				yield return new WaitForSeconds(iUtil.yieldTime);				
			}
		}

		// Claims the single front-download slot; every Add and Load waiting above stays blocked
		// until it is released after the fetch.
		IsDownloadComplete = false;
		
		// The version entry's ftp flag picks the source; streaming-path loads never use the cache.
		if(false==BundleData.ftp)
		{
			iDown.download(WWWPATH.Instance.PATH_STREAM, filename, false);
			go.name += "[STREAM]";
		}
		else
		{
			iDown.download(WWWPATH.Instance.PATH_FTP, filename, WWWPATH.Instance.CACHE);
			go.name += "[FTP]";
			if(WWWPATH.Instance.CACHE)
				go.name += "[CACHE]";
		}

		// IsDownloading stays true through DOWNLOAD_RETRY, so the slot is held across all retries
		// and released only on COMPLETE or FAILED.
		while(iDown.IsDownloading())
		{
			yield return new WaitForSeconds(iUtil.yieldTime);
		}		

		IsDownloadComplete = true;
		
		if(iDownload_AssetBundle.STATE.DOWNLOAD_FAILED == iDown.m_eStateDownload)
		{
			if(string.IsNullOrEmpty(iDown.RootSceneName)==false)
			{
				Debug.LogError("[ERROR] Can not Download into Scene Bundle:" +iDown.RootSceneName+"->"+iDown.GetFileName());
			}
			else
			{
				Debug.LogError("[ERROR] Can not Download to File:" +iDown.GetFileName());					
			}
		
			// The failed entry is cut from the table, and the flag switches OnGUI to the quit
			// button.
			Cut(filename);
			IsFaildDownloadFile = true;
		}
	}

	#region Option_WebPlayerStreaming
	/// <summary>
	/// With caching, the version from the table is passed to LoadFromCacheOrDownload, so a changed
	/// version fetches anew; returns null when the file has no version entry.
	/// </summary>
	public WWW WWWLoad(string path, string fileName, bool bCache)
	{
		if(bCache)
		{
			AssetBundleVersionData data = assetsVersionTable.FindData(fileName);
			if(null==data)
			{
				Debug.LogError("Not Find AssetsVersionTable:"+fileName);
				return null;
			}
			return WWW.LoadFromCacheOrDownload(path, data.Version);
		}
		
		return new WWW(path);
	}
	#endregion

	void LateUpdate()
	{
		if(null==this)	return;

		UpdateActiveProgress();
	}
	
	void ResultDownloadTable(iPreDownloading.PreDownloadState state)
	{
		preDownloadState = state;
	}
	
	/// <summary>
	/// Written by the ResultDownloadTable callback; BackgroundDownload waits for COMPLETE.
	/// </summary>
	public static iPreDownloading.PreDownloadState preDownloadState = iPreDownloading.PreDownloadState.BEGIN;
	
	/// <summary>
	/// A failed download takes priority over the progress bar; the background progress value is not
	/// drawn here.
	/// </summary>
	void OnGUI()
	{
		iUtil.Instance.SetChangeScreen();
		if(IsFaildDownloadFile)
		{
			OnGUIQuitApplication();
		}
		else if(fAccumProgress_Front >= 0)
		{
			OnGUIDownloadFileInfo();
			OnGUIProgress(fAccumProgress_Front);
		}
	}

	void OnGUIDownloadFileInfo()
	{
		GUI.color = Color.white;
		GUI.Label(new Rect(Progress_Pos.x, Progress_Pos.y-30, Progress_Size.x, 30), 
			"Download to .. "+CurDownloadFileName);
	}
	public void OnGUIQuitApplication()
	{
		GUI.color = Color.red;
		if( GUI.Button(new Rect(Progress_Pos.x, Progress_Pos.y-20, Progress_Size.x, 50), "Click to Quit Application...") )
		{
			Application.Quit();	
		}
		GUI.color = Color.white;
	}
	/// <summary>
	/// The inner group clips the full texture to the filled width; 0.25 shows 110 of the 440 units.
	/// </summary>
	void OnGUIProgress (float fBarValue)
	{   
		//draw the background:
        GUI.BeginGroup (new Rect (Progress_Pos.x, Progress_Pos.y, Progress_Size.x, Progress_Size.y));
        GUI.DrawTexture (new Rect (0,0, Progress_Size.x, Progress_Size.y), Progress_EmptyTex);
        GUI.BeginGroup(new Rect (0,0, Progress_Size.x * fBarValue, Progress_Size.y));
        GUI.color = Color.white;
        GUI.DrawTexture (new Rect (0,0, Progress_Size.x, Progress_Size.y), Progress_FullTex);
        GUI.EndGroup();
        GUI.EndGroup();
	}
	
	
	/// <summary>
	/// Shared with iDownload_AssetBundle as the number of attempts before giving up.
	/// </summary>
	static public int RetryDownloadCount = 10;
	public IEnumerator BackgroundDownload()
	{

		while(iPreDownloading.PreDownloadState.COMPLETE != preDownloadState)
		{
			yield return null;
		}

		// Runs only when IsCleanAssetsVersionTable has been set to true elsewhere.
		if(false==IsCleanAssetsVersionTable)
		{
			yield break;
		}
		
		CurBackgroundLoading_FileName = string.Empty;
		
		List<AssetBundleVersionData> list = new List<AssetBundleVersionData>();
		assetsVersionTable.FindAllData(ref list, true);

		
		fAccumProgress_Background =  0;
		int CountDownloading = list.Count;
		int CountDownloaded = 0;
		Debug.LogWarning("[Start BackgroundDownload]:"+ CountDownloading );
		
		foreach(AssetBundleVersionData data in list)
		{
			int RetryCount = RetryDownloadCount;
			while(0!=RetryCount)
			{
				string key = data.FileName;
				// Files already in the front table count as done and are skipped.
				if(null!=GetDownloadTable(key))
				{
					CountDownloaded++;
					break;
				}
				
				string path = iDownload_AssetBundle.EscapePath(WWWPATH.Instance.PATH_FTP, key);

				WWW www = null;
				while(Caching.ready==false) yield return null;
				
				// 바인딩팩 번들의 설정-
				www = WWWLoad(path, key, WWWPATH.Instance.CACHE);
				CurBackgroundLoading_FileName = key;
				
				while(!www.isDone) 
				{
					// With 10 files, 3 done and the current one at 0.5, this gives (3 + 0.5) / 10
					// = 0.35.
					fAccumProgress_Background = (CountDownloaded + www.progress) / CountDownloading;
					
					yield return null;
				}
				if(www.error==null)
				{
					CurBackgroundLoading_FileName = string.Empty;
					
					Debug.Log("[Complete BackgroundDownload]:"+ key );
				
					CountDownloaded++;
					fAccumProgress_Background =  1.0f;
					www.Dispose();
					www = null;
					
					break;
				}
				else
				{
					// Waits one second per failure; after RetryDownloadCount failures that file is
					// skipped and the loop moves to the next.
					yield return new WaitForSeconds(1);
					
					RetryCount--;
					
					if(RetryCount>0)
					{
						Debug.LogWarning("[Retry BackgroundDownload]:"+ key+":"+path );
						www.Dispose();
					}
					else
					{
						Debug.LogError("[Failed BackgroundDownload]:"+ www.error );
						www.Dispose();
						break;
					}
				}
			}
		}
		CurBackgroundLoading_FileName = string.Empty;
		fAccumProgress_Background =  -1.0f;
		Debug.LogWarning("[End BackgroundDownload]");
	}
	
	/// <summary>
	/// The first pass counts items with ActiveProgress; the second pass overwrites the value for
	/// each such item. The final value is therefore (earlier items + last item's PROGRESS) / count,
	/// so with two active items at 0.2 and 0.4 it is (1 + 0.4) / 2 = 0.7.
	/// </summary>
	private void UpdateActiveProgress()
	{
		if(null==DownloadTable) return;

		fAccumProgress_Front = -1.0f;

		int CountActiveProgress = 0;
		int CountProgress = 0;
		foreach(string key in DownloadTable.Keys)
		{
			iDownload_AssetBundle item = DownloadTable[key];
			if(null!=item && item.ActiveProgress)
			{
				CountActiveProgress++;
			}
		}
		
		if(0==CountActiveProgress) return;
		
		fAccumProgress_Front = 0;
		
		foreach(string key in DownloadTable.Keys)
		{
			iDownload_AssetBundle item = DownloadTable[key];
			if(null!=item && item.ActiveProgress)
			{
				fAccumProgress_Front = (CountProgress + item.PROGRESS) / CountActiveProgress;
				CountProgress++;
				
				if(item.m_eStateDownload==iDownload_AssetBundle.STATE.DOWNLOAD_COMPLETE)
				{					
					// Completed items drop out of the count from the next frame on.
					item.ActiveProgress = false;
				}
			}
		}		
	}


	static public bool IsCleanAssetsVersionTable = false;


}
