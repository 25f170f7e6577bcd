using UnityEngine;

/// <summary>
/// Starts every level: the editor's empty level loads the map, a LAN game hands over to the network, and a single
/// player race spawns the car and counts down.
/// </summary>
public class StartLevel : MonoBehaviour {
	public static bool Multi;

	void Start()
	{
		Main main = Camera.main.GetComponent<Main>();
		if (MapMaker.InEditor)
		{
			MapMaker.BeginLoadMap();
			main.OnLevelLoadedNoCountDown();
		}
		else if (Multi)
		{
			main.OnLevelLoadedMulti();
		}
		else
		{
			Transform car = GameObject.FindGameObjectWithTag("SpawnHolder").GetComponent<SpawnHolder>().Spawn();
			Main.mCar = car.GetComponent<Car>();
			Follow follow = Camera.main.GetComponent<Follow>();
			follow.Retarget(car);
			follow.enabled = true;
			main.OnLevelLoaded();
		}
	}
}
