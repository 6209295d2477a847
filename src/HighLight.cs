/*
 * Shows or hides a highlight object according to a boolean that HighLightManager keeps under a
 * key. The component registers under that key, reads its state when enabled and deregisters when
 * destroyed.
 */
using UnityEngine;

using TELRIVIO;

public class HighLight : MonoBehaviour {
	public HighLightType type;
	public GameObject highLight;
	public string highLightName;
	bool highLightOn;

	HighLightManager highLightManager { get{ return Singleton<HighLightManager>.GetInstance; } }

	void Awake() {
		// Battle result hero cards are not registered here; they need SetHighLight called, which
		// can append an id to the key.
		if(type != HighLightType.battleResult_hero_card) {
			SetHighLight();
		}
		return;
	}
	
	void OnEnable() {
		SetHighLightOn(highLightManager.GetBooleanData(highLightName).isHighLightOn);
		return;
	}
	
	[ContextMenu("Debug Highlight")]
	public void DebugHighlight() {
		highLightManager.DebugAllBools();
	}

	public void SetHighLight(string id = null) {
		highLightName = type.ToString();
		if(id != null) highLightName += id;
		
		highLightManager.GetBooleanData(highLightName).RegisterHighLightObject(this);
		return;
	}
	
	/// <summary>
	/// Errors from deregistering are swallowed, so teardown still finishes.
	/// </summary>
	void OnDestroy() {
		try {
			highLightManager.GetBooleanData(highLightName).DeregisterHighLightObject(this);
		}
		catch {}
	}
	
	public void SetHighLightOn(bool on) {
		highLight.SetActive(on);
	}
}
