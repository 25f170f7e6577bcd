// The start program's typed lines: what a person does on the phone (see README).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace StuntRacing
{
	/// <summary>
	/// Every command finds its target again through Engine.Objects, Input's setters or the static
	/// Main.mCar, and nothing is kept from one line to the next.
	/// </summary>
	public static class Commands
	{
		/// <summary>Carries out one typed line; returns the seconds to let pass before the next one.</summary>
		public static float Run(string line)
		{
			// Runs of spaces count as one separator, so a blank line or one whose first word
			// starts with '#' does nothing and lets no time pass.
			string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#")) return 0;
			// rest keeps the spacing that follows the command word, which "type" needs: "type
			// NameField  Ann  B" gives rest "NameField  Ann  B", and the field gets "Ann  B" with
			// both double spaces.
			string rest = line.Trim().Substring(words[0].Length).Trim();
			switch (words[0])
			{
				// A line with too few words throws IndexOutOfRangeException here or in the cases
				// below; Program catches it, prints it and reads on.
				case "press": Press(words[1], words.Skip(2).ToArray()); break;
				case "type": Find(words[1]).GetComponent<InputField>().text = rest.Substring(words[1].Length).Trim(); break;
				case "slide": Find(words[1]).GetComponent<Slider>().value = Number(words[2]); break;
				case "axis": Input.SetAxis(words[1], Number(words[2])); break;
				case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1])); break;
				case "tilt": Input.acceleration = new Vector3(Number(words[1]), Number(words[2]), Number(words[3])); break;
				case "touch": Touch(words.Skip(1).ToArray()); break;
				case "joy": Joy(words[1], new Vector2(Number(words[2]), Number(words[3]))); break;
				case "screen": Console.WriteLine(Screen()); break;
				// Only "wait" returns more than zero; Program holds the following lines until
				// Time.time has passed that many seconds.
				case "wait": return Number(words[1]);
				default: throw new ArgumentException("unknown line: " + line);
			}
			return 0;
		}

		/// <summary>
		/// The invariant culture makes "0.5" parse the same whatever the machine's locale.
		/// </summary>
		static float Number(string word) { return float.Parse(word, CultureInfo.InvariantCulture); }

		static GameObject Find(string name)
		{
			// With duplicate names, the first object in Engine.Objects order wins.
			GameObject go = Engine.Objects().FirstOrDefault(g => g.name == name);
			if (go == null) throw new ArgumentException("no object " + name);
			return go;
		}

		/// <summary>Calls a public method of the first component of that type, as a button's onClick would.</summary>
		public static void Press(string target, params string[] args)
		{
			string[] parts = target.Split('.');
			Component component = Engine.Objects().SelectMany(g => g.GetComponents<Component>()).FirstOrDefault(c => c.GetType().Name == parts[0]);
			if (component == null) throw new ArgumentException("no " + parts[0]);
			// Overloads are told apart only by argument count; First throws
			// InvalidOperationException when none matches.
			MethodInfo method = component.GetType().GetMethods().First(m => m.Name == parts[1] && m.GetParameters().Length == args.Length);
			// Each word is converted to its parameter's type, so for a method taking (int, float),
			// "press Foo.Bar 2 0.5" passes 2 and 0.5f; an exception inside the method arrives
			// wrapped, and Program prints its inner message.
			object[] values = method.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
			method.Invoke(component, values);
		}

		/// <summary>touch X Y PHASE DX DY, then the same again for a second finger.</summary>
		static void Touch(string[] w)
		{
			// Five words per finger, so 10 words give fingers 0 and 1, leftover words short of
			// five are dropped, and a bare "touch" sets no touches.
			UnityEngine.Touch[] touches = new UnityEngine.Touch[w.Length / 5];
			for (int i = 0; i < touches.Length; i++)
			{
				touches[i].fingerId = i;
				touches[i].position = new Vector2(Number(w[i * 5]), Number(w[i * 5 + 1]));
				touches[i].phase = (TouchPhase)Enum.Parse(typeof(TouchPhase), w[i * 5 + 2], true);
				touches[i].deltaPosition = new Vector2(Number(w[i * 5 + 3]), Number(w[i * 5 + 4]));
			}
			Input.SetTouches(touches);
		}

		static void Joy(string what, Vector2 position)
		{
			// First(j => j) uses Unity's object-to-bool conversion to skip objects without a
			// JoyStick; it throws if there is none.
			JoyStick stick = Engine.Objects().Select(g => g.GetComponent<JoyStick>()).First(j => j);
			PointerEventData data = new PointerEventData(null) { position = position };
			// Any word but "down" or "drag" releases the stick.
			if (what == "down") stick.OnPointerDown(data);
			else if (what == "drag") stick.OnDrag(data);
			else stick.OnPointerUp(data);
		}

		/// <summary>The active texts, one line each.</summary>
		public static string Screen()
		{
			// The active direct children of the object named Canvas, which shows which menu panels
			// are up.
			string panels = string.Join(", ", Engine.Objects().Where(g => g.activeInHierarchy && g.transform.parent && g.transform.parent.name == "Canvas").Select(g => g.name));
			// The car part appears only while Main.mCar is set; speed is the rigidbody's velocity
			// magnitude to one decimal.
			string car = Main.mCar ? "\ncar: " + Main.mCar.transform.position + " speed " + Main.mCar.GetComponent<Rigidbody>().velocity.magnitude.ToString("F1", CultureInfo.InvariantCulture) : "";
			// Line breaks inside a text become " | " so each Text stays on one output line; empty
			// texts are left out.
			return "--- screen: " + panels + car + "\n" + string.Join("\n", Engine.Objects().Select(g => g.GetComponent<Text>())
				.Where(t => t && t.isActiveAndEnabled && t.text != "").Select(t => t.name + ": " + t.text.Replace("\n", " | ")));
		}
	}
}
