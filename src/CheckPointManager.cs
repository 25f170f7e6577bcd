/*
 * Tracks race progress in static fields shared by every instance. GotOne advances lastCheckPoint,
 * activates the checkpoint at that index through the manager tagged CheckPointHolder, and notifies
 * Main. Respawn puts a car at the checkpoint one index below, or at its anchor before any
 * checkpoint, and resets gravity.
 */
using UnityEngine;

public class CheckPointManager : MonoBehaviour
{
	public Transform[] CheckPoints;
	public static bool gotCheckPoint;
	public static int lastCheckPoint = 0;
	
	public void Respawn(GameObject Car)
	{
		if(gotCheckPoint)
		{
			Car.transform.position = CheckPoints[lastCheckPoint-1].position;
			Car.transform.rotation = CheckPoints[lastCheckPoint-1].rotation;
			Car.GetComponent<Rigidbody>().velocity = Vector3.zero;
			Car.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		}else{
			Car.GetComponent<Car>().reloadAnchor();
		}
		Physics.gravity = (-Vector3.up)*9.8f;
	}
	
	public static void GotOne()
	{
		lastCheckPoint += 1;
		GameObject.FindGameObjectWithTag("CheckPointHolder").GetComponent<CheckPointManager>().CheckPoints[lastCheckPoint].gameObject.SetActive(true);
		Camera.main.GetComponent<Main>().OnCheckPoint();
	}

}
