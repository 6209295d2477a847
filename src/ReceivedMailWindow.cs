/*
 * Shows one mail in detail. OpenUI resets the attachment slots, reads the MailInfo by index from
 * mailUI, marks it read and shows its title and body. If the reward is unclaimed, it fills the
 * slots and turns the button into a claim button. Claiming sends receive_mail with the mail's
 * server id. On success it plays the reward animation before hiding the window, and queues the
 * mail's index for deletion in MailUI.
 */
using UnityEngine;
using System.Collections;
using LitJson;

public class ReceivedMailWindow : MonoBehaviour {

	public UILabel titleLabel;
	public UILabel contentsLabel;
	/// <summary>
	/// The number of slots caps how many reward entries can be shown.
	/// </summary>
	public MailAttachedItem[] attachedItems;
    public UILabel confirmLabel;
	public Collider btnColider;
	
	public MailUI mailUI;
	/// <summary>
	/// Server mail id sent with receive_mail; mailIndex is the list position passed back to MailUI.
	/// </summary>
	int mid;
	int mailIndex;
	/// <summary>
	/// Decides whether the button claims the reward or closes the window.
	/// </summary>
	bool attachedMail;


	/// <summary>
	/// Needs mailUI assigned and its current box chosen, since the mail is looked up by index in
	/// that box.
	/// </summary>
	public void OpenUI( int mailIndex ) {
		gameObject.SetActive( true );
		for ( int i = 0; i < attachedItems.Length; ++i ) {
			attachedItems[ i ].Reset( );
		}

		MailUI.MailInfo selectedMail = mailUI.GetMailInfo( mailIndex );
		selectedMail.ReadMail( );
		
		this.mailIndex = mailIndex;

		mid = selectedMail.id;
		titleLabel.text = selectedMail.title;
		contentsLabel.text = selectedMail.contents;
		btnColider.enabled = true;
		
		if ( selectedMail.ExistReceiveReward( ) ) {
			ParseReward( selectedMail.reward );
			confirmLabel.text = Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_Button_Reward");
			attachedMail = true;
        } else {
			attachedMail = false;
            confirmLabel.text = Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_Button_Close");
		}
	}

	/// <summary>
	/// Sets mailUI to null, so it must be assigned again before the next OpenUI.
	/// </summary>
	public void ClearUI( ) {
		for ( int i = 0; i < attachedItems.Length; ++i ) {
			attachedItems[ i ].Reset( );
		}

		titleLabel.text			= string.Empty;
		contentsLabel.text		= string.Empty;
        confirmLabel.text = string.Empty;
        btnColider.enabled		= false;
		mailUI = null;
	}

    public void ClickReceiveBtn()
    {
		if ( attachedMail ) {
			ReceiveMail( );	
		} else {
            gameObject.SetActive( false );
		}
    }
	
	
	
		
	void ReceiveMail( ) {
		
        JsonData param = new JsonData();
        param["mid"] = mid;
        var networkManager = MonoSingletonWithCreate<NetworkManager>.GetInstance;
		networkManager.RequestProtocol2("receive_mail", param, Success, Fail, true, true);
	}
    
    /// <summary>
    /// Clearing attachedMail makes a second click close the window instead of claiming again. Gold
    /// is reported to analytics only when the reward holds a gold field.
    /// </summary>
    void Success(JsonData data)
    {
        StartCoroutine( ShowReward( data ) );
		
		mailUI.ReseveDeleteMail( mailIndex );

		attachedMail = false;
		
		if ( ExJsonData.HasField( data, "reward" ) && ExJsonData.HasField( data[ "reward" ], "gold" ) ) {
			Singleton<GoogleAnalyticsLog>.GetInstance.EarnGoldMail( (int)data[ "reward" ][ "gold" ] );
		}
    }

	/// <summary>
	/// Hides the window only after the reward animation coroutine has finished.
	/// </summary>
	private IEnumerator ShowReward( JsonData data ) {
		
		GameObject go = PopupContainer.GetPopupUI( UIView.OverlayViewName.reward_list );
		go.GetComponent<UIView>().OpenUI();

		yield return StartCoroutine( go.GetComponent<RewardList>().SetRewardAni( ExJsonData.GetField(data, "reward"), null ) );
		gameObject.SetActive( false );

	}

    void Fail(string msg)
    {

    }

    /// <summary>
    /// Fills slots in a fixed order: heroes, materials, gold, carat, stamina, medal, then gcoin. It
    /// stops once every slot is used, e.g. with 4 slots, 2 heroes and 3 materials show 2 heroes and
    /// 2 materials, and the rest are not shown.
    /// </summary>
    private void ParseReward(JsonData data)
    {
        var index = 0;
        var heroes = data["heroes"];
        if (heroes != null)
        {
            foreach(JsonData hero in heroes.GetList())
            {
                // Each hero entry is a bare id used to find its icon.
                var heroId = (int)hero;
                MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(heroId.ToString()), attachedItems[index].textureIcon);
                index++;
                if(index == attachedItems.Length)
                    return;
            }
        }
        var materials = data["materials"];
        if (materials != null)
        {
            foreach (JsonData ritem in materials.GetList())
            {
                var itemId = (int)ritem["base"];
                var itemAmount = (int)ritem["amount"];
                // Items whose content code is "01" take their icon from the equipment table; all
                // others use the material table.
                if (ContainerUtil.GetContentsFromItemId(itemId.ToString()) == "01")
                {
                    
                    MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT
                    , Singleton<TELRIVIO.EquipmentBaseInfo>.GetInstance.GetIcon(itemId.ToString())
                    , attachedItems[index].textureIcon);
                }
                else
                {
                    MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL
                    , Singleton<TELRIVIO.MaterialBaseInfo>.GetInstance.GetIcon(itemId.ToString())
                    , attachedItems[index].textureIcon);
                }
                attachedItems[index].SetItemIconTexture();
                attachedItems[index].SetItemAmount(itemAmount);
                index++;
                if (index == attachedItems.Length)
                    return;                
            }
        }
		
		// Currency rewards use a named sprite plus an amount instead of a loaded texture.
		JsonData goldJson = data[ "gold" ];
		if ( goldJson != null ) {
			int gold = ( int )goldJson;
			attachedItems[ index ].SetItemIconSprite( "Gold" );
			attachedItems[ index ].SetItemAmount( gold );
			index++;
			if ( index == attachedItems.Length ) {
				return;
			}
		}
		
		JsonData caratJson = data[ "carat" ];
		if ( caratJson != null ) {
			int carat = ( int )caratJson;
			attachedItems[ index ].SetItemIconSprite( "Carat" );
			attachedItems[ index ].SetItemAmount( carat );
			index++;
			if ( index == attachedItems.Length ) {
				return;
			}
		}

		JsonData staminaJson = data[ "stamina" ];
		if ( staminaJson != null ) {
			int stamina = ( int )staminaJson;
			attachedItems[ index ].SetItemIconSprite( "Stamina" );
			attachedItems[ index ].SetItemAmount( stamina );
			index++;
			if ( index == attachedItems.Length ) {
				return;
			}
		}

		JsonData medalJson = data[ "medal" ];
		if ( medalJson != null ) {
			int medal = ( int )medalJson;
			attachedItems[ index ].SetItemIconSprite( "Medal" );
			attachedItems[ index ].SetItemAmount( medal );
			index++;
			if ( index == attachedItems.Length ) {
				return;
			}
		}

		JsonData gcoinJson = data[ "gcoin" ];
		if ( gcoinJson != null ) {
			int gcoin = ( int )gcoinJson;
			attachedItems[ index ].SetItemIconSprite( "GCoin" );
			attachedItems[ index ].SetItemAmount( gcoin );
			index++;
			if ( index == attachedItems.Length ) {
				return;
			}
		}
    }
    void Awake()
    {
    }

    void OnDisable()
    {
    }

    void OnDestroy()
    {
        
    }
}
