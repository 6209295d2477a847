using UnityEngine;

/// <summary>
/// Holds no logic; both Unity callbacks are empty.
/// </summary>
public class GuildRankingManager : MonoBehaviour
{

    // Use this for initialization
    private void Start ()
    {
	}
	
	// Update is called once per frame
	private void Update ()
    {
	}
}
