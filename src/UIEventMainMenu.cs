/*
 * Main menu handler: clicking the start button loads the play scene, and pressing Escape quits.
 */
using UnityEngine;
using System;


public class UIEventMainMenu : GUIEventManager
{
	public UIEventMainMenu()
	{ 
	}

	override public void OnClick( GameObject gui )
	{
			Debug.LogError( gui.name );
			// The clicked object's name must match this string exactly, including the part in
			// parentheses.
			if( gui.name.Equals("Image Button(Start)") )
			{
				iSceneMaster.Instance.ChangeScene("scene_play",null);
			}
	}

	void Update()
	{
		if ( Input.GetKeyDown(KeyCode.Escape) )
		{
		    Application.Quit();
		}
	}
}
