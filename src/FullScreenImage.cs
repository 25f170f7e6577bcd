/*
 * Both branches stretch the Image vertically by at least 1: widths 279 and 1116 both give a y
 * scale of 2.
 */
using UnityEngine;
using UnityEngine.UI;

public class FullScreenImage : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		if (Screen.width < 558)
		{
			GetComponent<Image>().transform.localScale=new Vector3(1f,558f/Screen.width,1);
		}
		else
		{
			GetComponent<Image>().transform.localScale=new Vector3(1f,Screen.width/558f,1);
		}
	}	
}
