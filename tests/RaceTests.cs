/*
 * Plays single-player races through the GameTest harness: each test calls LoadTrack first, holds
 * input, steps frames until a condition holds, then checks menus, saved times, respawns, controls,
 * level pieces, car update strings and checkpoints. The tests share static game state (Main.mCar,
 * CheckPointManager.lastCheckPoint, PlayerPrefs, Physics.gravity) and change it as they go, so
 * later steps rely on what earlier steps left behind.
 */
using StuntRacing;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

public class RaceTests : GameTest
{
	/// <summary>
	/// Looked up on every access, so after a reload it returns the current car's body.
	/// </summary>
	static Rigidbody Body { get { return Main.mCar.GetComponent<Rigidbody>(); } }

	/// <summary>Single player, track 1, through the countdown.</summary>
	void LoadTrack(int level = 1)
	{
		Start();
		Press("Main.OnSinglePlayer");
		Press("Main.OnLoadLevel", "" + level);
		Frames(3);
		// Three frames after the load, the countdown label reads "3"; the 3.1 seconds below let it
		// run out before the driving UI is checked.
		Assert.Equal("3", TextOf("Connecting"));
		Seconds(3.1f);
		Assert.True(Named("CarInterface").activeSelf && Named("Resetter").activeSelf);
	}

	/// <summary>
	/// Sets throttle to 1, then steps one frame at a time until done holds or seconds * FrameRate
	/// frames pass (20 s at 60 fps is 1200 frames); the final assert fails the test on timeout, and
	/// the throttle stays held afterwards.
	/// </summary>
	static void DriveUntil(Func<bool> done, float seconds = 20)
	{
		Press("Main.mInputY", "1");
		for (int i = 0; i < seconds * Engine.FrameRate && !done(); i++) Frames(1);
		Assert.True(done());
	}

	[Fact]
	public void ARaceRunsFromTheCountdownThroughTheCheckPointToTheSavedBestTime()
	{
		LoadTrack();
		Vector3 spawn = Main.mCar.transform.position;
		// The car spawns at SpawnPoint_0, compared to two decimals on x.
		Assert.Equal(GameObject.Find("SpawnPoint_0").transform.position.x, spawn.x, 2);
		DriveUntil(() => CheckPointManager.lastCheckPoint == 1);
		DriveUntil(() => Named("FinishMenu").activeSelf);
		Assert.StartsWith("New Best", TextOf("FinishTitle"));
		// The best time is stored under the track number as key.
		int best = PlayerPrefs.GetInt("1");
		Assert.Contains(": <color=#00ff00ff>" + best + "</color>", TextOf("FinishList"));

		// A saved time one below the new best cannot be beaten by the same drive, so the title is
		// plain "Race" and the stored value is kept.
		PlayerPrefs.SetInt("1", best - 1);
		Press("Main.OnLoadLevel", "1");
		Seconds(3.2f);
		DriveUntil(() => Named("FinishMenu").activeSelf);
		Assert.StartsWith("Race", TextOf("FinishTitle"));
		Assert.Equal(best - 1, PlayerPrefs.GetInt("1"));

		PlayerPrefs.SetInt("1", best + 5);
		Press("Main.OnLoadLevel", "1");
		Seconds(3.2f);
		DriveUntil(() => Named("FinishMenu").activeSelf);
		// Newlines become " | " so the last two lines of the list can be matched as one string.
		Assert.EndsWith("Old Time | " + Main.PlayerName + ": " + (best + 5), TextOf("FinishList").Replace("\n", " | "));

		Press("Main.OnHostFinishedNextPressed");
		Frames(2);
		// Next after track 1 loads build index 2.
		Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
	}

	[Fact]
	public void AfterTheLastTrackNextGoesBackToTheMainMenu()
	{
		LoadTrack(22);
		DriveUntil(() => Named("FinishMenu").activeSelf);
		Press("Main.OnHostFinishedNextPressed");
		Frames(2);
		// Track 22 is treated as the last one: Next leads to the main menu scene, build index 26.
		Assert.Equal(26, SceneManager.GetActiveScene().buildIndex);
		Assert.True(Named("MainMenu").activeSelf);
	}

	static void WaitForRespawn()
	{
		// Waits at most three seconds while the car is dead; it asserts nothing itself.
		for (int i = 0; i < 3 * Engine.FrameRate && Main.mCar.Dead; i++) Frames(1);
	}

	[Fact]
	public void AFallIntoTheWaterRespawnsAtTheLastCheckPointOrTheStart()
	{
		LoadTrack();
		Vector3 start = GameObject.Find("SpawnPoint_0").transform.position;
		Main.mCar.transform.position = new Vector3(20, 0.1f, 10);
		Frames(1);
		// One frame after being placed at this low point the car is dead, its body is frozen as
		// kinematic, and a splash is spawned.
		Assert.True(Main.mCar.Dead && Body.isKinematic);
		Assert.NotNull(GameObject.Find("Splash(Clone)"));
		// Still dead at 1.9 s, so the respawn delay is longer than that.
		Seconds(1.9f);
		Assert.True(Main.mCar.Dead);
		WaitForRespawn();
		Assert.Equal(start, Main.mCar.transform.position);

		DriveUntil(() => CheckPointManager.lastCheckPoint == 1);
		Physics.gravity = Vector3.down * 5;
		Main.mCar.transform.rotation = Quaternion.Euler(0, 90, 0);
		DriveUntil(() => Main.mCar.Dead);
		// Throttle is released so the car stays at the respawn point for the position check.
		Press("Main.mInputY", "0");
		WaitForRespawn();
		Assert.False(Main.mCar.Dead || Body.isKinematic);
		Assert.Equal(Named("CheckPoint_0").transform.position, Main.mCar.transform.position);
		Assert.Equal(-9.8f, Physics.gravity.y, 3);

		// A manual respawn also moves the living car back to the last checkpoint.
		Main.mCar.transform.position += Vector3.right * 5;
		Press("Main.OnRespawn");
		Assert.Equal(Named("CheckPoint_0").transform.position, Main.mCar.transform.position);
	}

	[Fact]
	public void PauseResumeRestartAndQuit()
	{
		LoadTrack();
		Press("Main.OnPause");
		Assert.True(Named("PauseMenu").activeSelf && !Named("CarInterface").activeSelf);
		Press("Main.OnResume");
		Assert.True(!Named("PauseMenu").activeSelf && Named("CarInterface").activeSelf);
		DriveUntil(() => CheckPointManager.lastCheckPoint == 1);

		Press("Main.OnRestart");
		Frames(3);
		Assert.Equal(0, CheckPointManager.lastCheckPoint);
		Assert.Equal("3", TextOf("Connecting"));
		// Restart clears the checkpoint count, reruns the countdown and puts the car back near z =
		// 0.
		Assert.True(Main.mCar.transform.position.z < 1);

		Press("Main.OnQuit");
		Frames(2);
		Assert.Equal(26, SceneManager.GetActiveScene().buildIndex);
		Assert.True(Named("MainMenu").activeSelf && !Named("CarInterface").activeSelf);
	}

	[Fact]
	public void ButtonsJoystickTiltAndKeysDriveTheCarAndTheCameraFollows()
	{
		LoadTrack();
		Press("Main.mInputY", "1");
		Seconds(2);
		Assert.True(Main.mCar.transform.position.z > 3);
		Press("Main.mInputX", "1");
		Seconds(0.5f);
		// A yaw between 20 and 180 degrees means a right turn; a left turn would wrap toward 360.
		Assert.True(Main.mCar.transform.eulerAngles.y > 20 && Main.mCar.transform.eulerAngles.y < 180);
		// Reads the private numMarks counter by reflection; a positive value means skid marks were
		// laid during the turn.
		Assert.True((int)typeof(Skidmarks).GetField("numMarks", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GameObject.Find("Skidmaker").GetComponent<Skidmarks>()) > 0);
		Press("Main.mInputX", "0");
		Press("Main.mInputY", "-1");
		float speed = Body.velocity.magnitude;
		Seconds(0.5f);
		Assert.True(Body.velocity.magnitude < speed);
		Press("Main.mInputY", "0");

		Transform camera = Camera.main.transform;
		// A positive dot product means the camera sits behind the car.
		Assert.True(Vector3.Dot(Main.mCar.transform.position - camera.position, Main.mCar.transform.forward) > 0);
		Camera.main.GetComponent<Follow>().Drag(new Vector3(90, 0, 0));
		Frames(1);
		Assert.True(Vector3.Dot(Main.mCar.transform.position - camera.position, Main.mCar.transform.forward) < 0.5f);
		Seconds(3);
		// After a manual drag the camera swings back behind: 0.7 is roughly within 45° of the
		// car's forward axis.
		Assert.True(Vector3.Dot((Main.mCar.transform.position - camera.position).normalized, Main.mCar.transform.forward) > 0.7f);

		// Mode 1 is the on-screen joystick; a touch at 310,200 gives full right steering.
		Main.OnControll(1);
		Commands.Run("joy down 310 200");
		Frames(1);
		Assert.Equal(1, Main.mCar.InputAxis.x, 2);
		Commands.Run("joy up 310 200");
		Main.OnControll(2);
		// In tilt mode (2), a half tilt to the left already gives full left steering of -1.
		Input.acceleration = new Vector3(-0.5f, 0, 0);
		Frames(1);
		Assert.Equal(-1, Main.mCar.InputAxis.x, 2);
		Input.acceleration = Vector3.zero;
		Input.SetAxis("Vertical", -1);
		Frames(1);
		Assert.Equal(-1, Main.mCar.InputAxis.y);
	}

	[Fact]
	public void LevelPiecesActOnTheCar()
	{
		LoadTrack();
		Car car = Main.mCar;
		GameObject wall = new GameObject("Wall");
		wall.AddComponent<BoxCollider>().size = new Vector3(10, 3, 1);
		// A wall 1.5 m ahead at 8 m/s is hit within 20 frames: a spark appears and the car stays
		// in front of the wall.
		wall.transform.position = car.transform.position + Vector3.forward * 1.5f;
		Body.velocity = Vector3.forward * 8;
		Frames(20);
		Assert.NotNull(GameObject.Find("Spark(Clone)"));
		Assert.True(car.transform.position.z < wall.transform.position.z);
		Object.Destroy(wall);

		GameObject thrower = Object.Instantiate(Maker.Force.gameObject);
		thrower.transform.position = car.transform.position;
		thrower.GetComponentInChildren<ForceThrower>().Stopper = true;
		Body.velocity = Vector3.forward * 10;
		Frames(2);
		// The thrower with Stopper set lifts the car and cuts its forward speed from 10 to below 5
		// within two frames.
		Assert.True(Body.velocity.y > 1 && Body.velocity.z < 5);

		GameObject switcher = new GameObject("Switcher");
		switcher.AddComponent<BoxCollider>().isTrigger = true;
		switcher.AddComponent<GravitySwitcher>();
		switcher.transform.rotation = Quaternion.Euler(0, 0, 90);
		switcher.transform.position = car.transform.position;
		Frames(1);
		// Rotating down (0, -9.8, 0) by 90° about z gives (9.8, 0, 0), the expected new gravity.
		Assert.True((Physics.gravity - new Vector3(9.8f, 0, 0)).magnitude < 0.01f);

		GameObject lift = new GameObject("Lift");
		Mover mover = lift.AddComponent<Mover>();
		mover.Offset = Vector3.up * 2;
		mover.LerpSpeed = 0.2f;
		mover.StayTime = 5;
		BetterRotate rotate = lift.AddComponent<BetterRotate>();
		rotate.Torque = new Vector3(0, 90, 0);
		Seconds(1);
		// With a 5 s stay, the lift is still at its 2 m offset after one second; Torque acts as 90
		// degrees per second of yaw.
		Assert.Equal(2, lift.transform.position.y, 1);
		Assert.Equal(90, lift.transform.eulerAngles.y, 0);

		GameObject ball = new GameObject("Ball");
		ball.AddComponent<DeadBall>();
		ball.transform.position = Vector3.down;
		GameObject spark = Object.Instantiate(car.mSpark.gameObject);
		Frames(2);
		// A destroyed Unity object converts to false, so this checks that the ball, placed below
		// the origin, is gone.
		Assert.False(ball);
		Seconds(0.6f);
		Assert.False(spark);
	}

	[Fact]
	public void CarUpdatesNeedFifteenGoodFieldsAndNewerCounters()
	{
		LoadTrack();
		CarController controller = Main.mCar.gameObject.AddComponent<CarController>();
		Frames(1);
		string update = controller.GetCarUpdate();
		Assert.Equal(15, update.Split(':').Length);
		// Fields 3-5 set the position, 12-13 the input axes, and field 14 is the update counter.
		controller.UpdateCar("0:0:0:5:1:5:0:90:0:0:0:0:1:1:100");
		Assert.Equal(new Vector3(5, 1, 5), Main.mCar.transform.position);
		Assert.Equal(new Vector2(1, 1), Main.mCar.InputAxis);

		// A short string, a non-number, NaN and an older counter (99 after 100) are all rejected,
		// so the position stays at (5, 1, 5).
		controller.UpdateCar("0:0:0:7:1:7:0:90:0:0:0:0:1:1");
		controller.UpdateCar("0:0:0:7:1:7:0:90:0:0:0:0:1:x:101");
		controller.UpdateCar("0:0:0:7:NaN:7:0:90:0:0:0:0:1:1:102");
		controller.UpdateCar("0:0:0:7:1:7:0:90:0:0:0:0:1:1:99");
		Assert.Equal(new Vector3(5, 1, 5), Main.mCar.transform.position);

		controller.lastUpdate = 19990;
		// A small counter after one near 20000 counts as a wrap and is accepted; at 20000,
		// building an update resets the counter to 0.
		controller.UpdateCar("0:0:0:8:1:8:0:0:0:0:0:0:0:0:5");
		Assert.Equal(5, controller.lastUpdate);
		controller.lastUpdate = 20000;
		controller.GetCarUpdate();
		Assert.Equal(0, controller.lastUpdate);
	}

	[Fact]
	public void CheckPointsCountInOrderAndOnlyForThePlayer()
	{
		LoadTrack();
		CheckPointManager manager = GameObject.FindGameObjectWithTag("CheckPointHolder").GetComponent<CheckPointManager>();
		GameObject gate = manager.CheckPoints[0].gameObject, finish = manager.CheckPoints[1].gameObject;
		// The finish stays hidden until the gate is passed.
		Assert.False(finish.activeSelf);

		GameObject other = new GameObject("Other");
		other.AddComponent<BoxCollider>();
		other.AddComponent<Rigidbody>().useGravity = false;
		other.transform.position = gate.transform.position;
		Frames(1);
		// A collider that isn't tagged Player does not count.
		Assert.Equal(0, CheckPointManager.lastCheckPoint);

		other.tag = "Player";
		// Moving away and back makes the now-tagged object enter the gate's trigger again.
		other.transform.position = Vector3.one * 100;
		Frames(1);
		other.transform.position = gate.transform.position;
		Frames(1);
		Assert.Equal(1, CheckPointManager.lastCheckPoint);
		Assert.True(!gate.activeSelf && finish.activeSelf && CheckPointManager.gotCheckPoint);
	}
}
