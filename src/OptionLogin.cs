/*
 * Drives one social-login link button on the options screen for the platform chosen in Target. The
 * button pair shows whether PlayerContext has that platform linked. A click asks the AuthManager
 * to log in or out, with UpdatePlatform as the callback. A successful login is registered with the
 * server. The server's reply either links the platform, offers to switch to the account that
 * already owns it, or reports that another platform is linked. lastAuthResult carries the last
 * successful login from UpdatePlatform to OnChangeAccount.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class OptionLogin : MonoBehaviour, IAuthManagerResult
{
    [SerializeField]
    GameObject LoginBtn;
    [SerializeField]
    GameObject LogoutBtn;

    AuthManager am;

	public AuthManager.LoginTarget Target;

    /// <summary>
    /// Maps Target to the platform string used both in server requests and in PlayerContext; any
    /// other target throws.
    /// </summary>
    string LoginTargetStr
    {
        get
        {
                switch (Target)
                {
                case AuthManager.LoginTarget.NAVER:
                        return "naver";
                    case AuthManager.LoginTarget.FACEBOOK:
                        return "facebook";
                    case AuthManager.LoginTarget.GOOGLEPLAYGAME:
                        return "googleplay";
                    case AuthManager.LoginTarget.GOOGLEPLUS:
                        return "googleplus";
                    case AuthManager.LoginTarget.GAMECENTER:
                        return "ios";
                    default:
                        throw new UnityException("login target doesn't exist");
                }
        }
    }

    void Awake()
    {
        // Target must be one of the five mapped values, because SetUI reads LoginTargetStr before
        // the visibility check below.
        am = AuthManager.Create(Target);
        SetUI();

        List<AuthManager.LoginTarget> targets = new List<AuthManager.LoginTarget>();
        targets.Add(AuthManager.LoginTarget.NAVER);
        targets.Add(AuthManager.LoginTarget.FACEBOOK);
        targets.Add(AuthManager.LoginTarget.GOOGLEPLAYGAME);
        targets.Add(AuthManager.LoginTarget.GOOGLEPLUS);
        // Only these four targets keep the object active, so a GAMECENTER button is hidden even
        // though it has a platform string.
        this.gameObject.SetActive(targets.Contains(Target));
    }

    void SetUI()
    {
        bool isLogin = PlayerContext.GetInstance.LoginActive(LoginTargetStr);
        // Logout button shows while linked and login while not.
        LoginBtn.SetActive(!isLogin);
        LogoutBtn.SetActive(isLogin);
    }

    /// <summary>
    /// Called back by the AuthManager. A null result changes nothing.
    /// </summary>
    void UpdatePlatform(AuthManager.AuthResult result = null)
    {
        if (result != null)
        {
            if (result.login)
            {
                if (result.status)
                {
                    // success
                    lastAuthResult = result;
                    // Registers the platform id and token from this login with the server; the
                    // reply goes to OnResistPlatformLogin.
                    JsonData request = new JsonData();
                    request["login_platform"] = LoginTargetStr;
                    request["login_platform_id"] = result.email;
                    request["login_platform_access_token"] = result.accessToken;
                    NetworkManager.GetInstance.RequestProtocol2("regist_platform_login", request, OnResistPlatformLogin, OnFailedResistPlatformLogin,true,true);
                }
                else
                {
                    // fail
                    lastAuthResult = null;
                    MonoSingleton<PopupGenerator>.GetInstance.SetPopup(new PopUpInfo() { msgKey = "Common_SNS_Fail", msgIsKey = true, btnKey = "Common_Button_Confirm", btnIsKey = true });
                }
            }
            else
            {
                // A logout result only clears lastAuthResult.
                lastAuthResult = null;
            }
        }
    }

    void OnResistPlatformLogin(JsonData data)
    {
        // An empty msg means the link succeeded. Two known texts select the other popups, and any
        // other text shows nothing.
        string msg = data["msg"].ToString();

        if (string.IsNullOrEmpty(msg))
        {
            PopupUI popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
            popup.SetPopup("Common_SNS_Success", "Common_Button_Confirm");
            PlayerContext.GetInstance.AddPlatform(LoginTargetStr);
            SetUI();
        }
        else if (msg == "already registered another id")
        {
            string aname = data["aname"].ToString();
            PopupUI popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
            // The confirm button calls OnChangeAccount by method name through EventDelegate, so
            // that method must keep its name.
            popup.SetPopup(string.Format(TELRIVIO.Locale.GetInstance.GetValue("Common_SNS_AutoLogin"), aname),
                "Common_Button_Confirm", new EventDelegate(this, "OnChangeAccount"));
        }
        else if (msg == "already registered")
        {
            PopupUI popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
            popup.SetPopup("Common_SNS_OtherSNSLink", "Common_Button_Confirm");
        }
    }

    void OnChangeAccount()
    {
        JsonData request = new JsonData();
        request["login_platform"] = LoginTargetStr;
        // Reuses the credentials from the last successful login in UpdatePlatform to sign in as
        // the account already tied to this platform. The response goes to
        // Opening.StaticResponseLogin, and no failure handler is given.
        request["login_platform_id"] = lastAuthResult.email;
        request["login_platform_access_token"] = lastAuthResult.accessToken;
        request["xigncode_cookie"] = NetworkManager.GetInstance.GetXignCode;
        NetworkManager.GetInstance.RequestProtocol2("login", request, Opening.StaticResponseLogin,null,true,true);
    }

    void OnFailedResistPlatformLogin(string msg)
    {
        Debug.Log(msg);
    }

    AuthManager.AuthResult lastAuthResult;

    public void LoginClick()
    {
        // Passes the GameObject's name, with UpdatePlatform as the result callback.
        am.Login(this.name, UpdatePlatform);
    }

    public void LogoutClick()
    {
		am.Logout(this.name, UpdatePlatform);
    }

    /// <summary>
    /// These public methods hand a JSON result string to am. Naver, Play Games and Google Plus each
    /// get one login entry and one logout entry.
    /// </summary>
    public void OAuthNaverLoginResult(string resultJson)
    {
        am.OnLoginResult(resultJson);
    }

    public void OAuthNaverLogoutResult(string resultJson)
    {
        am.OnLogoutResult(resultJson);
    }

    public void OAuthGPGLoginResult(string resultJson)
    {
        am.OnLoginResult(resultJson);
    }

    public void OAuthGPGLogoutResult(string resultJson)
    {
        am.OnLogoutResult(resultJson);
    }

    public void OAuthGooglePlusLoginResult(string resultJson)
    {
        am.OnLoginResult(resultJson);
    }

    public void OAuthGooglePlusLogoutResult(string resultJson)
    {
        am.OnLogoutResult(resultJson);
    }
}
