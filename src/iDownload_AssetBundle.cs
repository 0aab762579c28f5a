/*
 * Wraps one asset-bundle download on its own GameObject. download builds the URL and starts
 * OnBeginStream, which fetches through iDownloadMaster.WWWLoad, tracks progress, keeps the
 * AssetBundle and sets m_eStateDownload. On a WWW error, RestryDownload re-runs OnBeginStream up
 * to RetryDownloadCount times before marking DOWNLOAD_FAILED. OnCompleteDownload fires on success,
 * when retrying begins and on failure. DestroyObject and DestroyStream unload the bundle and end
 * in DESTROY_COMPLETE.
 */
using UnityEngine;
using System.Collections;

public class iDownload_AssetBundle : MonoBehaviour
{
	public enum STATE
	{
		DOWNLOAD_BEGIN = 1,
		DOWNLOAD_COMPLETE = 2,
		DOWNLOAD_BREAK= 3,
		DESTROY_BEGIN = 4,
		DESTROY_COMPLETE = 5,
		DOWNLOAD_RETRY = 6,
		DOWNLOAD_FAILED = 7
	}
	/// <summary>
	/// Starts at DOWNLOAD_BEGIN, so IsDownloading is true from creation until COMPLETE or FAILED.
	/// </summary>
	public STATE m_eStateDownload = STATE.DOWNLOAD_BEGIN;
	
	private string FileName = string.Empty;
	public string RootSceneName = string.Empty;
	/// <summary>
	/// Remembers the URL and cache flag so each retry repeats the same request.
	/// </summary>
	private string Save_Path = string.Empty;
	private bool Save_Cache = false;
	
	
	public delegate void CALLBACK(iDownload_AssetBundle iDown, object callback);
	
	public object callback;
	public CALLBACK OnCompleteDownload;
	
	public bool ActiveProgress = false;
	public bool UsingPacking = false;

	private AssetBundle m_AssetBundle;
	private float fProgress = 0.0f;
	private WWW www = null;
	
	
	void OnApplicationQuit()
	{	
		DestroyStream(true);
	}
	
	/// <summary>
	/// Allowed only from DOWNLOAD_COMPLETE; progress is parked at 0.5 until UnBreak restores 1.0,
	/// and IsDownloading reports true meanwhile.
	/// </summary>
	public void Break()
	{
		if(STATE.DOWNLOAD_COMPLETE != m_eStateDownload)
		{
			Debug.LogError("State not Complete:"+m_eStateDownload);
			return;
		}	
		
		fProgress = 0.5f;
		m_eStateDownload = STATE.DOWNLOAD_BREAK;
	}
	
	public void UnBreak()
	{
		if(STATE.DOWNLOAD_BREAK != m_eStateDownload)
		{
			Debug.LogError("State not DOWNLOAD_BREAK:"+m_eStateDownload);
			return;
		}	

		fProgress = 1.0f;
		m_eStateDownload = STATE.DOWNLOAD_COMPLETE;
	}
	
	public float PROGRESS
	{
		get 
		{
			return fProgress;
		}
		set 
		{
			fProgress = value;
		}
	}
	
	public bool IsDownloading()
	{
		if(STATE.DOWNLOAD_COMPLETE==m_eStateDownload
			||STATE.DOWNLOAD_FAILED==m_eStateDownload) return false;
		
		return true;
	}

	
	public string GetFileName()
	{
		return FileName;
	}
		
	public GameObject StreamInstantiate(string path)
	{
		GameObject asset = GetStreamData<GameObject>(path);
		return null==asset ? null : Instantiate( asset ) as GameObject;
	}
	

	/// <summary>
	/// A packed bundle loads by the last path segment, so "chars/hero" loads "hero"; a single
	/// bundle returns its main asset and ignores the path.
	/// </summary>
	public T GetStreamData<T> (string path) where T : class
	{
		if(null==m_AssetBundle)
		{
			Debug.LogError("Failed GetStreamDataLoad:"+GetFileName());
			return null;
		}

		T value = null;
		if(UsingPacking)
		{
			if(path==null || path==string.Empty)
			{
				Debug.LogError("Failed GetStreamData() path is null:"+GetFileName());
				return null;
			}

			string[] arrName = path.Split(new char[]{'/'});
			if( arrName.Length==0 )
			{
				Debug.LogError("Faild String Format:"+ arrName.Length);
				return null;
			}
			string assetName = arrName[arrName.Length-1];
			
			value = m_AssetBundle.Load(assetName, typeof(T)) as T;
		}
		else
		{
			value = m_AssetBundle.mainAsset as T;
		}
		
		if(null==value)
		{
			Debug.LogError("Faild GetStreamDataLoad:"+GetFileName()+"/"+path);	
			Debug.Break();
		}
		
		return value;
	}
	
	/// <summary>
	/// Destroy is deferred, so it polls until the GameObject compares equal to null before
	/// unloading the bundle.
	/// </summary>
	public IEnumerator DestroyObject()
	{
		GameObject go = gameObject;
		if(null==go)
		{
			yield break;
		}

		Destroy(go);
		
		while(go!=null)
		{
			yield return new WaitForSeconds(iUtil.yieldTime);
		}

		m_eStateDownload = STATE.DESTROY_BEGIN;
	
		DestroyStream(true);
	}
	
	private void DestroyStream(bool bUnload)
	{
		// Destroy()명령을 쓰레드(?)로 처리하기 때문에, 즉시파괴 되지 않아서
		// DestroyObject ()를 호출할때 null체크 하면 잘못된 처리가 됨(이미 해제된상태)-
		if(null!=m_AssetBundle) 
		{
			// Passing true also unloads the assets already loaded from the bundle.
			m_AssetBundle.Unload(bUnload);

			Destroy(m_AssetBundle);
		}

		if(null!=www)
		{
			www.Dispose();
			www = null;
		}
		
		m_eStateDownload = STATE.DESTROY_COMPLETE;
	}

	
	/// <summary>
	/// Leaves early without changing state when the master is missing or the bundle or WWW already
	/// exists.
	/// </summary>
	private IEnumerator OnBeginStream(string path, bool bCache)
	{
		Save_Path = path;
		Save_Cache = bCache;
		
		if(null==iDownloadMaster.Instance)
		{ 
			yield break; 
		}
		
		if(null!=m_AssetBundle)
		{ 
			Debug.LogError("[ERROR]Already Download AssetsBundle:"+path);	
			yield break; 
		}
		
		
		fProgress =  0;
		
		if(null!=www)
		{
			Debug.LogError("Already Define www:"+FileName);
			yield break;
		}
		
		if(bCache)
		{
			while(false==Caching.ready)
				yield return null;
		}
		
		www = iDownloadMaster.Instance.WWWLoad(path, FileName, bCache);
		
		if(null==www)
		{
			Debug.LogError(">> Failed WWWLoad:"+FileName);
			yield break;
		}
		
		iDownloadMaster.CurDownloadFileName = GetFileName();
		
		while(!www.isDone) 
		{
			fProgress = www.progress;
			// 스트림의 타입이 Scene이면 50%만 인식됨(퍼센트 문제)
			if(path.IndexOf("/scenes/")>=0)
			{
				fProgress *= 0.5f;
			}
			yield return null;
		}
		
		// Only the first failure starts RestryDownload; later failures during DOWNLOAD_RETRY just
		// end this attempt and let the retry loop continue.
		if(www.error != null)
		{
			if(STATE.DOWNLOAD_RETRY != m_eStateDownload)
			{
				Debug.LogError("Failed OnBeginStream ():"+ path );
				Debug.LogError( www.error );
				
				StartCoroutine( RestryDownload() );	
			}
	
			www.Dispose();
			www = null;
				
			yield break;
		}
		
		
		iDownloadMaster.CurDownloadFileName = string.Empty;
		
		m_AssetBundle = www.assetBundle;
		
		// A response without a bundle fails at once, with no retry.
		if(null==m_AssetBundle)
		{
			m_eStateDownload = STATE.DOWNLOAD_FAILED;
			if(null!=OnCompleteDownload)
			{
				OnCompleteDownload(this, callback);
			}
			www.Dispose();
			www = null;
			yield break;
		}

		fProgress = 1.0f;
	
		m_eStateDownload = STATE.DOWNLOAD_COMPLETE;
		if(null!=OnCompleteDownload)
		{
			OnCompleteDownload(this, callback);
		}
		
		www.Dispose();
		www = null;
	}
	
	//-----------------------------------------------------------------------------------
	public static string EscapePath(string path, string filename)
	{
		return path + filename + ".unity3d";
	}
	
	public iDownload_AssetBundle download(string strURL, string strFile, bool bCache)
	{
		FileName = strFile;
		if (null==FileName || FileName==string.Empty)
		{
			Debug.LogError("Failed Pointer:"+FileName);
			return null;
		}
		
		StartCoroutine(OnBeginStream(EscapePath(strURL, FileName), bCache));

		return this;
	}
	
	/// <summary>
	/// Each round waits a second and stops once an attempt leaves the DOWNLOAD_RETRY state; with
	/// the default of 10, up to 10 extra attempts run before DOWNLOAD_FAILED.
	/// </summary>
	private IEnumerator RestryDownload()
	{	
		m_eStateDownload = STATE.DOWNLOAD_RETRY;
		
		if(null!=OnCompleteDownload)
		{
			OnCompleteDownload(this, callback);
		}
		
		int RetryCount = iDownloadMaster.RetryDownloadCount;
		while(0!=RetryCount)
		{
			yield return new WaitForSeconds(1);
			
			if(STATE.DOWNLOAD_RETRY != m_eStateDownload) break;
			
			RetryCount--;
			
			Debug.LogWarning("[Retry OnBeginStream]:"+FileName );
			
			yield return StartCoroutine( OnBeginStream(Save_Path, Save_Cache) );
			
			yield return null;
		}
		
		if(STATE.DOWNLOAD_RETRY != m_eStateDownload) yield break;
		
		m_eStateDownload = STATE.DOWNLOAD_FAILED;
		
		if(null!=OnCompleteDownload)
		{
			OnCompleteDownload(this, callback);
		}
	}
}
