/*
 * Destroys its object Life seconds (2 by default) after Start.
 */
using UnityEngine;

public class DeadParticle : MonoBehaviour
{
	
	private float mTime;
	public float Life = 2;

	private void Start()
	{
		mTime = Time.time;
	}

	private void Update()
	{
		if(Time.time - mTime > Life)
			Destroy(gameObject);
	}
}
