using UnityEngine;

public class UFOCtrl : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
		// MoveFrom starts the saucer at this world position and springs it back to where it was
		// placed, over 15 seconds.
		iTween.MoveFrom (gameObject, iTween.Hash(
			"position", new Vector3(10f, -3.4f, 9f)
			, "islocal", false
			, "time", 15f
			, "delay", 0f
			, "easetype", iTween.EaseType.spring
			)
		);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
