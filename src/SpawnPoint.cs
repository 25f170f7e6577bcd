using UnityEngine;

public class SpawnPoint : MonoBehaviour {
	// Index into Main.Cars of the car that starts here.
	public int CarID;
	// The editor's preview car, a child of this point.
	public Transform FakeCar;
}
