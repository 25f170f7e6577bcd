/*
 * An on-screen joystick: pressing or dragging moves the first child's knob image within ±110 units
 * of the background and publishes the position in InputAxis; releasing recenters both.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class JoyStick : MonoBehaviour,IPointerDownHandler,IPointerUpHandler,IDragHandler {
	private Image bgImage;
	private Image mImage;
	
	
	/// <summary>
	/// Static, so every JoyStick instance writes the same value.
	/// </summary>
	public static Vector2 InputAxis;
	
	// Use this for initialization
	void Start () {
		mImage =transform.GetChild(0).GetComponent<Image>();
		bgImage=GetComponent<Image>();
	}
	
	public void ResetJoyStick()
	{
		JoyStick.InputAxis=Vector2.zero;
		if (mImage)
		mImage.rectTransform.anchoredPosition=Vector2.zero;
	}
	
	public virtual void OnDrag(PointerEventData ped)
	{
		Vector2 pos;
		if (RectTransformUtility.ScreenPointToLocalPointInRectangle(bgImage.rectTransform,ped.position,ped.pressEventCamera, out pos))
		{
			pos.x=Mathf.Clamp(pos.x,-110,110);
			pos.y=Mathf.Clamp(pos.y,-110,110);
			// Each axis ends in -1..1; a local x of 55 gives 0.5.
			InputAxis.x=pos.x/110f;
			InputAxis.y=pos.y/110f;
			mImage.rectTransform.anchoredPosition=pos;
		}
	}
	
	public virtual void OnPointerDown(PointerEventData ped)
	{
		OnDrag(ped);
	}
	
	public virtual void OnPointerUp(PointerEventData ped)
	{
		JoyStick.InputAxis=Vector2.zero;
		mImage.rectTransform.anchoredPosition=Vector2.zero;
	}
}
