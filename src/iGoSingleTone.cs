using UnityEngine;

/// <summary>
/// The singleton base the game's controllers share: the first object found keeps the instance, a
/// second copy destroys its own GameObject.
/// </summary>
public class iGoSingleTone<T> : MonoBehaviour where T : iGoSingleTone<T>
{
	static T s_instance = null;
	public static T Instance { get { return s_instance; } }

	void Awake()
	{
		if(null!=s_instance && Instance!=this)
		{
			Destroy(this.gameObject);
			return;
		}

		s_instance = (T)FindObjectOfType(typeof(T));
		if(null==s_instance)
		{
			Debug.LogError("an instance of " + typeof(T).Name + " is need in the scene, but ther is none.");
		}
	}

	void OnApplicationQuit()
	{
		s_instance = null;
	}
}
