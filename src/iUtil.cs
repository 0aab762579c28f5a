/*
 * Holds small Unity helpers: a time-seeded random generator, and a singleton iUtil that maps the
 * real screen onto a virtual MAX_SCREENSIZE area for immediate-mode GUI, pauses through
 * Time.timeScale, gives a seconds timestamp, and edits transforms and GameObjects.
 * ExecuteInEditMode lets its Awake run in the editor too.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public sealed class iRandom {
    public iRandom() {}
    /// <summary>
    /// Each call seeds a new generator with the low 32 bits of the current ticks, so calls within
    /// the same tick repeat the same numbers.
    /// </summary>
    public static System.Random Random(){
        return new System.Random((int)DateTime.Now.Ticks);
    }
    public static int Range(int start,int end ){
        // end is exclusive: Range(0,3) yields 0, 1 or 2.
        return Random().Next(start,end);
    }
}

[ExecuteInEditMode]
public class iUtil : MonoBehaviour {

    static iUtil s_instance = null;
    public static iUtil Instance { get { return s_instance; } }

    public bool RunInBackGround;
    public static float yieldTime = 0.03f;

    public Vector2 MAX_SCREENSIZE = new Vector2(800, 480);
    public Vector2 SCREENRATE = Vector2.zero;

    public int CurScreen_width = 0;
    public int CurScreen_height = 0;
    public Vector2 m_vMousePos = Vector2.zero;

    void Awake() {
        if (s_instance != null && Instance != this) {
            Destroy(gameObject);
            return;
        }
        // The slot takes whichever active iUtil FindObjectOfType returns, which need not be this
        // component.
        s_instance = (iUtil)FindObjectOfType(typeof(iUtil));
        if (s_instance == null) {
            Debug.LogError("an instance of " + "is need in the scene, but ther is none.");
        }

        if (RunInBackGround == true)
        {
            Application.runInBackground = true;
        }
    }
    void OnApplicationQuit() {
        s_instance = null;
    }

    public Vector2 GetMousePosition() {
        return m_vMousePos;
    }

    public void UpdateMousePosition() {
        // Maps screen pixels to the virtual area and flips y, since Input.mousePosition starts
        // bottom-left. A 1600x960 screen with the mouse at (800,240) gives (400,360).
        Vector2 rate = new Vector2(MAX_SCREENSIZE.x / Screen.width, MAX_SCREENSIZE.y / Screen.height);

        m_vMousePos = new Vector2(Input.mousePosition.x * rate.x, (Screen.height - Input.mousePosition.y) * rate.y);
    }
    public Rect GetCenterScreen(float w, float h) {
        // Centred in the virtual area: 200x100 gives (300,190,200,100) on 800x480.
        return new Rect(MAX_SCREENSIZE.x * 0.5f - w * 0.5f, MAX_SCREENSIZE.y * 0.5f - h * 0.5f, w, h);
    }
    public void SetChangeScreen() {
        int width = Screen.width;
        int height = Screen.height;
        // SCREENRATE starts at zero and the stored size at 0, so the first call always computes
        // it. A 1600x960 screen gives (2,2), the inverse of the mouse rate.
        if (CurScreen_width != width ||
            CurScreen_height != height) {
            CurScreen_width = width;
            CurScreen_height = height;
            SCREENRATE = new Vector2(width / MAX_SCREENSIZE.x, height / MAX_SCREENSIZE.y);
            Debug.Log("ChangeScreenSize :" + width + " X " + height);
        }
        // Scales the GUI matrix about the top-left corner, affecting GUI calls made after it.
        if( SCREENRATE.x != 1.0f || SCREENRATE.y != 1.0f )
            GUIUtility.ScaleAroundPivot(SCREENRATE, Vector2.zero);
    }
    public static Color Convert_Color(int r, int g, int b) {
        // (255,128,0) gives about (1, 0.502, 0) with alpha 1.
        return new Color((float)r / 255, (float)g / 255, (float)b / 255, 1.0f);
    }
    /// <summary>
    /// Waits in real time, which the scale it sets does not slow, then restores timeScale to 1
    /// rather than to its earlier value.
    /// </summary>
    public IEnumerator TimeEventPause(float ScaleFactor, float ResumeTime) {
        Time.timeScale = 1.0f;
        Time.timeScale = ScaleFactor;

        float StartTime = Time.realtimeSinceStartup;
        while (true) {
            if (Time.realtimeSinceStartup >= StartTime + ResumeTime) {
                Time.timeScale = 1.0f;
                yield break;
            }

            yield return null;
        }
    }
    /// <summary>
    /// Seconds since the start of year 1 in local time, rounded by Convert.ToInt64; LoadXML uses it
    /// to vary request URLs.
    /// </summary>
    public static long GetClientTime() {

        DateTime nowTime = DateTime.Now;                                                    // 現在時間を取得            
        TimeSpan span = new TimeSpan(nowTime.Ticks);
        return Convert.ToInt64(span.TotalSeconds);
    }

    public static Vector3 AddPosX(Vector3 pos, float x){
        return new Vector3(pos.x + x, pos.y, pos.z);
    }
    public static Vector3 AddPosY(Vector3 pos, float y){
        return new Vector3(pos.x , pos.y + y, pos.z);
    }
    public static Vector3 AddPosZ(Vector3 pos, float z){
        return new Vector3(pos.x, pos.y, pos.z + z);
    }
    public static void SetX(ref Transform transform, float x){
        Vector3 pos = new Vector3 (x, transform.position.y, transform.position.z);
        transform.position = pos;
    }
    public static void SetY(ref Transform transform, float y){
        Vector3 pos = new Vector3 (transform.position.x, y , transform.position.z);
        transform.position = pos;
    }
    public static void SetZ(ref Transform transform, float z){
        Vector3 pos = new Vector3 (transform.position.x, transform.position.y, z);
        transform.position = pos;
    }

    public static T GetSafeComponent<T> (GameObject obj) where T : MonoBehaviour {
        T comp = obj.GetComponent<T>();
        if ( comp == null )  {
            Debug.LogError("Expected to find component of type " + typeof(T) + " but found none", obj);
        }
        
        return comp;
    }
    public static GameObject FindInChildren(GameObject go, string name) {
        // Searches inactive objects too and includes go itself, returning the first match.
        foreach(Transform t in go.GetComponentsInChildren<Transform>(true)) {
            if (t.gameObject.name == name) return t.gameObject;
        }
        return null;
    }
    internal static void SetActiveChildrens( GameObject go, bool bActive ){
        // go itself is in the list, so it is toggled along with every descendant.
        foreach(Transform t in go.GetComponentsInChildren<Transform>(true)) {
            t.gameObject.SetActive( bActive );
        }
    }
    
    internal static void SetActive( GameObject obj, bool state ) {
        obj.SetActive( state );
    }
    
    internal static bool GetActive( GameObject obj ) {
        // activeInHierarchy is false under an inactive parent even after SetActive(true) on obj.
        return obj.activeInHierarchy;
    }

}
