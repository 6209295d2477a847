/*
 * Popup that picks a sector and deck position for one BattleData and passes them to the target
 * TeamUI. A character card sets TargetTeam and data. The user picks a sector, which is 0 on
 * enable, then a position, which places the character and closes the popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class SelectDeckPos : MonoBehaviour {
    public UIButton[] sectorButtons;
    public UISprite[] sectorSprites;
    public UIButton[] posButtons;

    public Color selectedColor;
    public Color unselectedColor;

	public TeamUI TargetTeam;
	public BattleData data;

    int currentSector = -1;

    // Use this for initialization
    void Awake() {
        // Each button's delegate carries its own index as the argument to SetSector or SetDeck.
        for (int i = 0; i < sectorButtons.Length; i++) {
            EventDelegate ed = new EventDelegate(this, "SetSector");
            ed.parameters[0].value = i;
            sectorButtons[i].onClick = new List<EventDelegate>(new EventDelegate[]{ed});
        }
        for (int i = 0; i < posButtons.Length; i++) {
            EventDelegate ed = new EventDelegate(this, "SetDeck");
            ed.parameters[0].value = i;
            posButtons[i].onClick = new List<EventDelegate>(new EventDelegate[]{ed});
        }
    }

    void OnEnable() {
        SetSector(0);
    }

	public void SetData(BattleData _data, bool isPlayerTeam) {
		data = _data;

		// Player picks are limited to sector 0 by hiding sector buttons 1 and 2, while enemy picks
		// show them.
		for (var i = 1; i < 3; i++) {
			sectorButtons[i].gameObject.SetActive(!isPlayerTeam);
		}
	}

	void SetSector(int sector) {
        for (int i = 0; i < 3; i++) {
            if (i == sector) {
                sectorSprites[i].color = selectedColor;
            }
            else {
                sectorSprites[i].color = unselectedColor;
            }
        }

        currentSector = sector;
    }

    void SetDeck(int pos) {
        // A position is ignored when no sector is selected, and the selection is cleared either
        // way.
        if (currentSector != -1) {
            TargetTeam.SetCharacter(data, currentSector, pos);
            gameObject.SetActive(false);
        }

        currentSector = -1;
    }

    public void CloseUI() {
        currentSector = -1;
        gameObject.SetActive(false);
    }
}
