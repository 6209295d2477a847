/*
 * Each frame, copies an NGUI panel's starting render queue onto a material so the material draws
 * in step with that panel.
 */
using UnityEngine;

public class SetUIRenderQueue : MonoBehaviour {
	public UIPanel panel;
	public Material material;

	void Start () {

		if(panel == null) {
			// When no panel is assigned, the nearest one among the parents is used.
			panel = NGUITools.FindInParents<UIPanel>(transform);
		}
	}

	void LateUpdate () {
		if(material == null) return;
		material.renderQueue = panel.startingRenderQueue;
	}
}
