/*
 * Wraps UVScrolling's scrollSpeed, storing it negated so callers pass and read positive speeds.
 */
using UnityEngine;

public class StageCtrl : iGoSingleTone<StageCtrl> 
{
	public UVScrolling scritpScroll;

	// Use this for initialization
	void Start () 
	{
		if(scritpScroll == null)
		{
			Debug.LogError("Not Define scritpScroll");
			Debug.Break();
		}
	}
	public void SetScrollSpeed(float fSpeed)
	{
		scritpScroll.scrollSpeed = -fSpeed;
	}
	public float GetScrollSpeed()
	{
		return -scritpScroll.scrollSpeed;
	}
}
