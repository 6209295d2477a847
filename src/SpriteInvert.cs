/*
 * Flashes an inverted-colour texture for one second when a press starts and hides it when the
 * press ends or the time runs out.
 */
using UnityEngine;

public class SpriteInvert : MonoBehaviour 
{
	public UITexture tex;

	private float invertTimer = (-1);

	void Start()
	{
		tex.shader = Shader.Find("Unlit/Transparent InvertColor");
		this.gameObject.SetActive(false);
	}

	void Update()
	{
		// Update only runs while the object is active, so the countdown pauses whenever it is
		// hidden.
		if(invertTimer > 0f)
		{
			invertTimer -= Time.deltaTime;
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	public void StartInvert(bool press)
	{
		if(press)
		{
			// Each press restarts the full one-second flash.
			invertTimer = 1f;
			gameObject.SetActive(true);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
