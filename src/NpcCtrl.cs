/*
 * Moves an NPC along x each frame by subtracting the stage scroll speed times a per-state factor:
 * 2 normally, 40 once dying and minus 80 for StartEvent NPCs, which move the opposite way. When
 * the main character collides with it, the NPC is marked dying, curRnak drops, and it plays the
 * "end" animation, a hit effect and a sound. StartEvent NPCs ignore collisions and are destroyed
 * after ten seconds rather than when they pass x = -25.
 */
using UnityEngine;

public class NpcCtrl : MonoBehaviour 
{
	tk2dSpriteAnimator _animation;
	bool IsDie;

	public GameObject fxHit; 
	
	float speed = 1f; //地表初速度
	
	void Awake () 
	{
		_animation = gameObject.GetComponentInChildren<tk2dSpriteAnimator>();
		if(_animation == null)
		{
			Debug.LogError("Not Find tk2dAnimatedSprite");
			Debug.Break();
		}
	}
	
	public bool StartEvent;
	
	void Start()
	{
		if(StartEvent)
		{
			Destroy(gameObject,10);
		}
	}

	void Update () 
	{
		if(StageCtrl.Instance == null)
			return;
		

		if(MainCharCtrl.Instance.IsEndGame)
		{
			Destroy(gameObject);
			return;
		}

		
		if(StartEvent)
		{
			// For example, a scroll speed of 1 at a deltaTime of 0.02 gives -1.6, so x grows by
			// 1.6 that frame.
			speed = -(StageCtrl.Instance.GetScrollSpeed() * Time.deltaTime * 80);
		}
		else if(IsDie)
		{
			 speed = StageCtrl.Instance.GetScrollSpeed() * Time.deltaTime * 40;
		}
		else
		{
			speed = StageCtrl.Instance.GetScrollSpeed() * Time.deltaTime * 2;
		}
		
		float x = transform.position.x - speed;
		transform.position = new Vector3(x,transform.position.y,transform.position.z);
		

		if(!StartEvent)
		{
			if(transform.position.x < -25)
			{
				Destroy(gameObject);
			}
		}
	}
	
	void OnCollisionEnter(Collision collision)
	{
		if(StartEvent)
			return;
		
		
		if(collision.collider.name.Contains("MainCharCtrl"))
		{
			if( MainCharCtrl.Instance.IsEndGame)
				return;

			// Only decremented while positive, so this path never takes curRnak below zero.
			if(MainCharCtrl.Instance.curRnak > 0)
			{
				MainCharCtrl.Instance.curRnak--;
			}
			
			IsDie = true;
			
			_animation.Play("end");
			
			if(fxHit != null)
			{
				GameObject goFXEFF = Instantiate(fxHit) as GameObject;
				
				goFXEFF.transform.position = new Vector3(transform.position.x- 3,transform.position.y - 3,transform.position.z - 1);
				
				Destroy(goFXEFF,1f);
			}
			
			
			if(AudioToolkitEx.Instance !=null)
			{
				AudioToolkitEx.Instance.Play("hit");
			}
			
		}
	}
	
	
	
}
