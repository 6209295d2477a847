/*
 * Runs the mailbox screen. It fetches the mail list from the server into MailInfo objects and
 * hands them by index to the mail item views and to ReceivedMailWindow. It records which mails had
 * their rewards claimed. When the screen is disabled, it removes those mails and any expired ones
 * from both the list and the view, then clears the mail highlight if nothing is unread. The fetch
 * fills only the normal list; the guild list is only read.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using LitJson;

public class MailUI : MonoBehaviour {

    public enum MailType {
		normal = 0,
		guild = 1,
	}
	
	/// <summary>
	/// Holds one mail parsed from a server JSON entry. A ReceivedReward flag set to false is added
	/// into the reward object so claiming can be tracked on the client.
	/// </summary>
	public class MailInfo {
		public int id;
		public string sender_name;
		public string title;
		public string contents;
		public JsonData reward;
		public string etime;
		public bool newMail;
		
		public MailInfo( JsonData data ) {
			id				= (int)data[ "mid" ];
			sender_name		= data[ "sender_name" ].ToString( );
			title			= data[ "title" ].ToString( );
			contents		= data[ "contents" ].ToString( );
			reward			= data[ "reward" ];
			if ( reward != null ) {
				ExJsonData.AddField( reward, "ReceivedReward", false );
			}
			etime			= data[ "etime" ].ToString( );
			// A mail counts as new when the server sent no read_time.
			newMail			= ( data[ "read_time" ] == null ) ? true : false;
		}
		
		/// <summary>
		/// True only for a mail whose reward has been claimed; a mail with no reward is never
		/// reported.
		/// </summary>
		public bool IsDeleteMail( ) {
			if ( reward == null ) {
				return false;
			}
			return ( bool )( reward[ "ReceivedReward" ] );
		}

        /// <summary>
        /// True only for a reward mail not yet claimed, so a mail without a reward never offers a
        /// claim.
        /// </summary>
        public bool ExistReceiveReward() {
            if ( reward != null && !(bool)(reward[ "ReceivedReward" ])) {
				return true;
			}
			return false;
        }
		
		public void ReceiveReward( ) {
			if ( reward != null ) {
				reward[ "ReceivedReward" ] = true;
			}
		}
		
		public void ReadMail( ) {
			newMail = false;
		}
	}
	

    																			/** 일반 우편 */
	public MailItems normalMail;
	
	public GameObject NotExistMailMsg;
	private MailItems currentMailBox;

	private List<MailInfo> normalMailList = new List<MailInfo>( );
	private List<MailInfo> guildMailList = new List<MailInfo>( );
	private List<int> deleteNormalMailList = new List<int>( );
	private List<int> deleteGuildMailList = new List<int>( );

	/// <summary>
	/// Forces a fetch on the first open. After the first response, later opens fetch only when the
	/// caller reports new mail.
	/// </summary>
	private bool firstOpen = true;

	public void SelectMailBox( MailItems mailItems ) {

		currentMailBox = mailItems;
	}

	/// <summary>
	/// index refers to the current box's list. It is queued for removal on disable, and the reward
	/// is marked claimed right away so the window will not offer it again.
	/// </summary>
	public void ReseveDeleteMail( int index ) {

		if ( currentMailBox.mailType == MailType.normal ) {

			deleteNormalMailList.Add( index );
		} else if ( currentMailBox.mailType == MailType.guild ) {

			deleteGuildMailList.Add( index );
		}

		MailList( currentMailBox.mailType )[ index ].ReceiveReward( );
	}

    /// <summary>
    /// Stops at the last mail: with 5 mails, index 4 returns and index 3 opens index 4.
    /// </summary>
    public void NextMailToIndex(int mailIndex) {
		if ( ReceivedMailCount( ) - 1 <= mailIndex ) {
			return;
		}
		currentMailBox.NextMail(mailIndex + 1);
    }

	public void OpenUI( bool existNewMail  ) {
		gameObject.SetActive( true );
		FetchMailList( existNewMail );
	}

	
	private void FetchMailList( bool newMail) {

		NotExistMailMsg.SetActive( false );

        if ( firstOpen || newMail) {
            var networkManager = MonoSingletonWithCreate<NetworkManager>.GetInstance;
			networkManager.RequestProtocol2("get_mail_list", new JsonData(), ReceiveMailList, FailFetchMailList, false, false);
        } else if ( normalMailList.Count == 0 ) {
			NotExistMailMsg.SetActive( true );
		}
	}

	/// <summary>
	/// Replaces the normal list with the server's list. The first response shows the empty message
	/// when there is no mail; later ones ask the scroll view to refresh its rows.
	/// </summary>
	private void ReceiveMailList( JsonData data ) {
		
		if ( data == null ) {
			return;
		}

		normalMailList.Clear( );

		JsonData mailList = data[ "mail_list" ];
		foreach ( JsonData d in mailList.GetList( ) ) {
			
			normalMailList.Add( new MailInfo( d ) );
		}

		if ( !firstOpen ) {
			normalMail.customScrollView.DataUpdated( );
		} else {
			firstOpen = false;
			if ( normalMailList.Count == 0 ) {
				NotExistMailMsg.SetActive( true );
			}
		}

		normalMail.gameObject.SetActive( true );
	}
	
	private void FailFetchMailList(string msg) {
		
	}

	private void DeleteMails( ) {

		deleteNormalMailList.Sort( );
		for ( int i = 0; i < deleteNormalMailList.Count; ++i ) {
			// Each earlier removal shifts later items down by one. Queued indices 2 and 5 become
			// RemoveAt(2) then RemoveAt(4). The indices are sorted ascending first.
			int index = deleteNormalMailList[ i ] - i;
			if ( index < 0 || index >= normalMailList.Count ) {
				continue;
			}
			normalMailList.RemoveAt( index );
		}
		
		// The view receives the same sorted original indices, not the shifted ones used above.
		normalMail.DeleteMailItems( deleteNormalMailList.ToArray( ) );
		deleteNormalMailList.Clear( );

        ExpireMailList();
	}

    /// <summary>
    /// Collects indices in ascending order and removes from the end so earlier indices stay valid,
    /// e.g. [1, 3] removes 3 then 1. A mail expires once now is strictly later than its etime.
    /// </summary>
    private void ExpireMailList() {
		var date = MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime;
		List<int> deleteIndexList = new List<int>( );
		for (int i = 0; i < normalMailList.Count; ++i) {
			MailInfo mail = normalMailList[i];
			System.DateTime expireDate = SJTimer.ParseDateTime(mail.etime);
			if (date.Ticks > expireDate.Ticks) {
				deleteIndexList.Add(i);
			}
		}
		if (deleteIndexList.Count > 0) {
			for (int i = deleteIndexList.Count - 1; i >= 0; --i) {
				normalMailList.RemoveAt(deleteIndexList[i]);
			}
			
			normalMail.DeleteMailItems(deleteIndexList.ToArray());
		}

    }

	/// <summary>
	/// Linear search by server id; outputMail is left unchanged when nothing matches.
	/// </summary>
	public bool FindMail(MailType mailType, int id, ref MailInfo outputMail) {

		List<MailInfo> selectedMailList =  MailList( mailType );

		foreach( MailInfo mi in selectedMailList ) {
			if( mi.id == id ) {
				outputMail = mi;
				return true;
			}
		}

		return false;
	}
	
	public MailInfo GetMailInfo( int mailIndex ) {
		return GetMailInfo( currentMailBox.mailType, mailIndex );
	}
		
	private MailInfo GetMailInfo( MailType mailType, int mailIndex ) {
		
		List<MailInfo> selectedMailList = MailList( mailType );
		// The List indexer throws ArgumentOutOfRangeException for an index outside the list.
		return selectedMailList[ mailIndex ];
	}
    
    public int ReceivedMailCount() {
        return MailList(currentMailBox.mailType).Count;
    }

	/// <summary>
	/// Only the normal list is checked when deciding whether to turn the highlight off.
	/// </summary>
	private void CheckAllReadMaillist( ) {

		bool existNewMail = false;
		foreach ( MailInfo mailInfo in normalMailList ) {
			if ( mailInfo.newMail ) { 
				existNewMail = true;
				break;
			}
		}
		if ( !existNewMail ) {
			Singleton<TELRIVIO.HighLightManager>.GetInstance.MailOff( );
		}
	}

	private List<MailInfo> MailList( MailType mailType ) {
		if ( mailType == MailType.normal ) {
			return normalMailList;
		}
		return guildMailList;
	}


    private void Awake() {
        // The normal box is the default until SelectMailBox is called.
        currentMailBox = normalMail;
        UIView view = base.GetComponent<UIView>();
        view.onOpenUI += PlayOpenSound;
        view.onRestoreUI += PlayOpenSound;
        view.onCloseUI += PlayCloseSound;
        view.onCacheUI += PlayCloseSound;
        PlayOpenSound();
    }

    private void PlayOpenSound() {
        MasterAudio.PlaySound("Sound_Popup01");
    }

    private void PlayCloseSound() {
        MasterAudio.PlaySound("Sound_Popup01");
    }

    private void OnEnable() {
        Singleton<GoogleAnalyticsLog>.GetInstance.EnterPageView(GoogleAnalyticsLog.PageView.mailbox);
    }

    private void OnDisable() {
        // Deletion runs before the unread check, so removed mails are not counted.
        DeleteMails( );
		CheckAllReadMaillist();
    }

    private void OnDestroy() {
        normalMail = null;
        normalMailList = null;
        guildMailList = null;
        deleteNormalMailList = null;
        deleteGuildMailList = null;
    }
}
