/*
 * Destroys its object once it falls below y 0.
 */
using UnityEngine;

public class DeadBall : MonoBehaviour
{

	private void Update()
	{
		if(transform.position.y < 0)
			Destroy(gameObject);
	}
}
