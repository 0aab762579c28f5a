/*
 * Runs the play-screen HUD. Game code pushes rank, distance, elapsed time and progress into the
 * assigned labels and slider, and button events start dash mode or reset the main character.
 */
using UnityEngine;
using System.Collections;
using System;

public class GUIEventHUD : GUIEventManagerSingleTone<GUIEventHUD> {

	public UISlider slider;	
	public UILabel label_CurDistance;
	public UILabel label_CurRand;
	public UILabel label_CurGameTimer;

	/// <summary>
	/// A missing inspector reference logs an error and pauses the editor, so a setup gap shows up
	/// before a setter dereferences it.
	/// </summary>
	void Start(){
		if(label_CurRand == null){
			Debug.LogError("Not Define label_CurRand");
			Debug.Break();
		}
		if( label_CurDistance == null ){
			Debug.LogError("Not Define label_CurDistance");
			Debug.Break();
		}
		if( label_CurGameTimer == null){
			Debug.LogError("Not Define label_CurGameTimer");
			Debug.Break();
		}
		if( slider == null){
			Debug.LogError("Not Define slider");
			Debug.Break();
		}
	}
	
	public void SetRank(int n){
		label_CurRand.text = n.ToString ();
	}
	
	public void SetDistance(int n){
		label_CurDistance.text = n.ToString ();
	}
	
	public void SetGameTimer(float time )
	{
		label_CurGameTimer.text = FormatTimer(time);
	}
	
	/// <summary>
	/// The input is a percentage, so 50 becomes a slider value of 0.5.
	/// </summary>
	public void SetProgress( float value ){
		slider.value = value * 0.01f;
	}

	string FormatTimer(double fTime) {		
		TimeSpan elapsed	= TimeSpan.FromSeconds(fTime);
		// Only arguments 1 and 2, the minutes and seconds, are formatted, so 75.4 seconds shows as
		// 1:15.
		string strBuild 	= string.Format("{1:D1}:{2:D2}", elapsed.Hours, elapsed.Minutes, elapsed.Seconds, elapsed.Milliseconds);
		
		return strBuild;
	}
	
	public override void OnPress(GameObject gui){
		if(gui.name.Equals("Image Button(Dash)")){
			MainCharCtrl.Instance.StartCoroutine(MainCharCtrl.Instance.DoDashMode());
			// The cooldown runs on the HUD rather than on the button, because a coroutine stops
			// when its own object is deactivated.
			StartCoroutine(OffDash(gui));
		}
	}
	
	IEnumerator OffDash(GameObject go){
		if (go.activeSelf == false){
			yield break;
		}
		go.SetActive(false);
		yield return new WaitForSeconds(10f);
		go.SetActive(true);
	}
	
	public override void OnClick(GameObject gui){
		Debug.LogError(gui.name);
		if(gui.name.Equals("Image Button(Revival)")){
			MainCharCtrl.Instance.Reset(true);
		}
		if( gui.name.Equals("Image Button(Win)")){
			MainCharCtrl.Instance.Reset(false);
		}
	}
}
