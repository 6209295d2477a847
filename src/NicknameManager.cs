/*
 * Runs the nickname entry screen from opening to a successful registration. OpenUI shows the
 * object and stores a close callback. SubmitNickName rejects names outside 2–8 characters or names
 * that contain a slang-list entry, and otherwise sends a "regist_aname" request. Response stores
 * the accepted name, runs the callback and destroys the object. OnFailed shows an error popup. The
 * slang list is read from disk once and cached in slangFilterStr until a registration succeeds.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

public class NicknameManager : MonoBehaviour {



	/// <summary>
	/// Callback run by Response just before the object is destroyed; it may stay null.
	/// </summary>
	private Action CloseEvent;
	/// <summary>
	/// Cached slang list text; an empty value makes ValidateNickName reload it from disk.
	/// </summary>
	private string slangFilterStr = string.Empty;

	public  void OpenUI(Action endCallback)
	{
		gameObject.SetActive(true);

		CloseEvent = endCallback;
	}

	/// <summary>
	/// Length is checked first, so the slang file is not read for names that are too short or too
	/// long.
	/// </summary>
	public  void SubmitNickName(string name)
	{
		if(name.Length < 2 || name.Length > 8 ) {
			PopupContainer.GetPopupUI(UIView.OverlayViewName.simple_popup).GetComponent<SimplePopupUI>().SetSimplePopup("PopUp_Error_IdLength", Vector3.zero);			
		}
		else if(!ValidateNickName(name))
		{
			PopupContainer.GetPopupUI(UIView.OverlayViewName.simple_popup).GetComponent<SimplePopupUI>().SetSimplePopup("PopUp_Error_Invalid_Name", Vector3.zero);
		}
		else {


			
			LitJson.JsonData data = new LitJson.JsonData();
			data["aname"] = name;
			
			NetworkManager netMgr = MonoSingletonWithCreate<NetworkManager>.GetInstance;
			netMgr.RequestProtocol2("regist_aname", data, Response, OnFailed);
		}
	}

	/// <summary>
	/// Returns false if any non-empty line of the slang list appears in the name, and also if the
	/// list file is missing, which shows the invalid-name popup.
	/// </summary>
	private bool ValidateNickName(string name)
	{
			string lowerName = name.ToLower();
			string upperName = name.ToUpper();

			if(string.IsNullOrEmpty(slangFilterStr))
			{
				string path = AssetBundleManager.GetDataLoadPath("SlangFilter", "txt");
				
				if(File.Exists(path) == false)
					return false;
				
				byte[] slangFilter = File.ReadAllBytes(path);
				
				// The file is decrypted only when the "Data" bundle type is not local.
				if(AssetBundleManager.IsAssetBundleTypeLocal("Data") == false)
					slangFilter = Cryptography.Decrypt(slangFilter);
				
				slangFilterStr = Encoding.UTF8.GetString(slangFilter);
			}
			
			using (var strReader = new StringReader(slangFilterStr))
			{
				string readStr = strReader.ReadLine();
				while(readStr != null)
				{
					// Each line is searched for in both the lower-cased and the upper-cased name,
					// so an entry "abc" matches the name "xAbC" through the lower-cased copy.
					if(readStr.Length > 0 && (lowerName.IndexOf(readStr) != -1 || upperName.IndexOf(readStr) != -1))
						return false;
					
					readStr = strReader.ReadLine();
				}
			}
		
		return true;
	}

	public  void Response(LitJson.JsonData data)
	{
		MonoSingletonWithCreate<PlayerContext>.GetInstance.firstLogin = true; //혹시나 해서 넣었습니다
		// Clearing the cache makes the next screen reload the list from disk.
		slangFilterStr = string.Empty;

		MonoSingletonWithCreate<PlayerContext>.GetInstance.UserName = (string) LitJson.ExJsonData.GetField(data, "aname");
		gameObject.SetActive(false);

		// The callback runs after the object is deactivated and before it is destroyed.
		if(CloseEvent != null)
			CloseEvent();

		Destroy(gameObject);
	}

	public  void OnFailed(string msg)
	{
		// Only the server message "existed aname" gets its own popup; any other failure shows the
		// invalid-name popup.
		if(msg == "existed aname") {
			PopupContainer.GetPopupUI(UIView.OverlayViewName.simple_popup).GetComponent<SimplePopupUI>().SetSimplePopup("PopUp_Error_Already_Registered_Name", Vector3.zero);				
		}
		else {
			PopupContainer.GetPopupUI(UIView.OverlayViewName.simple_popup).GetComponent<SimplePopupUI>().SetSimplePopup("PopUp_Error_Invalid_Name", Vector3.zero);
		}
	}
}
