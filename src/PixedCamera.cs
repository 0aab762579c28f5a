/*
 * Sets the attached camera's viewport once at start so it keeps the width:height aspect, centred
 * with bars on the spare sides.
 */
using UnityEngine;

public class PixedCamera : MonoBehaviour {

    public float width = 16;
    public float height = 9;

	void Start () 
    {


        float target_aspect = width / height;
        float window_aspect = (float)Screen.width / (float)Screen.height;
		// A 4:3 window against 16:9 gives a scale of 0.75, so the viewport is full width and 0.75
		// high with y = 0.125. A wider window narrows the viewport instead.
		float scale = window_aspect / target_aspect;
        var camera = GetComponent<Camera>();
        
        if (scale < 1.0f)
        {
            Rect rect = camera.rect;
            
			rect.width = 1;
            rect.height = scale;
            rect.x = 0;
            rect.y = (1.0f - scale) / 2.0f;
           
            camera.rect = rect;
        }
        else
        {
            float scaleheight = 1.0f / scale;

            Rect rect = camera.rect;
            
            rect.width = scaleheight;
			rect.height = 1f;
            rect.x = (1.0f - scaleheight) / 2.0f;
            rect.y = 0;

            camera.rect = rect;
        }

	}

}
