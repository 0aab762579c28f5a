/*
 * Wraps a native Android banner-ad object behind static calls: a lazily fetched, cached Java
 * singleton takes init and on/off requests for two ad kinds. Off Android the getter returns null,
 * so every call does nothing. Destroying any component of this class releases the shared object.
 */
using UnityEngine;

public class BannerADPlugin : MonoBehaviour
{
	public enum VIEW
	{
		BOTTOM,
		TOP,
	}
	
	static AndroidJavaObject _instance = null;
	public static event System.Action<string> EventAdMob;
	
	/// <summary>
	/// Fetched once through the Java class's static instance method. On other platforms it stays
	/// null, which each caller checks.
	/// </summary>
	static AndroidJavaObject instance
	{
		get
		{
			if( Application.platform == RuntimePlatform.Android )
			{
				if( _instance == null )
				{
					using( AndroidJavaClass obj = new AndroidJavaClass( "com.bribemex.BannerADPlugin.BannerADPlugin" ) ) 
					{
						_instance = obj.CallStatic<AndroidJavaObject>( "instance" );
					}
				}
			}
			
			return _instance;
		}
	}
	
	void OnDestroy()
	{
		if( _instance != null )
		{
			instance.Call( "RemoveAll" );
			_instance.Dispose();
			_instance = null;
		}
	}
	
	public static void InitAdMob( string key, VIEW view ) 
	{
		if( instance != null )
		{
			// The enum is passed as its integer value, so BOTTOM is 0 and TOP is 1.
			instance.Call("InitAdMob", key, (int)view);
		}
	}
	
	public static void InitAdam( string key, VIEW view ) 
	{
		if( instance != null )
		{
			instance.Call("InitAdam", key, (int)view);
		}	
	}
	
	public static void ToggleActiveAdMob()
	{
		if( instance != null )
		{
			// The current state is read from the Java side, so no separate flag is kept in C#.
			bool bActive = instance.Call<bool>("GetActiveAdMob");
			
			if( bActive )
			{
				instance.Call("OffAdMob");
			}
			else
			{
				instance.Call("OnAdMob");
			}
		}
	}
	
	public static void ToggleActiveAdam()
	{
		if( instance != null )
		{
			bool bActive = instance.Call<bool>("GetActiveAdam");
			
			if( bActive )
			{
				instance.Call("OffAdam");
			}
			else
			{
				instance.Call("OnAdam");
			}
		}
	}
	
	public static void SetActiveAdMob( bool bActive )
	{
		if( instance != null )
		{			
			if( bActive )
			{
				instance.Call("OnAdMob");
			}
			else
			{
				instance.Call("OffAdMob");
			}
		}
	}
	
	public static void SetActiveAdam( bool bActive )
	{
		if( instance != null )
		{			
			if( bActive )
			{
				instance.Call("OnAdam");
			}
			else
			{
				instance.Call("OffAdam");
			}
		}
	}
	
	/// <summary>
	/// Forwards the string to EventAdMob subscribers; with none subscribed it does nothing.
	/// </summary>
	public void evnetAdMob( string strParam )
	{
		if( EventAdMob != null )
		{
			EventAdMob( strParam );
		}
	}
   }
