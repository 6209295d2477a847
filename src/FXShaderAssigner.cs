/*
 * Replaces this renderer's material shader by name, then removes this component.
 */
using UnityEngine;

public class FXShaderAssigner : MonoBehaviour {
	public string shaderName;
	
	void Awake()
	{
		GetComponent<Renderer>().material.shader = Shader.Find(shaderName);
		Destroy(this);
	}
	
}
