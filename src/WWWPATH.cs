/*
 * Holds the asset-bundle path roots for one platform and exposes them through a static singleton.
 * Awake keeps the first registered instance and destroys later duplicates. It then builds the
 * stream, download and save paths from the inspector fields wwwMODE, url_ftp and url_emulation, so
 * those fields must be set before Awake runs. Encrypt and Decrypt are standalone static helpers
 * that turn strings into Base64 AES text and back with a key the caller supplies.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.IO;

using System;
using System.Security.Cryptography;
using System.Text;

[ExecuteInEditMode]
public class WWWPATH : MonoBehaviour {
    public EnumBuildDevice RuntimeBuildDevice;

    public enum WWW_MODE
    {
        FTP_OFF,            //FTP OFF
        FTP_ON,             //FTP ON
        FTP_Emulation,      //FTP Emulation
    };

    public enum EnumBuildDevice {
		    DEVICE_NONE,				//None	
		    DEVICE_STANDALONE_WIN,		//PC Local
		    DEVICE_WEBPLAYER,			//Web 
		    DEVICE_ANDROID,				//Andriod
		    DEVICE_IPHONE,				//APPLE
	    };
	/// <summary>
	/// Indexed by the integer value of EnumBuildDevice, so its order must match the enum; entry 0
	/// is the fallback for unsupported values.
	/// </summary>
	static public string[] DeviceLocalPath = {
		    "not support platform","assetbundles_standalonewindows/","assetbundles_webplayer/",
            "assetbundles_android/","assetbundles_iphone/"
	    };

    private static WWWPATH s_instance = null;
    public static WWWPATH Instance
    {
        get
        {
            return s_instance;
        }
    }

    public WWW_MODE wwwMODE;

    public bool CACHE;
    public string url_ftp = string.Empty;
    public string url_emulation = string.Empty;
    public string VersionSaveXML = string.Empty;
    public string CompanyName = string.Empty;
    public string ProjectName = string.Empty;
    public string XMLSecurityKey = "12345678901234567890123456789012";

 	//FTP Root
	public string ROOT_FTP = string.Empty;

	//FTP PATH
	public string PATH_FTP = string.Empty;

    //FTP ROOTh STREAM
    public string ROOT_STREAM = string.Empty;

    //FTP PATH STREAM
    public string PATH_STREAM = string.Empty;
	
	//Local 
	public string PATH_SAVE = string.Empty;


	/// <summary>
	/// Maps a device to its bundle folder, e.g. DEVICE_ANDROID (3) gives "assetbundles_android/";
	/// DEVICE_NONE or any value outside the table logs an error and returns entry 0.
	/// </summary>
	public string GetDeviceLocalPath(EnumBuildDevice select)
	{
		int iPlatform = (int)select;
		if( iPlatform <= 0 || iPlatform >= DeviceLocalPath.Length )
		{
			Debug.LogError("Out of Bound GetPlatforminfo:"+ iPlatform);
			return (DeviceLocalPath[0]);
		}
		return (DeviceLocalPath[iPlatform]);
	}
	
	void Awake()
	{
        // A second instance, created while a singleton is already registered, removes its whole
        // GameObject and builds no paths.
        if (s_instance != null && Instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        // Registers whichever WWWPATH Unity finds first in the scene, which is not necessarily
        // this component.
        s_instance = (WWWPATH)FindObjectOfType(typeof(WWWPATH));
		if(s_instance == null)
		{
			
			Debug.LogError("an instance of is need in the scene, but ther is none.");
		}

		SetPlatformPath();
	}
    public void SetTargetPlatform() {
        RuntimeBuildDevice = WWWPATH.EnumBuildDevice.DEVICE_ANDROID;
    }
	public void SetPlatformPath()
	{
        SetTargetPlatform();

		string strDeviceLocalPath = GetDeviceLocalPath(RuntimeBuildDevice);
		if( string.IsNullOrEmpty(strDeviceLocalPath) )
		{
			Debug.LogError("Do Not Support Platform:" + Application.platform);
		}
		//Set WWW Path
        ROOT_STREAM = "file://" + Application.streamingAssetsPath + "/";
        ROOT_FTP = ( "file://" + url_emulation + "/");

        ROOT_STREAM = Application.streamingAssetsPath + "/";
        ROOT_FTP = (url_emulation + "/");


        // In FTP_ON mode url_ftp is used as is, with no slash appended, so the device folder is
        // joined directly onto it.
        if (wwwMODE == WWW_MODE.FTP_ON)
		ROOT_FTP = url_ftp;

        //File Version PATH
		PATH_FTP = ROOT_FTP + strDeviceLocalPath;

        //File Not_Version PATH
        PATH_STREAM = ROOT_STREAM + strDeviceLocalPath;

        //Save Data
		PATH_SAVE = "file://" + Application.persistentDataPath + "/";

        Debug.Log("[SetPlatformPath]");
	}

	void OnApplicationQuit() {
        // Clearing the reference lets a fresh instance register on the next Awake instead of being
        // destroyed as a duplicate.
        s_instance = null;

	}
	
	void Start()
	{
        ShowDebugIngo();
	}

    //Memo Debug
    //Memo 버전정보를 출력합니다.
    private void ShowDebugIngo()
    {
        TextAsset obj = Resources.Load("BuildVersion", typeof(TextAsset)) as TextAsset;
        if (obj != null)
        {
            Debug.LogWarning("[VERSION]:" + obj.text);
        }
    }



    //MEMO ENCRYPT
    public static string Encrypt(string toEncrypt, string key)
    {
        // The key's UTF-8 bytes are used directly as the AES key, so their length must be 16, 24
        // or 32 bytes or setting Key throws.
        byte[] keyArray = UTF8Encoding.UTF8.GetBytes(key);
        byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);

        RijndaelManaged rDel = new RijndaelManaged();
        rDel.Key = keyArray;
        // ECB needs no IV, so Decrypt can reverse the output with the key alone.
        rDel.Mode = CipherMode.ECB;
        rDel.Padding = PaddingMode.PKCS7;

        ICryptoTransform cTransform = rDel.CreateEncryptor();
        byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
        return Convert.ToBase64String(resultArray, 0, resultArray.Length);
    }

    //MEMO Decrypt
    public static string Decrypt(string toDecrypt, string key)
    {
        byte[] keyArray = UTF8Encoding.UTF8.GetBytes(key);
        // Invalid Base64 throws here, outside the try block, so only decryption and padding
        // failures are caught and turned into an empty string.
        byte[] toEncryptArray = Convert.FromBase64String(toDecrypt);

        RijndaelManaged rDel = new RijndaelManaged();
        rDel.Key = keyArray;
        rDel.Mode = CipherMode.ECB;
        rDel.Padding = PaddingMode.PKCS7;

        try
        {
            ICryptoTransform cTransform = rDel.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return UTF8Encoding.UTF8.GetString(resultArray);
        }
        catch (Exception ex)
        {
            Debug.LogError("[ERROR]Decrypt Failed Check for Security Key:" + ex.Message);
        }

        return string.Empty;
    }
};
