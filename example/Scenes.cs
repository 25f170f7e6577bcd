// The start program's part of Unity's work: the boot scene, the prefabs and one plain placeholder layout for the
// other build indices. Blank placeholders only: the objects, names, tags, layers and references that the game's
// scripts look up.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FluffyUnderware.Curvy;
using UnityEngine;
using UnityEngine.UI;

namespace StuntRacing
{
	/// <summary>
	/// Everything is built in code: Boot registers a builder for each build index and builds the
	/// boot scene, the UI helpers record each object by name in named, and Wire then copies those
	/// objects into the scripts' public fields.
	/// </summary>
	public static class Scenes
	{
		/// <summary>
		/// Given both to the checkpoint gates and to the force prefab's thrower.
		/// </summary>
		public const int CheckPointLayer = 8;
		/// <summary>
		/// Set by BuildCanvas; Panel puts every panel under it.
		/// </summary>
		static Transform canvas;
		/// <summary>
		/// Every object made through UI, by name; a later object with the same name replaces the
		/// earlier entry.
		/// </summary>
		static readonly Dictionary<string, GameObject> named = new Dictionary<string, GameObject>();

		/// <summary>Registers the levels and builds the boot scene; the first frame runs Main.Start.</summary>
		public static void Boot()
		{
			// The index is copied into a local so that each builder keeps its own value instead of
			// sharing the loop variable, whose value after the loop is MainMenu + 1.
			for (int i = 1; i <= LevelManager.MainMenu; i++)
			{
				int index = i;
				Engine.RegisterScene(i, SceneName(i), () => Level(index));
			}
			// Cleared so that a second Boot after Engine.Reset wires nothing from the old scene.
			named.Clear();
			GameObject camera = new GameObject("Main Camera");
			// The tag makes this Camera.main, through which NetworkManager and PlaceGate reach the
			// scripts added to it below.
			camera.tag = "MainCamera";
			camera.transform.position = new Vector3(0, 3, -6);
			camera.AddComponent<Camera>();
			camera.AddComponent<AudioSource>();
			// This must come before the Wire calls, because Wire only finds objects already in
			// named.
			BuildCanvas();
			Main main = camera.AddComponent<Main>();
			Follow follow = camera.AddComponent<Follow>();
			MapMaker maker = camera.AddComponent<MapMaker>();
			MapEditor editor = camera.AddComponent<MapEditor>();
			NetworkManager network = camera.AddComponent<NetworkManager>();
			// Follow, MapMaker and MapEditor start disabled; NetworkManager.OnLevelLoaded switches
			// Follow on when a level has a car.
			follow.enabled = maker.enabled = editor.enabled = false;
			follow.Speed = 3;
			follow.LerpAngle = 5;
			follow.OffsetZ = 10;
			new GameObject("Directional Light").AddComponent<Light>();

			// Fields are matched to objects by name, except mIp, which gets NameField.
			Wire(main, "mIp:NameField");
			main.audioSource = camera.GetComponent<AudioSource>();
			main.Beep = new AudioClip();
			main.Button = new AudioClip();
			main.CarSwitchSound = new AudioClip();
			main.CheckPointSound = new AudioClip();
			main.mNetworkManager = network;
			// The car is at index 0 and the bike at index 1.
			main.Cars = new[] { CarPrefab(), BikePrefab() };
			// The canvas is the one object listed here.
			main.KeepOnLoad = new[] { canvas.gameObject };
			main.ShareImage = new Texture2D(64, 32);

			Wire(editor, "Delete:MapDelete", "Rename:MapRename", "Load:MapLoad", "Menu:EditorMenu");
			// A prefab, so it is not under the canvas and not in named.
			editor.itemPrefab = (RectTransform)UIPrefab("MapItem", typeof(Button)).transform;
			Text("ItemText", editor.itemPrefab);
			// Nine map slots, Map0 to Map8 under cMaps, each with a MapText child, fill slots 0 to
			// 8 of the editor's two arrays.
			for (int i = 0; i < 9; i++)
			{
				editor.mapImages[i] = UI("Map" + i, named["cMaps"].transform, true, typeof(Image)).GetComponent<Image>();
				editor.mapTexts[i] = Text("MapText" + i, editor.mapImages[i].transform);
			}

			// No renames, so only fields whose names equal an object's name are set.
			Wire(maker);
			maker.ZoomOffsets = new[] { 8, 8, 12 };
			// Indices 0 Block, 1 Ramp, 2 Crate; only the Crate is loose and gets a Rigidbody and
			// DeadBall.
			maker.Objects = new[] { Block("Block", false).transform, Block("Ramp", false).transform, Block("Crate", true).transform };
			// This tilts the Ramp prefab itself by -20 degrees about x.
			maker.Objects[1].localRotation = Quaternion.Euler(-20, 0, 0);
			// Index 0 is a plain road and index 1 a hollow tube.
			maker.Roads = new[] { Road("Road", false).transform, Road("Tube", true).transform };
			maker.CheckPoint = Gate("CheckPoint", false).transform;
			maker.Finish = Gate("Finish", true).transform;
			maker.Force = ForcePrefab().transform;
		}

		/// <summary>
		/// Supposing RaceCount were 3 and DerpyCount 2, indices 1–3 give "Track 1"–"Track 3", 4
		/// gives "Derpy 1", EmptyLevel gives "Editor" and any other index gives "Menu".
		/// </summary>
		public static string SceneName(int index)
		{
			if (index <= LevelManager.RaceCount) return "Track " + index;
			if (index <= LevelManager.RaceCount + LevelManager.DerpyCount) return "Derpy " + (index - LevelManager.RaceCount);
			return index == LevelManager.EmptyLevel ? "Editor" : "Menu";
		}

		// ---- the boot scene's user interface

		static GameObject UI(string name, Transform parent, bool active, params Type[] components)
		{
			// RectTransform comes first so the object is made with it in place of a plain
			// Transform.
			GameObject go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
			// Passing false keeps the local position rather than the world one; a null parent
			// makes a root object, as for the canvas.
			go.transform.SetParent(parent, false);
			go.SetActive(active);
			named[name] = go;
			return go;
		}

		static Text Text(string name, Transform parent, bool active = true)
		{
			return UI(name, parent, active, typeof(Text)).GetComponent<Text>();
		}

		static InputField Field(string name, string textName, Transform parent)
		{
			InputField field = UI(name, parent, true, typeof(InputField)).GetComponent<InputField>();
			// The input's text is a child Text object, also in named.
			field.textComponent = Text(textName, field.transform);
			return field;
		}

		static Transform Panel(string name, bool active, params string[] children)
		{
			Transform panel = UI(name, canvas, active).transform;
			foreach (string child in children)
			{
				string[] parts = child.Split(':');
				// "Name" is a text, "Name:Image" has that UI component, "Name:-" is a plain object (a button, a group).
				Type[] types = parts.Length == 1 ? new[] { typeof(Text) } : parts[1] == "-" ? new Type[0] : new[] { Type.GetType("UnityEngine.UI." + parts[1] + ", UnityEngine") };
				// Every child starts active except JoyBack and any whose name starts with
				// "HostNexter".
				UI(parts[0], panel, !parts[0].StartsWith("HostNexter") && parts[0] != "JoyBack", types);
			}
			return panel;
		}

		static void BuildCanvas()
		{
			canvas = UI("Canvas", null, true).transform;
			Panel("MainMenu", true, "pName1");
			Transform settings = Panel("SettingsMenu", false, "pName2", "ButtonBack:Image", "JoyStickBack:Image", "TiltBack:Image", "LowBack:Image", "HighBack:Image", "Slider1:Slider");
			Field("NameField", "inputField", Panel("InputMenu", false));
			Panel("PopUpRate", false);
			Panel("PopUp", false, "pTitle", "pOk", "pCancel", "PKok", "PopOk:-", "PopCancel:-", "PopKoK:-");
			Panel("SingleWindow", false);
			Field("IPInput", "IPField", Panel("WifiWindow", false, "curIP"));
			Panel("WifiSearch", false);
			Panel("WifiReady", false, "WifiPList", "hostIP", "HostNexter2:-");
			Panel("VoteWindow", false, "VoteAll", "VoteRace", "VoteDerp");
			Panel("MultiplayerRoom", false);
			// The Image is added after Panel, so the entry in named refers to this same object.
			Panel("Background", false).gameObject.AddComponent<Image>();
			named["Background"].AddComponent<FullScreenImage>();
			Panel("Loading", false, "LoadingText");
			Text("Connecting", canvas, false);
			Panel("Resetter", false);
			Transform car = Panel("CarInterface", false, "CarGas:-", "CarBrake:-", "CarLeft:-", "CarRight:-", "JoyBack:Image");
			// JoyBack starts inactive by the rule in Panel, is set 200 units right and up, and
			// holds a Knob child.
			named["JoyBack"].AddComponent<JoyStick>();
			named["JoyBack"].transform.localPosition = new Vector3(200, 200, 0);
			UI("Knob", named["JoyBack"].transform, true, typeof(Image));
			Panel("PauseMenu", false, "Restarter:-", "BBack:Image", "JBack:Image", "TBack:Image", "LBack:Image", "HBack:Image", "LowBack2:Image", "HighBack2:Image", "Slider2:Slider");
			Panel("FinishMenu", false, "FinishTitle", "FinishList", "HostNexter:-");
			Panel("EditorMenu", false);
			Panel("CreatorMenu", false, "scrollParent:-", "Adder:-", "MapDelete:-", "MapLoad:-");
			Text("Title", UI("mapTitle", named["CreatorMenu"].transform, true).transform);
			Field("RenameField", "RenamedText", UI("MapRename", named["CreatorMenu"].transform, true).transform);
			Panel("cMaps", false, "PageNumber");
			Panel("selectedMap", false, "SelectedMap:Image", "SelectedMapName", "UpVotes", "DownVotes", "Download");
			Panel("MapEditorInterface", false, "SelectedText", "Ok:-", "Delete:-", "Spawn:-", "Axis:-", "ObjectTools:-");
			// The axis label starts out as "XY".
			Text("AxisText", named["Axis"].transform).text = "XY";
			Transform editor = named["MapEditorInterface"].transform;
			// The tool groups start hidden; the texts that follow sit inside them.
			foreach (string tools in new[] { "RoadTools", "SpawnTools" }) UI(tools, editor, false);
			Text("SelectedRoadPoint", UI("RoadSelectTools", editor, false).transform);
			Text("RoadPointCount", named["RoadSelectTools"].transform);
			Text("RoadWidth", UI("RoadScaleTools", editor, false).transform);
			Text("RoadHeight", named["RoadScaleTools"].transform);
			Text("MoveXYZ", UI("EffectTools", editor, false).transform);
			Text("RotateXYZ", named["EffectTools"].transform);
			Panel("ObjectPlacerInterface", false, "ObjectSelectionText");
			Field("StaticRename", "StaticRenameText", Panel("MapUploaderInterface", false, "Thumbnail:Image", "MapName", "UploadButton:-"));
			Panel("MapUploadingInterface", false, "FillImage:Image");
			Panel("MapUploadedInterface", false, "MapID", "Thumbnail2:Image");
			Panel("UploadFailed", false, "UploadFailedText");
			// Both volume sliders keep their default maximum but cannot go below 0.1.
			named["Slider1"].GetComponent<Slider>().minValue = named["Slider2"].GetComponent<Slider>().minValue = 0.1f;
		}

		/// <summary>Points a script's user-interface fields at the objects of the same name (or the renamed one).</summary>
		static void Wire(MonoBehaviour script, params string[] renames)
		{
			// Each rename is "field:object"; naming one field twice makes ToDictionary throw.
			Dictionary<string, string> rename = renames.Select(r => r.Split(':')).ToDictionary(r => r[0], r => r[1]);
			foreach (FieldInfo field in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				string name;
				GameObject go;
				if (!rename.TryGetValue(field.Name, out name)) name = field.Name;
				// A field with no object of that name keeps its value.
				if (!named.TryGetValue(name, out go)) continue;
				// GameObject fields get the object; Component fields get its component of the
				// field's type, or null if it has none; fields of any other type are skipped.
				if (field.FieldType == typeof(GameObject)) field.SetValue(script, go);
				else if (typeof(Component).IsAssignableFrom(field.FieldType)) field.SetValue(script, go.GetComponent(field.FieldType));
			}
		}

		// ---- prefabs

		static GameObject Child(GameObject parent, string name, Vector3 position, params Type[] components)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			go.transform.localPosition = position;
			// Components are added in the order given.
			foreach (Type type in components) go.AddComponent(type);
			return go;
		}

		static GameObject UIPrefab(string name, params Type[] components)
		{
			// Unlike UI, this does not register the object in named.
			return Engine.MakePrefab(new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray()));
		}

		static GameObject Prefab(string name, params Type[] components)
		{
			GameObject go = Engine.MakePrefab(new GameObject(name));
			foreach (Type type in components) go.AddComponent(type);
			return go;
		}

		/// <summary>
		/// The collider is centred on the object; trigger boxes report overlaps and do not block.
		/// </summary>
		static BoxCollider Box(GameObject go, Vector3 size, bool trigger = false)
		{
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.size = size;
			box.isTrigger = trigger;
			return box;
		}

		static GameObject Particle(string name, float life)
		{
			// Life is the only setting given to a particle.
			GameObject particle = Prefab(name, typeof(DeadParticle));
			particle.GetComponent<DeadParticle>().Life = life;
			return particle;
		}

		static Car Vehicle(GameObject go, Vector3[] wheels)
		{
			Rigidbody body = go.AddComponent<Rigidbody>();
			// Drag slows the body's motion, and angular drag damps its spinning.
			body.drag = 0.5f;
			body.angularDrag = 5;
			Car car = go.AddComponent<Car>();
			// Wheels are named Wheel0 onwards, in the order of the given positions.
			car.Wheels = wheels.Select((w, i) => Child(go, "Wheel" + i, w).transform).ToArray();
			car.ShadowPlane = Child(go, "ShadowPlane", Vector3.zero).transform;
			car.mSpark = Particle("Spark", 0.5f).transform;
			car.mSplashParticle = Particle("Splash", 2).transform;
			car.mEngine = Child(go, "Engine", Vector3.zero, typeof(AudioSource)).GetComponent<AudioSource>();
			car.mDrift = Child(go, "Drift", Vector3.zero, typeof(AudioSource)).GetComponent<AudioSource>();
			car.mNitro = Child(go, "Nitro", Vector3.zero, typeof(AudioSource)).GetComponent<AudioSource>();
			car.mBase = Child(go, "Base", Vector3.zero, typeof(AudioSource)).GetComponent<AudioSource>();
			car.mSplash = new AudioClip();
			car.mCollision = new AudioClip();
			car.mNitroStart = new AudioClip();
			// Both curves map 0 to 0 and 1 to 1 in a straight line.
			car.cSteer = AnimationCurve.Linear(0, 0, 1, 1);
			car.cSlip = AnimationCurve.Linear(0, 0, 1, 1);
			car.SuspensionForce = 30;
			car.Torque = 1;
			car.Acceleration = 3;
			car.MaxAcceleration = 8;
			car.SlipMax = 0.2f;
			car.SkidFxMin = 0.5f;
			car.SkidMaxIn = 3;
			car.GasLerp = 1;
			return car;
		}

		static GameObject CarPrefab()
		{
			GameObject go = Prefab("Car");
			// Four wheels: two at z -0.3, then two at z 0.3, each pair 0.4 apart in x.
			Vehicle(go, new[] { new Vector3(-0.2f, 0.15f, -0.3f), new Vector3(0.2f, 0.15f, -0.3f), new Vector3(-0.2f, 0.15f, 0.3f), new Vector3(0.2f, 0.15f, 0.3f) });
			Box(Child(go, "CollisionBox", new Vector3(0, 0.2f, 0)), new Vector3(0.4f, 0.15f, 0.8f));
			return Engine.MakePrefab(go);
		}

		static GameObject BikePrefab()
		{
			GameObject go = Prefab("Bike");
			// Two wheels on the centre line, one behind and one in front.
			Car bike = Vehicle(go, new[] { new Vector3(0, 0.15f, -0.3f), new Vector3(0, 0.15f, 0.3f) });
			bike.isBike = true;
			bike.FakeWheelCast = 0.3f;
			bike.MaxLean = 0.035f;
			bike.LeanSpeed = 0.1f;
			// The bike's collider is kept in BikeCollider; the car's CollisionBox is not stored on
			// Car.
			bike.BikeCollider = Box(Child(go, "BikeCollider", new Vector3(0, 0.2f, 0)), new Vector3(0.4f, 0.15f, 0.7f));
			return Engine.MakePrefab(go);
		}

		static GameObject Block(string name, bool loose)
		{
			GameObject go = Prefab(name);
			Box(go, new Vector3(4, 1, 4));
			if (loose)
			{
				go.AddComponent<Rigidbody>();
				go.AddComponent<DeadBall>();
			}
			return go;
		}

		static GameObject Road(string name, bool hollow)
		{
			GameObject go = Prefab(name);
			// A spline of two control points, CP0000 at the origin and CP0001 ten units ahead in
			// z.
			CurvySpline spline = Child(go, "Spline", Vector3.zero, typeof(CurvySpline)).GetComponent<CurvySpline>();
			Child(spline.gameObject, "CP0000", Vector3.zero, typeof(CurvySplineSegment));
			Child(spline.gameObject, "CP0001", Vector3.forward * 10, typeof(CurvySplineSegment));
			CurvyGenerator generator = go.AddComponent<CurvyGenerator>();
			generator.Spline = spline;
			Transform shape = Child(go, "Shape", Vector3.zero).transform;
			// Both road kinds get the same spline, generator and cross-section; only the component
			// type differs.
			if (hollow)
			{
				WakeGeneratorHollow road = go.AddComponent<WakeGeneratorHollow>();
				road.TrackSpline = spline;
				road.Generator = generator;
				road.CrossSection = shape;
			}
			else
			{
				WakeGenerator road = go.AddComponent<WakeGenerator>();
				road.TrackSpline = spline;
				road.Generator = generator;
				road.CrossSection = shape;
			}
			return Engine.MakePrefab(go);
		}

		static GameObject Gate(string name, bool finish)
		{
			GameObject go = Prefab(name, typeof(CheckPoint));
			go.layer = CheckPointLayer;
			go.GetComponent<CheckPoint>().isFinish = finish;
			// A trigger 12 wide, 3 high and 1 deep that stands across the track.
			Box(go, new Vector3(12, 3, 1), true);
			return go;
		}

		static GameObject ForcePrefab()
		{
			GameObject go = Prefab("Force");
			GameObject thrower = Child(go, "Thrower", Vector3.zero, typeof(ForceThrower));
			thrower.layer = CheckPointLayer;
			// The thrower is a 2 by 2 trigger on the checkpoint layer with a Force of 300.
			thrower.GetComponent<ForceThrower>().Force = 300;
			Box(thrower, new Vector3(2, 1, 2), true);
			return Engine.MakePrefab(go);
		}

		// ---- the placeholder levels

		static GameObject Holder(string name)
		{
			GameObject go = new GameObject(name);
			// The tag equals the name; NetworkManager finds SpawnHolder by that tag.
			go.tag = name;
			return go;
		}

		/// <summary>
		/// Flat ground above the water line that ends, a light, Skidmaker and StartLevel; the race and derpy levels add
		/// four spawn points, a checkpoint and the finish; the editor's empty level adds World and CameraStart.
		/// </summary>
		static void Level(int index)
		{
			// Every level gets a light; the main menu gets nothing more.
			new GameObject("Directional Light").AddComponent<Light>().shadows = LightShadows.Soft;
			if (index == LevelManager.MainMenu) return;
			GameObject ground = new GameObject("Ground");
			// Centred at z 40 and 100 long, the ground runs from z -10 to 90 with its top at y
			// 0.5.
			ground.transform.position = new Vector3(0, 0, 40);
			Box(ground, new Vector3(30, 1, 100));
			new GameObject("Skidmaker").AddComponent<Skidmarks>();
			// The editor level gets both holders too, but leaves their lists unset.
			SpawnHolder spawns = Holder("SpawnHolder").AddComponent<SpawnHolder>();
			CheckPointManager checkPoints = Holder("CheckPointHolder").AddComponent<CheckPointManager>();
			if (index == LevelManager.EmptyLevel)
			{
				new GameObject("World");
				GameObject start = new GameObject("CameraStart");
				start.transform.position = new Vector3(0, 5, -10);
				start.transform.rotation = Quaternion.Euler(20, 0, 0);
			}
			else
			{
				spawns.Spawns = new SpawnPoint[4];
				for (int i = 0; i < 4; i++)
				{
					// With x = i * 2 - 3 the four points are at x -3, -1, 1 and 3, and y 0.55 puts
					// them just above the ground.
					spawns.Spawns[i] = Child(spawns.gameObject, "SpawnPoint_" + i, new Vector3(i * 2 - 3, 0.55f, 0), typeof(SpawnPoint)).GetComponent<SpawnPoint>();
				}
				// A checkpoint at z 20 and the finish at z 60, both inside the ground's length;
				// the finish starts inactive.
				checkPoints.CheckPoints = new[] { PlaceGate(checkPoints, "CheckPoint_0", 20, false), PlaceGate(checkPoints, "Finish_1", 60, true) };
				checkPoints.CheckPoints[1].gameObject.SetActive(false);
			}
			new GameObject("StartLevel").AddComponent<StartLevel>();
		}

		static Transform PlaceGate(CheckPointManager holder, string name, float z, bool finish)
		{
			// This needs the boot scene's camera to still be Camera.main, because the gate prefabs
			// live on its MapMaker.
			MapMaker maker = Camera.main.GetComponent<MapMaker>();
			Transform gate = UnityEngine.Object.Instantiate(finish ? maker.Finish : maker.CheckPoint, holder.transform);
			gate.name = name;
			// This sets the world position after parenting, with each gate centred 1.5 up.
			gate.position = new Vector3(0, 1.5f, z);
			return gate;
		}
	}
}
