/*
 * A chase camera that trails and orbits a Car target through two helper objects: R1 sits
 * MaxMaxDistance from the target along the follow direction, and R2 sits above R1 by a smoothed up
 * offset and does the aiming. Retarget creates the helpers and caches the Car before following
 * begins. Update then chooses a trailing behaviour from carStatus() each frame and copies R2's
 * pose onto the camera. Drag lets input orbit R1 around the target, pausing automatic following
 * until 1.5 seconds after the last drag.
 */
using UnityEngine;


public class Follow : MonoBehaviour {
	
	public Transform Target;

	public float OffsetY;

	public float OffsetZ;

	public float Speed;
	public float MaxMaxDistance=5;

	public float LerpAngle;
	public GameObject R1;
	public GameObject R2;
	private Car mCar;
	
	/// <summary>
	/// Offset from R1 to R2, eased toward Target.up*OffsetY so the camera height follows the
	/// target's tilt gradually.
	/// </summary>
	private Vector3 oldUp;
	
	private Vector3 rotation=new Vector3();
	
	private Vector3 Direction=new Vector3();
	
	/// <summary>
	/// Time of the last drag or of the last frame with status 0, 1 or -1; status 2 and drag release
	/// both wait until it is over 1.5 seconds old.
	/// </summary>
	float lastTwo;
	
	/// <summary>
	/// Set by Drag and cleared by Update; while true, R1's direction from the target is left as the
	/// drag placed it.
	/// </summary>
	bool Dragged;
	
	// Use this for initialization
	void Start () {
	
	}
	
	public void Retarget(Transform Car)
	{
		// The helpers are created only once, at the camera's position; later calls reuse them.
		if (R1==null)
		{
			R1=new GameObject("R1");
			R2=new GameObject("R2");
			R1.transform.position=R2.transform.position=transform.position;
		}
		Target=Car;
		mCar =Target.GetComponent<Car>();
		CenterCamera();
		if (mCar.isBike)
		{
			
			MaxMaxDistance=1.5f;
			OffsetY=0.7f;
		}
		else
		{
			MaxMaxDistance=2f;
			OffsetY=0.8f;
		}
	}
	
	public void CenterCamera()
	{
		// With MaxMaxDistance 2, R1 lands 2 units opposite Target.forward, and R2 OffsetY above it
		// along the target's up.
		R1.transform.position=Target.position+(-Target.forward)*MaxMaxDistance;
		R2.transform.position=R1.transform.position+Target.up*OffsetY;
		transform.position=R2.transform.position;
		R2.transform.LookAt(Target);
		transform.rotation=R2.transform.rotation;
	}
	
	/// <summary>
	/// The direction is scaled by MaxMaxDistance, so a non-unit vector changes the distance as
	/// well.
	/// </summary>
	public void CenterCamera(Vector3 Direction)
	{
		R1.transform.position=Target.position+(Direction)*MaxMaxDistance;
		R2.transform.position=R1.transform.position+Target.up*OffsetY;
		transform.position=R2.transform.position;
		R2.transform.LookAt(Target);
		transform.rotation=R2.transform.rotation;
	}
	
	// Update is called once per frame
	void Update () {
		if (!Target)
			return;
		// Pulls R1 back onto the sphere of radius MaxMaxDistance around the target, keeping its
		// direction, so a moving target drags the camera along.
		R1.transform.position=Target.position+(R1.transform.position-Target.position).normalized*MaxMaxDistance;
		int Status=mCar.carStatus();
		
		Quaternion rot=Quaternion.identity;
		
		if (Status==1&&!Dragged)
		{
			lastTwo=Time.time;
			oldUp=Vector3.Lerp(oldUp,Target.up*OffsetY,Speed*Time.deltaTime);
			R1.transform.forward=(Target.position-R1.transform.position).normalized;
			R2.transform.position=R1.transform.position+oldUp;
			rot=Quaternion.LookRotation(Target.position-R2.transform.position);
		}
		else if (Status==-1&&!Dragged)
		{
			lastTwo=Time.time;
			oldUp=Vector3.Lerp(oldUp,Target.up*OffsetY,Speed*Time.deltaTime);
			R2.transform.position=R1.transform.position+oldUp;
			rot=Quaternion.LookRotation(Target.position-R2.transform.position);
		}
		else if(Status==0&&!Dragged)
		{
			lastTwo=Time.time;
			R2.transform.position=R1.transform.position+oldUp;
			rot=Quaternion.LookRotation(Target.position-R2.transform.position);
		}
		else if (Status==2&&((Time.time-lastTwo)>1.5f)&&!Dragged)
		{
			oldUp=Vector3.Lerp(oldUp,Target.up*OffsetY,Speed*Time.deltaTime);
			R1.transform.forward=Vector3.Lerp(R1.transform.forward,Target.forward,4.5f*Time.deltaTime);
			R1.transform.position=Target.position-R1.transform.forward*MaxMaxDistance;
			R2.transform.position=R1.transform.position+oldUp;
			rot=Quaternion.LookRotation(Target.position-R2.transform.position);
		}
		else if (!Dragged)
		{
			R1.transform.forward=(Target.position-R1.transform.position).normalized;
			oldUp=Vector3.Lerp(oldUp,Target.up*OffsetY,Speed*Time.deltaTime);
			R2.transform.position=R1.transform.position+oldUp;
			rot=Quaternion.LookRotation(Target.position-R2.transform.position);
		}
		else
		{
			if ((Time.time-lastTwo)>1.5f)
			{
				Dragged=false;
				// Setting lastTwo 1.5 seconds back lets the status 2 swing start on the very next
				// frame.
				lastTwo=Time.time-1.5f;
			}
			R1.transform.position=Target.position-R1.transform.forward*MaxMaxDistance;
			R2.transform.position=R1.transform.position+oldUp;
			rot=Quaternion.LookRotation(Target.position-R2.transform.position);
		}	
		
		// Eases toward the aim rather than snapping; LerpAngle*deltaTime is the fraction covered
		// per frame.
		R2.transform.rotation=Quaternion.Slerp(R2.transform.rotation,rot,LerpAngle*Time.deltaTime);
		
		rotation=R2.transform.localEulerAngles;
		// OffsetZ adds extra pitch, in degrees, about the x axis.
		rotation.x+=OffsetZ;
		transform.localEulerAngles=rotation;
		
		transform.position=R2.transform.position;
	}
	
	public void Drag(Vector3 Drag)
	{
		if (!Dragged)
		{
			R1.transform.forward=(Target.position-R1.transform.position).normalized;
		}
		Dragged=true;
		lastTwo=Time.time;
		R1.transform.position=Target.position-R1.transform.forward*MaxMaxDistance;
		R2.transform.position=R1.transform.position+oldUp;
		R1.transform.forward=(Target.position-R1.transform.position).normalized;
		// Drag.x orbits around R2's up (negated) and Drag.y around R2's right, both in degrees,
		// keeping the distance to the target.
		R1.transform.RotateAround(Target.position,R2.transform.up,-Drag.x);
		R1.transform.RotateAround(Target.position,R2.transform.right,Drag.y);
		R2.transform.position=R1.transform.position+oldUp;
		R2.transform.forward=Target.position-R2.transform.position;
		Direction=R2.transform.forward;
	}
}
