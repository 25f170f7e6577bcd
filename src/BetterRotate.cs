using UnityEngine;

public class BetterRotate : MonoBehaviour {
	// Degrees a second about the local axes.
	public Vector3 Torque = new Vector3();

	void Update()
	{
		transform.Rotate(Torque * Time.deltaTime);
	}
}
