/*
 * Shows one battle character as a card and lets the user send it to either team. Init fills the
 * labels, icon and unknown marker from loaded BattleData. Each team button opens the shared
 * SelectDeckPos picker aimed at the matching TeamUI.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleCharacterCardUI : MonoBehaviour {
	public TeamUI playerTeamUI;
	public TeamUI enemyTeamUI;

	public UITexture heroIcon;
	public UILabel heroIdLabel;
	public UILabel animationNameLabel;

	public UIButton addToPlayerTeam;
	public UIButton addToEnemyTeam;
	public SelectDeckPos DeckPosSetter;
	public GameObject unknownGO;

	public BattleData battleData { get; private set; }

	void Awake() {
		// Replaces any click handlers set in the scene with a single handler per button.
		var ebPlayerTeam = new EventDelegate(AddToPlayerTeam);
		addToPlayerTeam.onClick = new List<EventDelegate>( new[] { ebPlayerTeam });

		var ebEnemyTeam = new EventDelegate(AddToEnemyTeam);
		addToEnemyTeam.onClick = new List<EventDelegate>( new[] { ebEnemyTeam });
	}

	/// <summary>
	/// Reads data.Info, so BattleData.Load must have run first.
	/// </summary>
	public void Init(BattleData data) {
		battleData = data;

		// UI
		heroIdLabel.text = data.Info.Id.ToString();
		animationNameLabel.text = data.Info.Asset.Base;
		// Any exception from the icon lookup or load is caught and ignored, so the unknown-marker
		// step below still runs.
		try {
			MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(data.Info.Id.ToString()), heroIcon);
		} catch {}

		if (Singleton<IOCharacterBaseInfo>.GetInstance.IsAvailableId(data.Info.Id.ToString())) {
			unknownGO.SetActive(false);
		} else {
			unknownGO.SetActive(true);
		}
	}

	public void AddToPlayerTeam() {
		DeckPosSetter.gameObject.SetActive(true);
		DeckPosSetter.TargetTeam = playerTeamUI;

		DeckPosSetter.SetData(battleData, true);
	}

	public void AddToEnemyTeam() {
		DeckPosSetter.gameObject.SetActive(true);
		DeckPosSetter.TargetTeam = enemyTeamUI;

		DeckPosSetter.SetData(battleData, false);
	}
}
