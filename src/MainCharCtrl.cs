/*
 * Drives the runner character: each click raises a 0–100 gauge (CurHP) that otherwise decays, and
 * bands of that gauge pick a run state. When the state changes, DoAnimation switches the smoke and
 * water effects, plays the matching clip and sets StageCtrl's scroll speed. DoDistance reads that
 * speed back to add up distance. Each frame Update runs input, distance and a 150-second countdown
 * until the game ends by timeout or by reaching rank 1. SpwanCtrl reads cur_actionstate to pace
 * its spawns.
 */
using UnityEngine;
using System.Collections;

public class MainCharCtrl : iGoSingleTone<MainCharCtrl> 
{
	/// <summary>
	/// The integer values feed the scroll speed in DoAnimation and the names are used as animation
	/// clip names, so dash = 10 and end = 20 give far higher speeds than the run states.
	/// </summary>
	public enum ACT_STATE
	{
		None = -1,
		run01,
		run02,
		run03,
		run04,
		dash = 10,
		end = 20,

	};
	
	private bool IsSlowRun = false;
	public  bool IsEndGame = false;
	public GameObject UIRevivalButton;
	public GameObject UIWinButton;
	public float CharacterRunSpeed = 0.2f;
	public float CharacterAirFriction = 14f;
	public bool DebugAirFrictionOFF = false;

	public ACT_STATE cur_actionstate = ACT_STATE.None;
	/// <summary>
	/// Reset sets this to None so the next DoAnimation treats run01 as a change and reapplies its
	/// effects and speed.
	/// </summary>
	private ACT_STATE old_actionstate = ACT_STATE.None;
	private tk2dSpriteAnimator _animation = null;

	SaveUserData user = null;
	private float CurHP = 0;
	private float fGameTimer;
	public int curRnak;

	private string admob_key = "YOUR_ADMOB_PUBLISHER_ID";

	// Use this for initialization
	public void Reset(bool IsResume)
	{
		// Stopping coroutines first keeps a pending DoDashMode from switching the state back to
		// run04 after the reset.
		StopAllCoroutines();
		UIRevivalButton.SetActive(false);
		UIWinButton.SetActive(false);
        IsEndGame = false;
		IsSlowRun = false;
		GlobalUserDefine.IsPauseMapScroll = false;
		DebugAirFrictionOFF= false;
		old_actionstate = ACT_STATE.None;
		cur_actionstate = ACT_STATE.run01;
		CurHP = 0;
		if(AudioToolkitEx.Instance != null)
		{
			AudioToolkitEx.Instance.StopAll();
			AudioToolkitEx.Instance.Play("BGM001");
		}
		fGameTimer = 150f; // 2분30초
		GUIEventHUD.Instance.SetGameTimer(fGameTimer);
		SetFXSmoke(-1);
		SetFXWater(-1);
		
		// Only a fresh start loads the user and zeroes the distance; Reset(true) reuses the user
		// loaded earlier, so Start's Reset(false) must run first.
		if(!IsResume)
		{
			user = SaveUserTable.GetUser();
			user.ToCurDistance = 0;
			SpwanCtrl.Instance.Reset();
			// The static count grows by 30 on each fresh start (0 becomes 30 on the first), while
			// a resume sets it to 30.
			SpwanCtrl.MaxSpwanCount += 30;
			GUIEventHUD.Instance.SetRank(curRnak);
		}
		else
		{
			SpwanCtrl.Instance.Reset();
			SpwanCtrl.MaxSpwanCount = 30;
		}
		curRnak = SpwanCtrl.MaxSpwanCount;
		GUIEventHUD.Instance.SetDistance((int)user.ToCurDistance);
		GUIEventHUD.Instance.SetProgress(CurHP);
	}
	public GameObject[] fxSmokes;
	/// <summary>
	/// Index -1, or any out-of-range index, leaves every smoke effect off; otherwise only that one
	/// is active.
	/// </summary>
	private void SetFXSmoke(int index)
	{
		foreach(var it in fxSmokes)
			it.SetActive(false);
		for(int i = 0; i < fxSmokes.Length; ++i)
		{
			if(index == i)
				fxSmokes[i].SetActive(true);
			else
				fxSmokes[i].SetActive(false);
		}

	}
	public GameObject[] fxWater;
	private void SetFXWater(int index)
	{
		foreach(var it in fxWater)
			it.SetActive(false);
		for(int i = 0; i < fxWater.Length; ++i)
		{
			if(index == i)
				fxWater[i].SetActive(true);
			else
				fxWater[i].SetActive(false);
		}
	}

	void Start () 
	{
		BannerADPlugin.InitAdMob(admob_key, BannerADPlugin.VIEW.BOTTOM);
		_animation = gameObject.GetComponentInChildren<tk2dSpriteAnimator>();
		if(_animation == null)
		{
			Debug.LogError("Not Find tk2dAnimatedSprite");
			// With no animator found, this logs the problem and pauses the editor.
			Debug.Break();
		}
		Reset(false);
	}

	private void DoAnimation()
	{
		if(cur_actionstate == ACT_STATE.None)
			return;
		if(old_actionstate != cur_actionstate)
		{
			old_actionstate = cur_actionstate;
			if(cur_actionstate == ACT_STATE.None)
				return;
			if(cur_actionstate == ACT_STATE.dash)
			{
				SetFXWater(-1);
				SetFXSmoke(3);
			}
			else if(cur_actionstate == ACT_STATE.run01)
			{
				SetFXWater(-1);
				SetFXSmoke(-1);
			}
			else if(cur_actionstate == ACT_STATE.run02)
			{
				SetFXWater(-1);
				SetFXSmoke(0);
			}
			else if(cur_actionstate == ACT_STATE.run03)
			{
				SetFXWater(0);
				SetFXSmoke(1);
			}
			else if(cur_actionstate == ACT_STATE.run04)
			{
				SetFXWater(1);
				SetFXSmoke(2);
			}
			else
			{
				SetFXWater(-1);
				SetFXSmoke(-1);
			}

			_animation.Play(cur_actionstate.ToString());

			// Example: run01 (0) gives 0.2, run04 (3) gives 1.4, dash (10) gives (4 + 0.2) × 2 =
			// 8.4.
			int index = (int)cur_actionstate;
			float speed = index*0.4f + CharacterRunSpeed;

			if(cur_actionstate == ACT_STATE.dash)
				speed *= 2;

			StageCtrl.Instance.SetScrollSpeed(speed);
		}
	}

	void Update () 
	{
		if( Input.GetKeyDown(KeyCode.Escape) == true )
		{
			Application.Quit();
		}
		GUIEventHUD.Instance.SetProgress(CurHP);

		DebugInput();
		if( Input.GetKeyDown(KeyCode.Escape) == true )
		{
			Debug.LogError("Quit");
			Application.Quit();
		}

		if( Input.GetKeyDown(KeyCode.Alpha1) == true )
		{
			StartCoroutine(DoDashMode());
		}
		// DoAnimation runs before the end check, so the end state still gets its clip and speed.
		DoAnimation();
		if(IsEndGame == true)
		{
			GlobalUserDefine.IsPauseMapScroll = true;
			return;
		}

		if(IsSlowRun == true)
			return;

        DoInput();
		DoDistance();
		fGameTimer -= Time.deltaTime;
		// Time running out clamps the timer to zero and ends the game.
		if(fGameTimer <= 0f)
		{
			fGameTimer = 0f;
			EventEndGame();
		}
		if(curRnak == 1)
		{
			StartCoroutine(Winner());
		}
		// 게임 시간 표시
		GUIEventHUD.Instance.SetGameTimer(fGameTimer);
	}

	private void EventEndGame()
	{
		// This guard keeps the save and the revival button from being repeated.
		if(IsEndGame == true)
			return;

		if(SaveUserTable.Instance)
			SaveUserTable.Instance.SaveData(user);

		cur_actionstate = ACT_STATE.end;

		// Stopping coroutines here keeps a running dash from replacing the end state with run04.
		StopAllCoroutines();
		StartCoroutine(DoReviver());
	}

	private IEnumerator DoReviver()
	{
		IsEndGame = true;
		UIRevivalButton.SetActive(true);
		yield return new WaitForSeconds(3f);
	}

	private IEnumerator Winner()
	{
		IsEndGame = true;
		UIWinButton.SetActive(true);
		yield return new WaitForSeconds(2f);
	}


	private void DoDistance()
	{
		GUIEventHUD.Instance.SetRank(curRnak);
		float ToScrollSpeed = 0;
		if(cur_actionstate == ACT_STATE.None)
			return;
		// Example: in run01 the speed is 0.2, so distance grows by 2 units per second.
		ToScrollSpeed = StageCtrl.Instance.GetScrollSpeed() * 10;
		user.ToCurDistance += ToScrollSpeed * Time.deltaTime;
		GUIEventHUD.Instance.SetDistance((int)user.ToCurDistance);
	}

	/// <summary>
	/// A dash that is already running is left alone. Otherwise the gauge fills to 100 and the dash
	/// lasts 3 seconds, then the state drops to run04. DoInput is skipped during the dash, so the
	/// gauge does not decay.
	/// </summary>
	public IEnumerator DoDashMode()
	{
		if(cur_actionstate == ACT_STATE.dash)
		{
			yield break;
		}
		CurHP = 100;
		cur_actionstate = ACT_STATE.dash;
		yield return new WaitForSeconds(3f);
		cur_actionstate = ACT_STATE.run04;
	}

	private void DoInput()
	{
		if(cur_actionstate == ACT_STATE.dash)
			return;

		if( Input.GetMouseButtonDown(0) )
		{
			if(AudioToolkitEx.Instance != null)
				AudioToolkitEx.Instance.Play("click");
			// A click and decay never happen in the same frame, so each click adds exactly 3.
			CurHP += 3;
		}
		else
		{
			if(DebugAirFrictionOFF == false)
			    CurHP -= Time.deltaTime * CharacterAirFriction;
		}

		if(CurHP < 0)
			CurHP = 0;
		else if(CurHP > 100)
			CurHP = 100;


		if(CurHP < 20)
		{
			cur_actionstate = ACT_STATE.run01;
		}
		else if(CurHP < 50)
		{
			cur_actionstate = ACT_STATE.run02;
		}
		else if(CurHP < 90)
		{
			cur_actionstate = ACT_STATE.run03;
		}
		else if(CurHP < 100)
		{
			// A gauge at exactly 100 matches no band and keeps the current state.
			cur_actionstate = ACT_STATE.run04;
		}
	}
	private void DebugInput()
	{
	}
}
