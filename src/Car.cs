/*
 * Drives a car or a two-wheeled bike with a Rigidbody and raycast suspension in place of wheel
 * colliders. FixedUpdate eases InputAxis into LerpedInputAxis and picks a sideways-grip factor. It
 * then runs either BikeFixedUpdate or the four-wheel path, where per-wheel rays push the body up,
 * place wheel models and lay skid marks, and the averaged ground normal shapes thrust and turning
 * torque. Update measures forward speed into curSpeed, spins and steers the wheel models, and
 * handles falling below the kill height for the car stored in Main.mCar.
 */
using UnityEngine;

public class Car : MonoBehaviour {

	[HideInInspector]
	public Vector2 InputAxis = new Vector2();
	[HideInInspector]
	public Vector2 LerpedInputAxis = new Vector2();
	[HideInInspector]
	public Vector2 TorqueAxis = new Vector2();

	/// <summary>
	/// Holds a layer number until Start turns it into a mask of every other layer; 8 becomes ~(1
	/// &lt;&lt; 8) = ~256, so suspension and shadow rays ignore layer 8 and hit the rest.
	/// </summary>
	public int layerMask = 8;
	public bool isBike;

	public AudioClip mSplash;
	public AudioClip mCollision;
	public AudioClip mNitroStart;
	public AudioSource mEngine;
	public AudioSource mDrift;
	public AudioSource mNitro;
	public AudioSource mBase;

	public float Acceleration = 1;
	public float MaxAcceleration = 40;
	/// <summary>
	/// Speed at which thrust reaches MaxAcceleration; with the defaults, curSpeed 7.5 gives Lerp(1,
	/// 40, 0.5) = 20.5 before throttle and mass are applied.
	/// </summary>
	public float MaxAccelerationVelocity = 15;
	public float Brakes = 0.5f;

	public float smoothGas = 0.05f;
	public float smoothSteer = 0.1f;

	public float Torque = 10;
	public float FakeTorque = 10;

	/// <summary>
	/// Above MaxVelocity, grip blends from SlipMax toward SlipMaxMax and reaches SlipMaxMax at this
	/// speed.
	/// </summary>
	public float MaxMaxVelocity = 45;
	public float MaxVelocity = 5;
	public float MaxWheelRotation = 1;

	public float ShadowOffset = 0.002f;

	public AnimationCurve cSteer = new AnimationCurve();
	public AnimationCurve cSlip = new AnimationCurve();

	public float SlipMax;
	public float SlipMaxMax = 1;

	public float SkidFxMin;
	/// <summary>
	/// Sideways speed at which skid intensity reaches 1; SkidFxMin is the speed below which no skid
	/// is laid.
	/// </summary>
	public float SkidMaxIn;

	public float TorqueForce = 9;
	public float SuspensionForce = 9;
	public float SuspensionLength = 0.2f;
	public float WheelOffset = 0.1f;
	public float WheelWidth = 0.01f;
	public float WheelRadius = 0.13f;

	public Transform[] Wheels;
	public Transform ShadowPlane;
	public Transform mSpark;
	public Transform mSplashParticle;
	public Transform Center;

	private float RotX;
	/// <summary>
	/// Written by Update as an absolute value and read by the physics steps, which also clamp it to
	/// 0..MaxVelocity before steering, so both callbacks share it.
	/// </summary>
	private float curSpeed;
	private float SlipLerp;

	private Rigidbody mRigidbody;

	/// <summary>
	/// Eases toward body speed under full throttle and toward zero otherwise; engine volume and
	/// pitch are read from it relative to MaxVolumeVel.
	/// </summary>
	private float GasBurning;
	public float GasLerp;

	/// <summary>
	/// Wheel rest positions in the car's local space, taken in Start; every suspension ray starts
	/// here. The array size of 4 caps Wheels at four entries.
	/// </summary>
	private Vector3[] WheelsBegin = new Vector3[4];
	public  bool[] WheelStatus = new bool[4];
	private Vector3[] WheelsNormals = new Vector3[4];
	private Vector3[] hitPoints = new Vector3[4];

	private Skidmarks Skid;
	/// <summary>
	/// Per-wheel value returned by Skid.AddSkidMark and passed back on that wheel's next call; -1
	/// is stored whenever the wheel is airborne or not skidding.
	/// </summary>
	private int[] WheelSkids = new int[4];
	/// <summary>
	/// Set when a braking skid is laid, so that on the next step the sideways-skid loop does not
	/// reset those wheels to -1; cleared right after that loop.
	/// </summary>
	private bool hackDrifted;

	public float MaxVolumeVel = 15;

	/// <summary>
	/// Grounded drag values saved in Start and restored after airborne steps zero the drag.
	/// </summary>
	private float rDrag;
	private float rADrag;

	public float MaxLean = 0.035f;
	public float LeanCap = 0.015f;
	/// <summary>
	/// 0 when no wheel ray hit on the last physics step, 1 otherwise; carStatus builds on it.
	/// </summary>
	private int carStatusInt = 1;

	private Vector3 startPos;
	private Vector3 startDir;

	/// <summary>
	/// Stores the current pose as the spot reloadAnchor returns to while no checkpoint has been
	/// reached.
	/// </summary>
	public void anchorCar()
	{
		startPos = transform.position;
		startDir = transform.forward;
	}

	public void reloadAnchor()
	{
		transform.position = startPos;
		transform.forward = startDir;
		// mRigidbody is assigned in Start, so a call before then restores only the pose.
		if(mRigidbody)
		{
			mRigidbody.velocity = Vector3.zero;
			mRigidbody.angularVelocity = Vector3.zero;
		}
	}

	private void Start()
	{
		// Needs a scene object named Skidmaker carrying Skidmarks; otherwise this throws a null
		// reference.
		Skid = GameObject.Find("Skidmaker").GetComponent<Skidmarks>();
		startPos = transform.position;
		transform.gameObject.layer = 30;
		layerMask = 1 << layerMask;
		layerMask = ~layerMask; 
		// Recorded before any wheel is moved, so rest positions come from the prefab layout.
		for(int i = 0; i < Wheels.Length; i++)
			WheelsBegin[i] = transform.InverseTransformPoint(Wheels[i].transform.position);
		mRigidbody = GetComponent<Rigidbody>();
		// Cars take their airborne center-of-mass source from a child named CollisionBox; bikes
		// must have BikeCollider set in the Inspector instead, and get two helper transforms whose
		// up axes aim the wheel-placement rays.
		if(!isBike)
			BikeCollider = transform.FindChild("CollisionBox").GetComponent<Collider>();
		else
		{
			WheelsUp = new Transform[2];
			WheelsUp[0] = new GameObject("BWheel").transform;
			WheelsUp[0].transform.parent = transform;
			WheelsUp[0].position = WheelsBegin[0];
			WheelsUp[1] = new GameObject("FWheel").transform;
			WheelsUp[1].transform.parent = transform;
			WheelsUp[1].position = WheelsBegin[1];
		}

			
		if(Center)
			mRigidbody.centerOfMass = Center.localPosition;
		for(int i = 0; i < Wheels.Length; i++)
			WheelSkids[i] = -1;
		rDrag = mRigidbody.drag;
		rADrag = mRigidbody.angularDrag;

		// Each new car clears the race-finished flag.
		Main.RaceFinished = false;
	}

	/// <summary>
	/// Makes the body dynamic again and zeroes its motion, the same steps the respawn path in
	/// Update takes.
	/// </summary>
	public void StopMoving()
	{
		mRigidbody.isKinematic = false;
		mRigidbody.velocity = Vector3.zero;
		mRigidbody.angularVelocity = Vector3.zero;
	}

	public bool Dead;
	private float TimeDead;

	private void Update()
	{

		// Death handling runs only for the car Main tracks as the local one; other instances only
		// animate their wheels.
		if(Main.mCar == this)
		{
			// In racing mode a dead car comes back 2 seconds after TimeDead: it is made dynamic,
			// stopped and passed to Main.OnRespawn.
			if(Dead & Time.time-TimeDead > 2f && NetworkManager.isRacing)
			{
				Dead = false;
				mRigidbody.isKinematic = false;
				mRigidbody.velocity = Vector3.zero;
				mRigidbody.angularVelocity = Vector3.zero;
				Camera.main.GetComponent<Main>().OnRespawn(gameObject);
			}

			// Dropping below y 0.2 counts as death. While racing, the body freezes as kinematic, a
			// splash spawns at y 0 under the car and its sound plays. Otherwise
			// NetworkManager.OnDeadDerp is called and the body stays kinematic, because the timed
			// respawn above requires isRacing.
			if(transform.position.y < 0.2f && !Dead)
			{
				// Dead
				if(NetworkManager.isRacing)
				{
					Dead = true;
					TimeDead = Time.time;
					mRigidbody.isKinematic = true;
					Instantiate(mSplashParticle, new Vector3(transform.position.x, 0, transform.position.z), Quaternion.identity);
					mBase.PlayOneShot(mSplash, 0.5f);
				}else
				{
					Dead = true;
					mRigidbody.isKinematic = true;
					NetworkManager.OnDeadDerp();
				}
			}
		}
		// Signed speed along the car's facing, negative when rolling backward; made absolute after
		// the wheel loop.
		curSpeed = Vector3.Dot(transform.forward, mRigidbody.velocity);
		if(isBike)
		{
			for(int i = 0; i < Wheels.Length; i++)
			{
				Vector3 WheelAngles = Wheels[i].transform.localEulerAngles;
				curSpeed = Vector3.Dot(transform.forward, mRigidbody.velocity);
				WheelAngles.z = 0;
				WheelAngles.y = 0;
				if(i > 1)
					WheelAngles.y = LerpedInputAxis.x*33;
				if(i < 2 || WheelStatus[i])
				{
					RotX += curSpeed*MaxWheelRotation;
					RotX = (RotX > 360) ? RotX-360 : RotX;
					RotX = (RotX < 360) ? RotX+360 : RotX;
					WheelAngles.x = RotX;
				}
				Wheels[i].transform.localEulerAngles = WheelAngles;
			}
			curSpeed = Mathf.Abs(curSpeed);
		}else
		{
			// Indices 2 and 3 are steered up to ±33 degrees by LerpedInputAxis.x. Indices 0 and 1
			// always spin, while 2 and 3 spin only when grounded. All spinning wheels share one
			// RotX accumulator, advanced by curSpeed × MaxWheelRotation for each wheel.
			for(int i = 0; i < 4; i++)
			{
				Vector3 WheelAngles = Wheels[i].transform.localEulerAngles;
				WheelAngles.z = 0;
				WheelAngles.y = 0;
				if(i > 1)
					WheelAngles.y = LerpedInputAxis.x*33;
				if(i < 2 || WheelStatus[i])
				{
					RotX += curSpeed*MaxWheelRotation;
					RotX = (RotX > 360) ? RotX-360 : RotX;
					RotX = (RotX < 360) ? RotX+360 : RotX;
					WheelAngles.x = RotX;
				}
				Wheels[i].transform.localEulerAngles = WheelAngles;
			}
			curSpeed = Mathf.Abs(curSpeed);
		}

	}

	public float BikeWheelDistance;
	public float BikeWheelHeight;
	public float FakeWheelCast;
	public float Lean;
	public float LeanSpeed;
	public float LeanBackSpeed;
	Transform[] WheelsUp;
	public float wheelieHeight;
	public Collider BikeCollider;

	private void BikeFixedUpdate()
	{
		// Shifts the center of mass sideways by steering × Lean, tilting the bike into turns; this
		// overrides any Center value on every step.
		mRigidbody.centerOfMass = new Vector3(-0.015f+InputAxis.x*Lean,0,-0.204f);
		RaycastHit mHit;
		Vector3 mAv = new Vector3();
		int mHits = 0;
		bool Skidding = false;
		Vector3 CarVelocity = transform.InverseTransformDirection(mRigidbody.velocity);
		for(int i = 0; i < Wheels.Length; i++)
		{
			Vector3 wp = transform.TransformPoint(WheelsBegin[i]);
			if(Physics.Raycast(wp, -transform.up, out mHit, SuspensionLength, layerMask))
			{
				mHits++;
				Debug.DrawRay(wp, -transform.up* mHit.distance, Color.red);
				// Compression ratio: with SuspensionLength 0.2, a hit at 0.05 gives 0.75, so the
				// push is normal × SuspensionForce × 0.75 × mass at the wheel point, and a hit at
				// full length gives 0.
				float mForce = 1-(mHit.distance/SuspensionLength);
				Vector3 Normal = mHit.normal;
				mAv += Normal;
				WheelsNormals[i] = Normal;
				mRigidbody.AddForceAtPosition(Normal* SuspensionForce*mForce*mRigidbody.mass, wp);
				float absVelX = Mathf.Abs(CarVelocity.x);
				// On the bike only wheel 0 reacts to sideways slip with drift sound and skid
				// marks.
				if(absVelX > SkidFxMin && i == 0)
				{

					float mSkidLerp = Mathf.Clamp01(absVelX/SkidMaxIn);
					Skidding = true;
					mDrift.pitch = Mathf.Lerp(0.6f, 1, mSkidLerp);
					mDrift.volume = Mathf.Clamp(mSkidLerp, 0, 0.5f);

					WheelSkids[i] = Skid.AddSkidMark(mHit.point, mHit.normal, mSkidLerp, WheelSkids[i]);
				}else{
					if(!hackDrifted)
						WheelSkids[i] = -1;
				}
				WheelStatus[i] = true;
			}else
			{
				WheelStatus[i] = false;
				WheelSkids[i] = -1;
			}
		}
		hackDrifted = false;
		// Lean changes only with both wheels down. It moves toward zero when reversing or not
		// steering, and otherwise toward MaxLean scaled by cSteer at curSpeed over a quarter of
		// MaxVelocity, covering LeanSpeed of the gap per step.
		if(mHits == 2 )
		{
			if(CarVelocity.z < 0 || InputAxis.x == 0)
				Lean = Mathf.Lerp(Lean, 0, LeanSpeed);
			else
				Lean = Mathf.Lerp(Lean, MaxLean * cSteer.Evaluate(curSpeed/(MaxVelocity*0.25f)), LeanSpeed);
		}
		// Airborne: drag is off, angular drag is light, the center of mass sits at the collider
		// center, and roll is eased level at 10 × deltaTime.
		if(mHits == 0)
		{
			carStatusInt = 0;
			mRigidbody.drag = 0;
			mRigidbody.angularDrag = 0.05f;
			mRigidbody.centerOfMass = transform.InverseTransformPoint(BikeCollider.bounds.center);
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(transform.forward, Vector3.up), 10*Time.deltaTime);
		}else
		{
			carStatusInt = 1;
			mRigidbody.angularDrag = rADrag;
			mRigidbody.drag = rDrag;
		}
		// A second, longer pass (FakeWheelCast) only positions the wheel models and stores hit
		// data used for braking skids; it adds no force.
		for(int i = 0; i < Wheels.Length; i++)
		{
			Vector3 wp = transform.TransformPoint(WheelsBegin[i]);
			if(Physics.Raycast(wp, -WheelsUp[i].transform.up, out mHit, FakeWheelCast, layerMask))
			{
				mHits++;
				Debug.DrawRay(wp, -WheelsUp[i].transform.up* mHit.distance, Color.green);
				Wheels[i].transform.position = wp - WheelsUp[i].transform.up*mHit.distance + WheelsUp[i].transform.up*WheelOffset;
				WheelsNormals[i] = mHit.normal;
				hitPoints[i] = mHit.point;
			}
		}
		mAv.Normalize();
		Vector3 GroundForward = Vector3.Cross(transform.right, mAv).normalized;
		// Thrust and braking need wheel 0 grounded, and they respond only to a full ±1 throttle
		// input.
		if(WheelStatus[0])
		{
			Vector3 Thrust = GroundForward * Mathf.Lerp(Acceleration, MaxAcceleration, Mathf.Clamp01(curSpeed/MaxAccelerationVelocity))*LerpedInputAxis.y;
			if(InputAxis.y == 1)
			{
				if(!mEngine.isPlaying)
				{
					mEngine.Play();
					mDrift.Play();

				}
				mRigidbody.AddForce(Thrust*mRigidbody.mass);
				GasBurning = Mathf.Lerp(GasBurning, mRigidbody.velocity.magnitude, GasLerp*Time.deltaTime);
			}else if(InputAxis.y == -1)
			{
				float forwardVel = CarVelocity.z;
				// Braking fast enough lays a skid on wheel 0 unless a sideways skid already did,
				// and sheds 1% of forward velocity per step; slower, the negative thrust pushes
				// back at 0.2 without the mass factor.
				if(forwardVel > SkidFxMin*7)
				{
					float mSkidLerp = Mathf.Clamp01(forwardVel/SkidMaxIn*180);
					Debug.Log(mSkidLerp);
					mDrift.pitch = Mathf.Lerp(0.6f, 1, mSkidLerp);
					mDrift.volume = Mathf.Clamp(mSkidLerp, 0, 0.5f);

					if(!Skidding)
					{
						WheelSkids[0] = Skid.AddSkidMark(hitPoints[0], WheelsNormals[0], mSkidLerp, WheelSkids[0]);
						hackDrifted = true;
						Skidding = true;
					}
					mRigidbody.velocity-= transform.forward*CarVelocity.z*0.01f;
				}else{
					if(!Skidding)
						WheelSkids[0] = -1;
					mRigidbody.AddForce(Thrust*0.2f);
					GasBurning = Mathf.Lerp(GasBurning, 0, GasLerp/10*Time.deltaTime);

				}
			}else{
				
				GasBurning = Mathf.Lerp(GasBurning, 0, GasLerp/10*Time.deltaTime);
			}
		}else{
			GasBurning = Mathf.Lerp(GasBurning, 0, GasLerp/10*Time.deltaTime);
			// With the drive wheel up, TorqueAxis gives yaw and pitch control.
			mRigidbody.AddTorque(transform.up * TorqueAxis.x * 0.1f);
			mRigidbody.AddTorque(transform.right * TorqueAxis.y* 0.1f);
		}

		// With GasBurning 7.5 and MaxVolumeVel 15 this gives volume 0.05 and pitch 0.7.
		mEngine.volume = Mathf.Lerp(0, 0.1f, Mathf.Clamp01(GasBurning/MaxVolumeVel));
		mEngine.pitch = Mathf.Lerp(0.6f, 0.8f, Mathf.Clamp01(GasBurning/MaxVolumeVel));
		// Drift audio is enabled only on steps where a skid was laid.
		if(Skidding)
		{

			mDrift.enabled = true;
			if(!mDrift.isPlaying)
				mDrift.Play();
		}else{
			
			mDrift.enabled = false;
		}
		// Removes SlipLerp of the sideways velocity each step: 1 cancels it, 0 lets the bike slide
		// freely.
		if(WheelStatus[0])
		{
			mRigidbody.velocity-= transform.right*CarVelocity.x*SlipLerp;
		}
		// Wheel 1 steers. Moving forward, torque follows cSteer at the current lean over MaxLean;
		// moving backward, the input is inverted and scaled by speed instead.
		if(WheelStatus[1])
		{
			curSpeed = Mathf.Clamp(curSpeed, 0, MaxVelocity);
			float ForwardSpeed = Vector3.Dot(mRigidbody.velocity,transform.forward);
			if(ForwardSpeed > 0)
			{
				mRigidbody.AddTorque(InputAxis.x * cSteer.Evaluate(Mathf.Abs(Lean)/MaxLean) * Torque *transform.up*mRigidbody.mass);
			}else{
				mRigidbody.AddTorque(-InputAxis.x * cSteer.Evaluate(curSpeed/(MaxVelocity*0.25f)) * Torque *transform.up*mRigidbody.mass);
			}
		}
	}
	/// <summary>
	/// Returns 0 airborne, 1 full throttle, -1 full brake or reverse, and 2 otherwise, with the
	/// grounded state taken from the last physics step.
	/// </summary>
	public int carStatus()
	{
		if(carStatusInt == 0)
			return 0;
		else if(InputAxis.y == 1)
			return 1;
		else if(InputAxis.y == -1)
			return -1;
		else
			return 2;
	}

	private void FixedUpdate()
	{
		// Grip factor: below MaxVelocity it is SlipMax. Above it, t = curSpeed /
		// max(MaxMaxVelocity, curSpeed), so with the defaults curSpeed 22.5 gives t 0.5, and 45 or
		// more gives SlipMaxMax.
		if(curSpeed < MaxVelocity)
			SlipLerp = SlipMax;
		else
			SlipLerp = Mathf.Lerp(SlipMax, SlipMaxMax, curSpeed/((MaxMaxVelocity<curSpeed)?curSpeed:MaxMaxVelocity));
		// Easing runs before the bike branch so both paths read the same input.
		LerpedInputAxis.y = Mathf.Lerp(LerpedInputAxis.y, InputAxis.y, smoothGas);
		LerpedInputAxis.x = Mathf.Lerp(LerpedInputAxis.x, InputAxis.x, smoothSteer);
		if(isBike)
		{
			BikeFixedUpdate();
			return;
		}

		RaycastHit mHit;
		Vector3 mAv = new Vector3();
		int mHits = 0;
		bool Skidding = false;
		Vector3 CarVelocity = transform.InverseTransformDirection(mRigidbody.velocity);
		for(int i = 0; i < Wheels.Length; i++)
		{
			Vector3 wp = transform.TransformPoint(WheelsBegin[i]);
			if(Physics.Raycast(wp, -transform.up, out mHit, SuspensionLength, layerMask))
			{
				mHits++;
				float mForce = 1-(mHit.distance/SuspensionLength);
				hitPoints[i] = mHit.point;
				Vector3 Normal = mHit.normal;
				mAv += Normal;
				WheelsNormals[i] = Normal;
				mRigidbody.AddForceAtPosition(Normal* SuspensionForce*mForce*mRigidbody.mass, wp);
				// The wheel model sits at the hit point lifted by WheelOffset, but never above its
				// rest height.
				Wheels[i].transform.position = wp - transform.up*mHit.distance + transform.up*WheelOffset;
				if(Wheels[i].transform.localPosition.y > WheelsBegin[i].y)
				{
					Wheels[i].transform.localPosition = WheelsBegin[i];
				}
				float absVelX = Mathf.Abs(CarVelocity.x);
				// Any grounded wheel can skid here: sideways speed 3 with SkidMaxIn 6 gives
				// intensity 0.5, drift pitch 0.8 and volume at its 0.5 cap.
				if(absVelX > SkidFxMin)
				{

					float mSkidLerp = Mathf.Clamp01(absVelX/SkidMaxIn);
					Skidding = true;
					mDrift.pitch = Mathf.Lerp(0.6f, 1, mSkidLerp);
					mDrift.volume = Mathf.Clamp(mSkidLerp, 0, 0.5f);

					WheelSkids[i] = Skid.AddSkidMark(mHit.point, mHit.normal, mSkidLerp, WheelSkids[i]);
				}else{
					if(!hackDrifted)
						WheelSkids[i] = -1;
				}
				WheelStatus[i] = true;
			}else
			{
				WheelStatus[i] = false;
				WheelSkids[i] = -1;
			}
			
			
		}
		hackDrifted = false;
		// With no wheel down, drag is off and the center of mass moves to the collision box. On
		// landing the saved drags return and the center of mass is recomputed from the colliders,
		// discarding any Center value.
		if(mHits == 0)
		{
			carStatusInt = 0;
			mRigidbody.drag = 0;
			mRigidbody.centerOfMass = transform.InverseTransformPoint(BikeCollider.bounds.center);
			mRigidbody.angularDrag = 0.05f;
		}else
		{
			carStatusInt = 1;
			mRigidbody.angularDrag = rADrag;
			mRigidbody.ResetCenterOfMass();
			mRigidbody.drag = rDrag;
		}
		mAv.Normalize();
		Vector3 GroundForward = Vector3.Cross(transform.right, mAv).normalized;
		// The shadow plane shows only when all four wheels are down and a ray from 0.2 above the
		// pivot hits within 0.3; it lies on the hit, offset by ShadowOffset and aligned with
		// ground forward. If that ray misses, the plane keeps its last state.
		if(mHits == 4)
		{
			Ray ray = new Ray(transform.position+transform.up*0.2f, -transform.up);
			if(Physics.Raycast(ray, out mHit, 0.3f, layerMask))
			{
				ShadowPlane.gameObject.SetActive(true);
				ShadowPlane.transform.position = mHit.point + mHit.normal*ShadowOffset;
				Quaternion rot = ShadowPlane.rotation;
				rot.SetLookRotation(GroundForward, mHit.normal);
				ShadowPlane.transform.rotation = rot;
			}
		}else
			ShadowPlane.gameObject.SetActive(false);
		
		// Wheels 0 and 1 are the drive pair; either one grounded allows thrust and braking.
		if(WheelStatus[0] || WheelStatus[1])
		{
			Vector3 Thrust = GroundForward * Mathf.Lerp(Acceleration, MaxAcceleration, Mathf.Clamp01(curSpeed/MaxAccelerationVelocity))*LerpedInputAxis.y;
			if(InputAxis.y == 1)
			{
				if(!mEngine.isPlaying)
				{
					mEngine.Play();
					mDrift.Play();
					
				}
				mRigidbody.AddForce(Thrust*mRigidbody.mass);
				GasBurning = Mathf.Lerp(GasBurning, mRigidbody.velocity.magnitude, GasLerp*Time.deltaTime);
			}else if(InputAxis.y == -1)
			{
				float forwardVel = CarVelocity.z;
				// Braking above 7 × SkidFxMin forward speed lays skids on wheels 0 and 1 unless
				// sideways skids already did, sheds 1% of forward velocity per step and fades the
				// engine sound; slower, the negative thrust reverses the car at full mass scale.
				if(forwardVel > SkidFxMin*7)
				{
					
					float mSkidLerp = Mathf.Clamp01(forwardVel/SkidMaxIn*20);
					mDrift.pitch = Mathf.Lerp(0.6f, 1, mSkidLerp);
					mDrift.volume = Mathf.Clamp(mSkidLerp, 0, 0.5f);

					if(!Skidding)
					{
						WheelSkids[0] = Skid.AddSkidMark(hitPoints[0], WheelsNormals[0], mSkidLerp, WheelSkids[0]);
						WheelSkids[1] = Skid.AddSkidMark(hitPoints[1], WheelsNormals[1], mSkidLerp, WheelSkids[1]);
						hackDrifted = true;
						Skidding = true;
					}
					mRigidbody.velocity-= transform.forward*CarVelocity.z*0.01f;
					GasBurning = Mathf.Lerp(GasBurning, 0, GasLerp/10*Time.deltaTime);
				}else{
					if(!Skidding)
					{
						WheelSkids[0] = -1;
						WheelSkids[1] = -1;
					}
					mRigidbody.AddForce(Thrust*mRigidbody.mass);
				}
			}else{

				GasBurning = Mathf.Lerp(GasBurning, 0, GasLerp/10*Time.deltaTime);
			}
		}else{
			GasBurning = Mathf.Lerp(GasBurning, 0, GasLerp/10*Time.deltaTime);
			// Airborne, TorqueAxis x rolls the car about its forward axis (sign inverted) and y
			// pitches it about its right axis.
			mRigidbody.AddTorque(transform.forward * -TorqueAxis.x * 0.2f	);
			mRigidbody.AddTorque(transform.right * TorqueAxis.y* 0.2f);
		}
		
		mEngine.volume = Mathf.Lerp(0, 0.1f, Mathf.Clamp01(GasBurning/MaxVolumeVel));
		mEngine.pitch = Mathf.Lerp(0.6f, 0.8f, Mathf.Clamp01(GasBurning/MaxVolumeVel));
		if(Skidding)
		{
			
			mDrift.enabled = true;
			if(!mDrift.isPlaying)
				mDrift.Play();
		}else{
			mDrift.enabled = false;
		}
		// Sideways grip acts only with all four wheels down.
		if(WheelStatus[0] && WheelStatus[1] && WheelStatus[2] && WheelStatus[3])
		{
			mRigidbody.velocity-= transform.right*CarVelocity.x*SlipLerp;
		}
		// Steering torque turns the car about the averaged ground normal, scaled by cSteer at
		// curSpeed over MaxVelocity and by mass, and flipped when moving backward so reverse
		// steering mirrors forward.
		if(WheelStatus[2] || WheelStatus[3])
		{
			curSpeed = Mathf.Clamp(curSpeed, 0, MaxVelocity);
			float ForwardSpeed = Vector3.Dot(mRigidbody.velocity,transform.forward);
			if(ForwardSpeed > 0)
			{
				mRigidbody.AddTorque(cSteer.Evaluate(curSpeed/MaxVelocity) * LerpedInputAxis.x * Torque *mAv*mRigidbody.mass);
			}else{
				mRigidbody.AddTorque(cSteer.Evaluate(curSpeed/MaxVelocity) * -LerpedInputAxis.x * Torque *mAv*mRigidbody.mass);
			}
		}
	}

	private float lastSlide;

	private bool inCollision;

	private void OnCollisionEnter(Collision col)
	{
		// An impulse above 0.9 plays the crash sound: 3 gives pitch Lerp(0.6, 0.8, 0.6) = 0.72 and
		// volume 0.2, with volume capped at 0.8 from 12 up. One spark spawns per contact, facing
		// the car's rear.
		float totImpulse = col.impulse.magnitude;
		if(totImpulse > 0.9f)
		{
			mBase.pitch = Mathf.Lerp(0.6f, 0.8f, Mathf.Clamp01(totImpulse/5));

			mBase.PlayOneShot(mCollision, Mathf.Clamp(totImpulse/15, 0, 0.8f));
			for(int i = 0; i < col.contacts.Length; i++)
			{
				Transform mParticle = Instantiate(mSpark, col.contacts[i].point, Quaternion.identity);
				mParticle.transform.forward = -transform.forward;
			}
		}
	}

	private void OnCollisionStay(Collision col)
	{
		float totImpulse = col.impulse.magnitude;
		// Ongoing scrapes use a lower 0.5 threshold and are limited to one sound and spark burst
		// per 0.1 seconds through lastSlide.
		if(totImpulse > 0.5f & (Time.time - lastSlide) > 0.1f)
		{
			lastSlide = Time.time;
			mBase.pitch = Mathf.Lerp(0.6f, 0.8f, Mathf.Clamp01(totImpulse/5));
			mBase.PlayOneShot(mCollision, Mathf.Clamp(totImpulse/15, 0, 0.8f));
			for(int i = 0; i < col.contacts.Length; i++)
			{
				Transform mParticle = Instantiate(mSpark, col.contacts[i].point, Quaternion.identity);
				mParticle.transform.forward = -transform.forward;
			}
		}
	}

	private void OnDrawGizmos()
	{
		for(int i = 0; i < Wheels.Length; i++)
		{
		}
	}

}
