/*
 * Pushes a Player-tagged rigidbody entering this trigger along the parent's up axis, optionally
 * damping its velocity first.
 */
using UnityEngine;

public class ForceThrower : MonoBehaviour {
	public float Force;
	public bool Stopper;
	public float StopForce = 0.1f;
	
	void OnTriggerEnter (Collider other)
	{
		if (other.tag.Equals("Player"))
		{
			if (Stopper)
				other.attachedRigidbody.velocity*=StopForce;
			other.attachedRigidbody.AddForce(transform.parent.up*Force);
		}
	}
}
