/*
 * A trigger that, when an object tagged Player enters, marks that a checkpoint was reached and
 * either reports the finish to Main or hides itself and has CheckPointManager activate the next
 * checkpoint.
 */
using UnityEngine;

public class CheckPoint : MonoBehaviour
{

	public bool isFinish;
	
	private void OnTriggerEnter(Collider other)
	{
		if(other.tag.Equals("Player"))
		{
			CheckPointManager.gotCheckPoint = true;
			if(isFinish)
			{
				// You Finished!
				Camera.main.GetComponent<Main>().FinishedRace();
			}else{
				gameObject.SetActive(false);
				CheckPointManager.GotOne();
	
			}
		}
	}

}
