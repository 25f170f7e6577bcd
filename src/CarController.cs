/*
 * Syncs a car over the network as a colon-separated text record. GetCarUpdate writes velocity,
 * position, Euler angles and angular velocity (three values each), then the two input axes and an
 * update counter, 15 fields in that order. UpdateCar parses the same layout and applies it to the
 * Rigidbody and to the Car's InputAxis. The same lastUpdate counter is bumped when sending and
 * compared when receiving.
 */
using UnityEngine;

public class CarController : MonoBehaviour {
	public Car mCar;
	
	private Rigidbody mRigidbody;

	public int lastUpdate;
	private Vector3 Vel = new Vector3();
	private Vector3 Pos = new Vector3();
	private Vector3 Dir = new Vector3();
	private Vector3 AngularVelocity = new Vector3();
	private Vector2 InputAxis = new Vector2();

	private void Start()
	{
		mCar = GetComponent<Car>();
		mRigidbody = GetComponent<Rigidbody>();
	}

	public void UpdateCar(string Data)
	{
		if(string.IsNullOrEmpty(Data))
			return;
		string[] strSplit = Data.Split(':');
		// Fewer than 15 fields, or any unreadable, NaN or infinite value, drops the whole record
		// before anything changes; extra fields are ignored.
		if(strSplit.Length < 15)
			return;
		float[] values = new float[14];
		for(int i = 0; i < values.Length; i++)
		{
			if(!TryReadFloat(strSplit[i], out values[i]))
				return;
		}
		int incID;
		if(!int.TryParse(strSplit[14], out incID))
			return;

		Vel.x = values[0];
		Vel.y = values[1];
		Vel.z = values[2];

		Pos.x = values[3];
		Pos.y = values[4];
		Pos.z = values[5];

		Dir.x = values[6];
		Dir.y = values[7];
		Dir.z = values[8];

		AngularVelocity.x = values[9];
		AngularVelocity.y = values[10];
		AngularVelocity.z = values[11];

		InputAxis.x = values[12];
		InputAxis.y = values[13];

		// Drops older records unless the gap is 1000 or more, which is treated as the counter
		// wrapping: with last 19990, incoming 5 is accepted and incoming 19980 is dropped.
		if(incID < lastUpdate && lastUpdate - incID < 1000)
			return;
		lastUpdate = incID;

		// Records that arrive before Start are discarded but still advance lastUpdate.
		if(mRigidbody == null)
			return;
		mRigidbody.velocity = Vel;
		transform.position = Pos;
		transform.eulerAngles = Dir;
		mRigidbody.angularVelocity = AngularVelocity;

		mCar.InputAxis = InputAxis;
	}

	private static bool TryReadFloat(string s, out float value)
	{
		if(!float.TryParse(s, out value))
			return false;
		return !float.IsNaN(value) && !float.IsInfinity(value);
	}

	public string GetCarUpdate()
	{
		// Goes up by one per call and wraps from 20000 to 0, so sent values stay within 0..20000.
		lastUpdate++;
		if(lastUpdate > 20000)
			lastUpdate = 0;
		// Without a Rigidbody an empty string is sent, which UpdateCar ignores.
		if(mRigidbody)
			return mRigidbody.velocity.x + ":" + mRigidbody.velocity.y + ":" + mRigidbody.velocity.z + ":" +
				transform.position.x + ":" + transform.position.y + ":" + transform.position.z + ":" + 
				transform.eulerAngles.x + ":" + transform.eulerAngles.y + ":" + transform.eulerAngles.z + ":" + 
				mRigidbody.angularVelocity.x + ":" + mRigidbody.angularVelocity.y + ":" + mRigidbody.angularVelocity.z + ":" + 
				mCar.InputAxis.x + ":" + mCar.InputAxis.y + ":" + lastUpdate;
		else
			return string.Empty;

	}


}
