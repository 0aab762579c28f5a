using UnityEngine;

public class XML_Hader : MonoBehaviour
{
    /// <summary>
    /// READY means a load is in progress; FAILED and COMPLETE end it.
    /// </summary>
    public enum DWONLOAD_STATE {
        READY,                     //< 지연로드 하는중,  fail or complete인 
        FAILED,                    //< 다운로드 실패
        PAUSE,                     //< 다운로드 일시 중지상태
        COMPLETE,                  //< 다운로드 완료
        ERROR,
    }
    public bool IsPauseDownloadState;

    public DWONLOAD_STATE DownloadState;
    public enum PATH_TYPE {
        FTP,
        STREAMING,
        SAVE,
    }
    public PATH_TYPE path_type;

    /// <summary>
    /// Only a flag here; acting on it is left to the code that reads the table.
    /// </summary>
    public bool UsingSecurity=false;            //< 로직상 보안 사용이 가능하면,  CheetSafe.GetValue() / SetValue()
    public bool UsingPredownload=true;          //< false면 다운로드 하지 않음?.

    /// <summary>
    /// Used without an extension; ".xml" is added when the path is built.
    /// </summary>
    public string PathFileName=string.Empty;    //< 파일명은 기본적으로 오브젝트명을 쓰지만,  기존 파일이 있으면 강제로 파일명 지정

    public virtual void LoadTable() {}
    public virtual void CreateFile() {}
}
