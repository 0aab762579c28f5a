/*
 * Draws two large buttons that each initialise a top-positioned banner for one ad network and then
 * toggle it, and quits the application when Escape is pressed.
 */
using UnityEngine;

public class BannerADExample : MonoBehaviour
{
	private string admob_key = "YOUR_ADMOB_ID";
	private string adam_key = "YOUR_ADAM_ID";
    void Update()
    {

        if (Input.GetKeyDown(KeyCode.Escape))//输入esc关闭
            Application.Quit();
    }

    void OnGUI()
    {
        if (GUILayout.Button("Toggle Adam:", GUILayout.Height(120), GUILayout.Width(150)))
        {

			// Init runs again on every press, always immediately before the matching toggle.
			BannerADPlugin.InitAdam(adam_key, BannerADPlugin.VIEW.TOP);
            BannerADPlugin.ToggleActiveAdam();

        }
        if (GUILayout.Button("Toggle AdMob:", GUILayout.Height(120), GUILayout.Width(150)))
        {

			 
			BannerADPlugin.InitAdMob(admob_key, BannerADPlugin.VIEW.TOP);
			BannerADPlugin.ToggleActiveAdMob();
        }
    }
}
