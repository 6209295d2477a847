/*
 * Shows a reward result screen. SetHighpass fills the gold, experience and level labels, stores
 * the reward entries and starts a coroutine that reveals each reward group in turn with sounds and
 * delays. The main and back buttons both route to BtnClick. A press during the animation sets
 * skipAni so the remaining reveals run without waits, and a press afterwards closes the view. When
 * the animation ends, each count button is wired to ViewSingleReward so the player can switch
 * between reward groups.
 */
using UnityEngine;
using System.Collections;
using TELRIVIO;
using LitJson;

public class HighpassUI : MonoBehaviour {
    public UILabel accountLv;
    public UILabel accountExp;
    public UILabel goldAcquired;

    public GameObject[] rewards;
    public UITexture[] rewardTextures;
	public GameObject[] highlights; 
    public UILabel[] rewardCounts;

    public UIButton[] countButton;
    public GameObject[] buttonSelected;

	public UIButton mainButton;
    public UIButton backButton;

    JsonData[] rewardList;

    public float rewardAniDuration = 1f;
    public float singleRewardDuration = 0.1f;

    private bool skipAni;
    /// <summary>
    /// Starts at inAnimation, the enum's first value. It returns there when the view closes, so the
    /// next SetHighpass begins in the same state.
    /// </summary>
    private AniState state;

    enum AniState { inAnimation, deadState } 

    void Awake() {
        UIView view = GetComponent<UIView>();
        view.onOpenUI += PlayOpenSound;
        view.onRestoreUI += PlayOpenSound;

        view.onCloseUI += PlayCloseSound;
        view.onCacheUI += PlayCloseSound;

        // Plays the open sound once directly, besides the open and restore events.
        PlayOpenSound();
    }

    void PlayOpenSound() {
        DarkTonic.MasterAudio.MasterAudio.PlaySound( "Sound_Button_Back" );
    }

    void PlayCloseSound() {
        DarkTonic.MasterAudio.MasterAudio.PlaySound( "Sound_Button_Back" );
    }

    void OnDisable() {
        GameObject go = PopupContainer.GetPopupUI( UIView.OverlayViewName.equip_selected );
        // Restores the equip selection popup only when it is currently showing.
        if( go.activeSelf ) {
            go.GetComponent<EquipSelectPopup>().RestoreCountAndBtn();
        }
    }

    public void SetHighpass( JsonData rewards, int _deltaGold, int _deltaExp, int _deltaLv ) {
        // Here rewards is the JSON parameter, not the GameObject array field.
        rewardList = new JsonData[rewards.Count];

        goldAcquired.text = _deltaGold.ToString();

        mainButton.onClick = new System.Collections.Generic.List<EventDelegate> ();
        backButton.onClick = new System.Collections.Generic.List<EventDelegate> ();

        EventDelegate equipSelectBtnClick = new EventDelegate( this, "BtnClick" );
        mainButton.onClick.Add( equipSelectBtnClick );
        backButton.onClick.Add( equipSelectBtnClick );

        if( _deltaLv != 0 ) {
            // When levels were gained, the gained experience is the rest of the starting level,
            // plus the full amount of each level in between, plus the current experience. At Level
            // 12, Exp 30, _deltaExp 10 and _deltaLv 2, with costs of 100 for level 10 and 120 for
            // level 11, that is 100 - 20 + 120 + 30 = 230.
            int currentExp = MonoSingletonWithCreate<PlayerContext>.GetInstance.Exp - _deltaExp;
            int currentLv = MonoSingletonWithCreate<PlayerContext>.GetInstance.Level - _deltaLv;
            int totalexp;

            totalexp = Singleton<ExperienceInfo>.GetInstance.GetAccoutExp( currentLv.ToString() ) - currentExp;
            for( int i=1; i<_deltaLv; ++i ) {
                totalexp += Singleton<ExperienceInfo>.GetInstance.GetAccoutExp( ( currentLv + i ).ToString() );
            }
            totalexp += MonoSingletonWithCreate<PlayerContext>.GetInstance.Exp;

            accountExp.text = totalexp.ToString();
        }
        else {
            accountExp.text = _deltaExp.ToString();
        }

        accountLv.text = MonoSingletonWithCreate<PlayerContext>.GetInstance.Level.ToString();

        // Copies at most countButton.Length entries and hides every count button, so the animation
        // can reveal them one by one.
        for( int i=0; i<countButton.Length; ++i ) {
            if( i < rewardList.Length ) {
                rewardList[i] = rewards[i];
            }
            
            countButton[i].gameObject.SetActive(false);
        }

        // rewards.Count must not exceed countButton.Length, since the coroutine indexes count
        // buttons by reward index.
        StartCoroutine( HighpassAni( rewards.Count ) );
    }

    IEnumerator HighpassAni( int totalCount ) {
        for (int count=0; count<totalCount; ++count) {
            countButton[count].gameObject.SetActive(true);
            // With firstAni true the slots get their icons and counts but stay hidden, so the loop
            // below can show each one with its scale animation.
            ViewSingleReward (count, true);

            for (int i=0; i<ExJsonData.GetField( rewardList[count], "materials" ).Count; ++i) {
				// Here rewards is the GameObject slot array, and each group must have no more
				// materials than there are slots.
				rewards[i].SetActive (true);
                StartCoroutine (rewards[i].GetComponent<ScaleAnimation> ().Animation ());

                // Once skipAni is set the loop never yields, so the remaining groups appear in the
                // same frame.
                if( !skipAni ) {
                    DarkTonic.MasterAudio.MasterAudio.PlaySound( "Sound_Reward" );
				    yield return new WaitForSeconds( singleRewardDuration );
                }
			}
			
			if( !skipAni ) {
				yield return new WaitForSeconds( rewardAniDuration );
			}
		}

        for( int i=0; i<countButton.Length; ++i ) {
            if( i < rewardList.Length ) {
                EventDelegate onClick = new EventDelegate( this, "ViewSingleReward" );
                onClick.parameters[0].value = i;
                onClick.parameters[1].value = false;
                
                System.Collections.Generic.List<EventDelegate> onClicks = new System.Collections.Generic.List<EventDelegate> ();
                onClicks.Add( onClick );

				countButton[i].onClick = onClicks;

            }
        }

        state = AniState.deadState;
		// Clearing the main button leaves only the back button to close the view.
		mainButton.onClick = new System.Collections.Generic.List<EventDelegate> ();
	}

	/// <summary>
	/// Hides every slot and highlight, then fills one slot per material up to the slot count. The
	/// highlights array must be at least as long as rewards.
	/// </summary>
	public void ViewSingleReward( int rewardIndex, bool firstAni ) {
		ButtonSelected (rewardIndex);
		JsonData materials = ExJsonData.GetField( rewardList[rewardIndex], "materials" );
		
		for (int i=0; i<rewards.Length; ++i) {
			rewards[i].SetActive(false);
			highlights [i].SetActive (false);
		}
		
		for (int i=0; i<rewardCounts.Length; ++i) {
			if (i < materials.Count) {
                if( !firstAni ) {
				    rewards [i].SetActive (true);
                }

				string itemId = ExJsonData.GetField( materials [i], "mbase" ).ToString();
				// Content code 01 loads an equipment icon, and any other code loads a material
				// icon.
				if( ContainerUtil.GetContentsFromItemId( itemId ) == "01" ) { // equipment
					MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon( IconLoader.ICON.EQUIPMENT, Singleton<TELRIVIO.EquipmentBaseInfo>.GetInstance.GetIcon( ExJsonData.GetField( materials[i], "mbase" ).ToString() ), rewardTextures[i] );
			    }
				else { // material
					MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon( IconLoader.ICON.MATERIAL, Singleton<TELRIVIO.MaterialBaseInfo>.GetInstance.GetIcon( ExJsonData.GetField( materials[i], "mbase" ).ToString() ), rewardTextures[i] );
				}
				
				rewardCounts [i].text = ExJsonData.GetField( materials [i], "count" ).ToString ();

				// Marks the slot whose item matches the current target item.
				if( !string.IsNullOrEmpty( Singleton<TargetItemHolder>.GetInstance.TargetItem ) && itemId == Singleton<TargetItemHolder>.GetInstance.TargetItem ) {
					highlights[i].SetActive( true );
				}
			}
		}		
	}

	private void ButtonSelected( int pos ) {
		// Activates only the marker at pos. An out-of-range pos leaves all markers off.
		for (int i=0; i<buttonSelected.Length; ++i) {
			if( i == pos ) {
				buttonSelected [i].SetActive( true );
			}
			else {
				buttonSelected [i].SetActive( false );
			}
		}
	}

    void BtnClick() {
        switch( state ) {
        case AniState.inAnimation:
            // A press during the animation only skips it. A later press closes the view and resets
            // skipAni and state for the next use.
            skipAni = true;
            state = AniState.deadState;
            mainButton.onClick = new System.Collections.Generic.List<EventDelegate> ();
            break;
        case AniState.deadState:
            skipAni = false;
            state = AniState.inAnimation;
			GetComponent<UIView>().CloseUI();
            break;
        }
    }
}
