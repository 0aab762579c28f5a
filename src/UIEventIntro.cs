/*
 * Switches to the main menu scene while the left mouse button is held.
 */
using UnityEngine;

public class UIEventIntro : GUIEventManager {
	void Update(){
		if( Input.GetMouseButton(0)){
			iSceneMaster.Instance.ChangeScene ("scene_mainmenu", null);
		}
	}
}
