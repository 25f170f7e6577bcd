using UnityEngine;

public class SpawnHolder : MonoBehaviour {
	public SpawnPoint[] Spawns;

	/// <summary>
	/// Puts the first spawn point's car on it and anchors it there, so respawns without a checkpoint come back here.
	/// </summary>
	public Transform Spawn()
	{
		SpawnPoint point = Spawns[0];
		Transform car = Camera.main.GetComponent<Main>().GetCar(point.CarID);
		car.position = point.transform.position;
		car.rotation = point.transform.rotation;
		car.GetComponent<Car>().anchorCar();
		return car;
	}
}
