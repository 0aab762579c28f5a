/*
 * Each frame this shifts the main texture offset along one axis by scrollSpeed units per second.
 * While the global map-scroll pause flag is set, the offset is held where it stopped.
 */
using UnityEngine;


public class UVScrolling : MonoBehaviour 
{
	public bool isVertical;
	public float scrollSpeed;
	float offset;
	public void Update() 
	{ 
		if(GlobalUserDefine.IsPauseMapScroll == true ) return;

		if( renderer.material != null && scrollSpeed != 0f){
			offset += Time.deltaTime * -scrollSpeed;
			if(isVertical){
				renderer.material.mainTextureOffset = new Vector2(0,offset); 
			}else{
				renderer.material.mainTextureOffset = new Vector2(offset,0); 
			}
		}
    }
}
