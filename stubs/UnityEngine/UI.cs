// Stand-in for the Unity engine (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events): UI components that
// keep their state; a RectTransform's position is in screen pixels, as on a screen-space canvas.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent : ICloneable
	{
		List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveAllListeners() { listeners.Clear(); }
		public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
		public object Clone()
		{
			UnityEvent copy = (UnityEvent)MemberwiseClone();
			copy.listeners = new List<UnityAction>(listeners);
			return copy;
		}
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1;
	}

	public class Selectable : Behaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class InputField : Selectable
	{
		public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
		public CharacterValidation characterValidation;
		/// <summary>The child Text that shows what is typed.</summary>
		public Text textComponent;
		string value = "";
		public string text
		{
			get { return value; }
			set
			{
				this.value = value ?? "";
				// Only Alphanumeric is set by the game: letters and digits, as Unity's validation keeps.
				if (characterValidation == CharacterValidation.Alphanumeric)
					this.value = string.Concat(this.value.Where(char.IsAsciiLetterOrDigit));
				if (textComponent) textComponent.text = this.value;
			}
		}
	}

	public class Slider : Selectable
	{
		public float minValue;
		public float maxValue = 1;
		float current;
		public float value { get { return current; } set { current = Mathf.Clamp(value, minValue, maxValue); } }
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : Behaviour { }

	public class PointerEventData
	{
		public PointerEventData(EventSystem eventSystem) { }
		public Vector2 position;
		public Vector2 delta;
		public Camera pressEventCamera;
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
}

namespace UnityEngine
{
	public static class RectTransformUtility
	{
		/// <summary>
		/// The camera argument is ignored and the result is always true, since the point goes
		/// straight through the rectangle's inverse transform at its own depth. Unity instead casts
		/// a ray from the camera and returns false when the ray misses the rectangle's plane.
		/// </summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Vector3 local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
			localPoint = new Vector2(local.x, local.y);
			return true;
		}
	}
}
