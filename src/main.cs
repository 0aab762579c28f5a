/*
 * At start this asks the scene manager to load the intro scene.
 */
using UnityEngine;

public class main : MonoBehaviour {

	void Start () {
		iSceneMaster.Instance.ChangeScene ("scene_intro", null);
	}
}
