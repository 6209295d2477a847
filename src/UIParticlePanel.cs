/*
 * Each frame, puts every child particle system's material on the panel's starting render queue so
 * that particles sort together with that panel's widgets.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIParticlePanel : MonoBehaviour {
	void LateUpdate () {
		UIPanel panel = GetComponent<UIPanel>();
		if(panel == null) return;
		ParticleSystem[] ps = GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem p in ps){
			// Reading renderer.material gives each renderer its own material instance, which is
			// what gets changed.
			p.GetComponent<Renderer>().material.renderQueue = panel.startingRenderQueue;
		}
	}
}
