/*
 * On the reward screen a click logs the object name, and the Restart and MainMenu buttons load the
 * play scene or the main menu scene.
 */
using UnityEngine;

public class UIEventReward : GUIEventManager {
	public override void OnClick(GameObject gui){
		Debug.LogError(gui.name);
		if(gui.name.Equals("Image Button(Restart)")){
			iSceneMaster.Instance.ChangeScene ("scene_play", null);
		}
		else if(gui.name.Equals("Image Button(MainMenu)")){
			iSceneMaster.Instance.ChangeScene ("scene_mainmenu", null);
		}
	}
}
