/*
 * Tests the map editor by feeding it named presses and one- or two-finger touches, stepping frames
 * between them as a player's input would come. Do and OpenNewMap are internal static, and
 * CommunityTests uses them. The tests cover the My Maps list, selecting and editing by touch,
 * camera turning and zooming, and a save-and-reopen round trip of the stored map string. The last
 * test drives the map from its spawn through the checkpoint and checks that the editor comes back
 * as it was.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EditorTests : GameTest
{
	/// <summary>
	/// The camera's position on a freshly opened map, and again after a test drive returns to the
	/// editor.
	/// </summary>
	static readonly Vector3 CameraStart = new Vector3(0, 5, -10);

	/// <summary>Presses each "Type.Method [arg]" with a frame after it, as a person's taps come.</summary>
	internal static void Do(params string[] presses)
	{
		foreach (string press in presses)
		{
			// The first word names the target and the rest are its arguments.
			// "MapEditor.OnMapClicked 0" becomes the target "MapEditor.OnMapClicked" with the
			// argument "0".
			string[] words = press.Split(' ');
			Press(words[0], words.Skip(1).ToArray());
			Frames(1);
		}
	}

	/// <summary>One frame of one finger.</summary>
	static void Finger(float x, float y, TouchPhase phase, float dx = 0, float dy = 0)
	{
		// The touch replaces any earlier ones for this frame, and its fingerId is left at 0.
		Input.SetTouches(new Touch { position = new Vector2(x, y), deltaPosition = new Vector2(dx, dy), phase = phase });
		Frames(1);
	}

	/// <summary>
	/// Takes two frames: one to begin the touch and one to end it.
	/// </summary>
	static void Tap(float x, float y) { Finger(x, y, TouchPhase.Began); Finger(x, y, TouchPhase.Ended); }

	/// <summary>
	/// Goes through the InputField setter, which also copies the text to the field's textComponent.
	/// </summary>
	static void Enter(string field, string text) { Named(field).GetComponent<InputField>().text = text; }

	/// <summary>From the main menu: map editor, creator mode, a new map, opened.</summary>
	internal static void OpenNewMap()
	{
		// OnMapClicked 0 selects the newly added map and BeginLoadMap opens it. Two more frames
		// follow before the editor is used.
		Do("Main.OnMapEditor", "Main.OnCreatorMode", "MapEditor.OnAddNewMapClicked", "MapEditor.OnMapClicked 0", "MapEditor.BeginLoadMap");
		Frames(2);
	}

	[Fact]
	public void MyMapsAddsRenamesAndDeletesMaps()
	{
		Start();
		Do("Main.OnMapEditor", "Main.OnCreatorMode");
		Assert.Equal("My Maps: 0", TextOf("Title"));
		Do("MapEditor.OnAddNewMapClicked", "MapEditor.OnAddNewMapClicked", "MapEditor.OnAddNewMapClicked", "MapEditor.OnMapClicked 1");
		Assert.Equal("My Maps: 3", TextOf("Title"));
		// "Abc" leaves the stored name as Map_02 while "Hills" is taken. The list then shows the
		// three maps in their order.
		Enter("RenameField", "Abc");
		Do("MapEditor.MapRenamed");
		Assert.Equal("Map_02", PlayerPrefs.GetString("MapName1"));
		Enter("RenameField", "Hills");
		Do("MapEditor.MapRenamed");
		Assert.Equal(new[] { "Map_01", "Hills", "Map_03" }, Editor.myMaps.Select(m => m.GetChild(0).GetComponent<Text>().text));

		// Deleting the first map renumbers the stored names down, so Map_03 moves from index 2 to
		// MapName1.
		Do("MapEditor.OnMapClicked 0", "MapEditor.OnMapDeleteClicked");
		Assert.Equal("My Maps: 2", TextOf("Title"));
		Assert.Equal(new[] { "Hills", "Map_03" }, Editor.myMaps.Select(m => m.GetChild(0).GetComponent<Text>().text));
		Assert.Equal(2, PlayerPrefs.GetInt("MapCount"));
		Assert.Equal("Map_03", PlayerPrefs.GetString("MapName1"));
	}

	[Fact]
	public void TapSelectsObjectsRoadsAndSpawnsAndDragsEditThem()
	{
		Start();
		OpenNewMap();
		Do("MapMaker.OnObject", "MapMaker.OnObjectPlaced", "MapMaker.OnObjectReleased");
		// A tap at the screen point (640,360) selects the block just placed there.
		Tap(640, 360);
		GameObject block = Maker.SelectedObject;
		Assert.Equal("Object_0", block.name);
		Assert.Equal("Block", TextOf("SelectedText"));
		Vector3 at = block.transform.position;
		// A drag delta of (64,36) pixels with the move tool moves the block two units right and
		// two up.
		Finger(640, 360, TouchPhase.Moved, 64, 36);
		Assert.Equal(at + new Vector3(2, 2, 0), block.transform.position);
		Do("MapMaker.OnAxis", "MapMaker.OnScaleTool");
		// With the scale tool, a 640-pixel horizontal drag doubles the scale on every axis, from 1
		// to 2.
		Finger(640, 360, TouchPhase.Moved, 640, 0);
		Assert.Equal(Vector3.one * 2, block.transform.localScale);
		// After the block is deleted, a new object is begun and then cancelled. World ends with no
		// children.
		Do("MapMaker.OnMoveTool", "MapMaker.OnDelete", "MapMaker.OnObject", "MapMaker.OnCancelObjectSelection");
		Assert.Equal(0, Named("World").transform.childCount);

		// A spawn point chosen again after cycling through the checkpoint and the finish.
		Do("MapMaker.OnCheckPoint", "MapMaker.OnObjectSelection 1", "MapMaker.OnObjectSelection 1", "MapMaker.OnObjectSelection 1",
			"MapMaker.OnObjectPlaced", "MapMaker.OnObjectPlaced", "MapMaker.OnObjectReleased");
		// Tapping the spawn selects it in the SelectedCheckPoint state. The road placed afterwards
		// is then selected by a tap just below the centre.
		Tap(640, 420);
		Assert.Equal(MapMaker.EditorStates.SelectedCheckPoint, Maker.EditorState);
		Assert.Equal("SpawnPoint0", TextOf("SelectedText"));
		Do("MapMaker.OnObjectReleased", "MapMaker.OnRoad", "MapMaker.OnObjectPlaced", "MapMaker.OnObjectReleased");
		Tap(640, 350);
		Assert.Equal(MapMaker.EditorStates.SelectedRoad, Maker.EditorState);
		Assert.Equal("Road_0", Maker.SelectedObject.name);

		// Nothing selected: one finger turns the camera, two zoom.
		Do("MapMaker.OnObjectReleased");
		// One finger dragged 100 pixels turns the camera's yaw past 30 degrees.
		Finger(640, 360, TouchPhase.Began);
		Finger(740, 360, TouchPhase.Moved, 100, 0);
		Assert.True(Camera.main.transform.eulerAngles.y > 30);
		// Two fingers move 50 pixels apart each, widening a 300-pixel spread to 400. In one frame
		// this zooms the camera more than 20 units along its forward axis.
		Input.SetTouches(new Touch { position = new Vector2(500, 360), deltaPosition = new Vector2(-50, 0), phase = TouchPhase.Moved },
			new Touch { fingerId = 1, position = new Vector2(800, 360), deltaPosition = new Vector2(50, 0), phase = TouchPhase.Moved });
		Vector3 before = Camera.main.transform.position;
		Frames(1);
		Assert.True(Vector3.Dot(Camera.main.transform.position - before, Camera.main.transform.forward) > 20);
	}

	[Fact]
	public void MapBuiltSavedAndReopenedComesBackTheSame()
	{
		Start();
		OpenNewMap();
		// A new map opens with the camera at CameraStart.
		Assert.Equal(CameraStart, Camera.main.transform.position);
		Do("MapMaker.OnObject", "MapMaker.OnObjectSelection -1", "MapMaker.OnObjectPlaced", "MapMaker.OnRotateTool");
		Finger(640, 360, TouchPhase.Moved, 64, 36);
		Do("MapMaker.OnObjectReleased", "MapMaker.OnObject", "MapMaker.OnObjectSelection 1", "MapMaker.OnObjectPlaced",
			"MapMaker.OnEffectsTool", "MapMaker.OnMoveAdd 2", "MapMaker.OnRotateAdd -3", "MapMaker.OnObjectReleased", "MapMaker.OnObjectReleased",
			"MapMaker.OnRoad", "MapMaker.OnObjectSelection 1", "MapMaker.OnObjectPlaced", "MapMaker.OnRoadSelectTool", "MapMaker.OnRoadAddPoint -1", "MapMaker.OnRoadAddPoint 1",
			"MapMaker.OnRoadAddPoint 1", "MapMaker.OnRoadSelectPoint -1", "MapMaker.OnRoadAddPoint -1", "MapMaker.OnObjectReleased",
			"MapMaker.OnRoadScaleTool", "MapMaker.OnRoadWidthAdd 1", "MapMaker.OnObjectReleased", "MapMaker.OnObjectReleased",
			"MapMaker.OnCheckPoint", "MapMaker.OnObjectPlaced", "MapMaker.OnObjectSelection 1", "MapMaker.OnObjectPlaced", "MapMaker.OnObjectReleased",
			"MapMaker.OnCheckPoint", "MapMaker.OnObjectSelection 1", "MapMaker.OnObjectPlaced", "MapMaker.OnObjectReleased",
			"MapMaker.OnCheckPoint", "MapMaker.OnObjectSelection -1", "MapMaker.OnObjectPlaced", "MapMaker.OnObjectReleased", "MapMaker.OnSave");
		Frames(1);
		string saved = PlayerPrefs.GetString("MapData0");
		// The saved string must hold one S entry, the C and F sections, two objects under O, and
		// one E entry ending in the fields 0;1;0;0;0;-1. It must also hold one R road starting
		// 1;0;0;0;2, followed by three slash-separated parts.
		Assert.Matches("^;S;1;.*;C;.*;F;.*;O;2;.*;E;1;.*;0;1;0;0;0;-1;;R;1;0;0;0;2;/[^/]+/[^/]+/[^/;]+$", saved);
		Assert.True(Named("MapUploaderInterface").activeSelf);
		Enter("StaticRename", "Loop");
		// Saving opened the uploader. The name is set there, the upload is cancelled, and the test
		// goes back to the main menu.
		Do("MapMaker.OnMapNameChange", "MapMaker.OnUploadCancel", "MapMaker.OnBack");

		Do("Main.OnMapEditor", "Main.OnCreatorMode");
		Assert.Equal("Loop", Editor.myMaps[0].GetChild(0).GetComponent<Text>().text);
		Do("MapEditor.OnMapClicked 0", "MapEditor.BeginLoadMap");
		Frames(1);
		Assert.Equal(CameraStart, Camera.main.transform.position);
		Assert.True(Named("SpawnPoint_0").GetComponentInChildren<Car>().isBike);
		Do("MapMaker.OnSave");
		// Both saves are split on ';', '/' and ':' and compared field by field. Numbers pass
		// within 0.5, either directly or as angles: 359.8 against 0.1 differs by 359.7, but
		// DeltaAngle gives 0.3, so it passes. Anything that is not a number must match exactly.
		string[] again = PlayerPrefs.GetString("MapData0").Split(';', '/', ':'), first = saved.Split(';', '/', ':');
		Assert.Equal(first.Length, again.Length);
		for (int i = 0; i < first.Length; i++)
		{
			float a, b;
			if (float.TryParse(first[i], NumberStyles.Float, CultureInfo.InvariantCulture, out a) && float.TryParse(again[i], NumberStyles.Float, CultureInfo.InvariantCulture, out b))
				Assert.True(Mathf.Abs(a - b) < 0.5f || Mathf.Abs(Mathf.DeltaAngle(a, b)) < 0.5f, first[i] + " / " + again[i] + " at " + i);
			else Assert.Equal(first[i], again[i]);
		}
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void TestDriveThroughTheCheckPointToTheFinishReturnsToTheEditor(bool bike)
	{
		Start();
		OpenNewMap();
		// The spawn, the checkpoint and the finish dragged down or up to the ground.
		Do("MapMaker.OnCheckPoint", "MapMaker.OnObjectPlaced", "MapMaker.OnObjectSelection " + (bike ? 1 : 0), "MapMaker.OnObjectPlaced");
		Finger(640, 360, TouchPhase.Moved, 0, -64.7f);
		Do("MapMaker.OnObjectReleased", "MapMaker.OnCheckPoint");
		// A new spawn shows its own car, not the one chosen for the last spawn.
		Assert.False(Maker.SelectedObject.GetComponentInChildren<Car>().isBike);
		Do("MapMaker.OnObjectSelection 1", "MapMaker.OnObjectPlaced");
		Finger(640, 360, TouchPhase.Moved, 0, -29);
		Do("MapMaker.OnObjectReleased", "MapMaker.OnCheckPoint", "MapMaker.OnObjectSelection -1", "MapMaker.OnObjectPlaced");
		Finger(640, 360, TouchPhase.Moved, 0, 51);
		Do("MapMaker.OnObjectReleased");

		// Paused on the way first, then driven through the checkpoint to the finish.
		for (int drive = 0; drive < 2; drive++)
		{
			Do("MapMaker.OnSpawn");
			Assert.Equal(bike, Main.mCar.isBike);
			// While driving, no Fake-tagged objects exist. Back in the editor there are two again.
			Assert.Empty(GameObject.FindGameObjectsWithTag("Fake"));
			Assert.True(Camera.main.GetComponent<Follow>().enabled);
			Assert.True(Named("CarInterface").activeSelf);
			Press("Main.mInputY", "1");
			Seconds(1);
			// One second of full forward input must carry the car past z = -7.3.
			Assert.True(Main.mCar.transform.position.z > -7.3f);
			if (drive == 0) Do("Main.OnPause");
			for (int i = 0; i < 400 && Main.mCar; i++) Frames(1);

			Assert.True(Maker.enabled);
			Assert.Equal(drive, CheckPointManager.lastCheckPoint);
			Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Car>(), c => !c.CompareTag("Fake"));
			Assert.Equal(CameraStart, Camera.main.transform.position);
			Assert.Equal(2, GameObject.FindGameObjectsWithTag("Fake").Length);
			// Every checkpoint under CheckPointHolder must be active again after the drive.
			Assert.All(Named("CheckPointHolder").transform.Cast<Transform>(), t => Assert.True(t.gameObject.activeSelf));
			Assert.True(Named("MapEditorInterface").activeSelf);
			Assert.False(Named("CarInterface").activeSelf);
		}
	}
}
