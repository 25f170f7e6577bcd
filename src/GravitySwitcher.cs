using UnityEngine;

public class GravitySwitcher : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnTriggerEnter(Collider coll)
	{
		if (coll.tag.Equals("Player"))
		{
			Physics.gravity=-transform.up*9.8f;
		}
	}
}
