using System.Reflection;
using System.Reflection.Emit;
using StuntRacing;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the program does, through the start program's own scene code, and steps frames directly.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string Data = Directory.CreateTempSubdirectory("stunt").FullName;

	protected static Main Main { get { return Camera.main.GetComponent<Main>(); } }
	protected static MapMaker Maker { get { return Camera.main.GetComponent<MapMaker>(); } }
	protected static MapEditor Editor { get { return Camera.main.GetComponent<MapEditor>(); } }

	/// <summary>A new start of the program on this test's data folder: the game's static state is as at launch.</summary>
	protected void Start()
	{
		foreach (Type type in typeof(Main).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition && !t.Name.Contains('<')))
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				if (!field.IsLiteral && !field.IsInitOnly) field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
			if (type.TypeInitializer == null) continue;
			// ConstructorInfo.Invoke does not run a static constructor again; a call from emitted code does.
			DynamicMethod init = new DynamicMethod("init", null, Type.EmptyTypes, type.Module, true);
			ILGenerator il = init.GetILGenerator();
			il.Emit(OpCodes.Call, type.TypeInitializer);
			il.Emit(OpCodes.Ret);
			init.Invoke(null, null);
		}
		Program.Boot(new[] { "--data", Data, "--map-server", "127.0.0.1", "--lan-ip", "127.0.0.1" });
		Frames(2);
	}

	protected static void Frames(int count) { Engine.Step(count); }
	protected static void Seconds(float seconds) { Engine.Step(Mathf.RoundToInt(seconds * Engine.FrameRate)); }
	protected static void Press(string target, params string[] args) { Commands.Press(target, args); }
	protected static GameObject Named(string name) { return Engine.Objects().First(g => g.name == name); }
	protected static string TextOf(string name) { return Named(name).GetComponent<UnityEngine.UI.Text>().text; }

	public virtual void Dispose()
	{
		Application.Quit();
		Engine.Reset();
		Directory.Delete(Data, true);
	}
}
