/*
 * Creates copies of npc as children on a countdown, paced by MainCharCtrl's state, until
 * MaxSpwanCount is reached.
 */
using UnityEngine;

public class SpwanCtrl : iGoSingleTone<SpwanCtrl> 
{
	public GameObject npc;
	public static int MaxSpwanCount = 0;

	private int CurSpwanCount;
	private float CurSpwanTimer = 5;
	private float StartSpwanTimer;

	private MainCharCtrl.ACT_STATE old_actionstate = MainCharCtrl.ACT_STATE.None;

	// Use this for initialization
	public void Reset()
	{
		CurSpwanCount = 0;
	}
	void Update () 
	{
		CurSpwanTimer -= Time.deltaTime;

		if(CurSpwanTimer < 0)
		{
			CurSpwanCount++;
			// The count rises before this check, so a limit of 30 gives 29 spawns. After that the
			// timer is not restarted and this return also skips the state check below.
			if(CurSpwanCount >= MaxSpwanCount)
				return;
			CurSpwanTimer = StartSpwanTimer;
			// 게임 오브젝트를 만드는 코드
			GameObject othObject = Instantiate(npc) as GameObject;
			othObject.transform.parent = transform;
		}

		// Each state change restarts the countdown, shorter for faster states: run01 30 s down to
		// dash 0.2 s.
		if(old_actionstate != MainCharCtrl.Instance.cur_actionstate)
		{
			old_actionstate = MainCharCtrl.Instance.cur_actionstate;
			if(old_actionstate == MainCharCtrl.ACT_STATE.run01)
			{
				CurSpwanTimer = StartSpwanTimer = 30;
			}
			if(old_actionstate == MainCharCtrl.ACT_STATE.run02)
			{
				CurSpwanTimer = StartSpwanTimer = 20;
			}
			if(old_actionstate == MainCharCtrl.ACT_STATE.run03)
			{
				CurSpwanTimer = StartSpwanTimer = 10;
			}
			if(old_actionstate == MainCharCtrl.ACT_STATE.run04)
			{
				CurSpwanTimer = StartSpwanTimer = 5;
			}
			else if(old_actionstate == MainCharCtrl.ACT_STATE.dash)
			{
				CurSpwanTimer = StartSpwanTimer = 0.2f;
			}
		}
	}
}
