/*
 * Records which LegoCell trigger a dragged brick last entered and left, so LegoBrick can tell on
 * release whether the brick is over a board cell.
 */
using UnityEngine;

public class LegoCollisionDetector : MonoBehaviour 
{
	bool mDragging;
	public GameObject lastEntered {get; private set;}
	public IntVector2 lastEnteredCoord {get; private set;}

	public GameObject lastExit {get; private set;}
	public IntVector2 lastExitCoord {get; private set;}

	public bool isOnBoard
	{
		get
		{
			if(lastExit == null && lastEntered != null)
			{
				return true;
			}
			else if(lastExit != null && lastEntered != null)
			{
				// Having left the very cell it last entered means the brick is off the board.
				return(lastEntered != lastExit);
			}
			else
			{
				return false;
			}
		}
	}

	/// <summary>
	/// Adds a thin, deep trigger box and a gravity-free Rigidbody, each only when missing. Unity
	/// raises trigger events only when one side has a Rigidbody.
	/// </summary>
	void Awake()
	{
		if(gameObject.GetComponent<BoxCollider>() == null)
		{
			BoxCollider collider = gameObject.AddComponent<BoxCollider>();
			collider.size = new Vector3(1, 1, 20);
			collider.isTrigger = true;
		}

		if(gameObject.GetComponent<Rigidbody>() == null)
		{
			Rigidbody rigidBody = gameObject.AddComponent<Rigidbody>();
			rigidBody.useGravity = false;
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if(mDragging && other.gameObject.GetComponent<LegoCell>() != null)
		{
			lastEntered = other.gameObject;
			lastEnteredCoord = other.gameObject.GetComponent<LegoCell>().coord;
		}
	}

	void OnTriggerExit(Collider other)
	{
		if(mDragging && other.gameObject.GetComponent<LegoCell>() != null)
		{
			lastExit = other.gameObject;
			lastExitCoord = other.gameObject.GetComponent<LegoCell>().coord;
		}
	}

	public void SetDragging(bool on)
	{
		mDragging = on;
	}

	public void SetLastEnter(GameObject go, IntVector2 coord)
	{
		lastEntered = go;
		lastEnteredCoord = coord;
	}
}
