using System;
using LitJson;
using SignIn;

/// <summary>
/// The game's wrapper around the platform sign-in services. Login and Logout hand the request to
/// the service with the name of the object that receives its answer. The answer comes back as
/// JSON ({"status", "email", "access_token"}) through that object's OAuth...Result method, which
/// passes it to OnLoginResult or OnLogoutResult, and the callback given to Login or Logout gets it
/// as an AuthResult.
/// </summary>
public class AuthManager
{
	public enum LoginTarget
	{
		NAVER,
		FACEBOOK,
		GOOGLEPLAYGAME,
		GOOGLEPLUS,
		GAMECENTER
	}

	public class AuthResult
	{
		/// <summary>True for a login answer, false for a logout answer.</summary>
		public bool login;
		/// <summary>True when the service did what was asked.</summary>
		public bool status;
		public string email;
		public string accessToken;
	}

	public LoginTarget Target { get; private set; }

	private Action<AuthResult> onResult;

	private AuthManager(LoginTarget target)
	{
		Target = target;
	}

	public static AuthManager Create(LoginTarget target)
	{
		return new AuthManager(target);
	}

	/// <summary>
	/// The service's name and the receiver method prefix the answer is sent to, e.g. NAVER answers
	/// OAuthNaverLoginResult. OptionLogin receives Naver, Google Play Games and Google+; Facebook's
	/// SDK answers this manager's own delegate.
	/// </summary>
	string ServiceName
	{
		get
		{
			switch (Target)
			{
			case LoginTarget.NAVER: return "naver";
			case LoginTarget.FACEBOOK: return "facebook";
			case LoginTarget.GOOGLEPLAYGAME: return "googleplay";
			case LoginTarget.GOOGLEPLUS: return "googleplus";
			default: return "gamecenter";
			}
		}
	}

	string ReceiverPrefix
	{
		get
		{
			switch (Target)
			{
			case LoginTarget.NAVER: return "OAuthNaver";
			case LoginTarget.GOOGLEPLAYGAME: return "OAuthGPG";
			case LoginTarget.GOOGLEPLUS: return "OAuthGooglePlus";
			default: return "OAuthGameCenter";
			}
		}
	}

	/// <summary>
	/// Only one callback is kept, so a second request before the answer replaces the first.
	/// </summary>
	public void Login(string callbackObjectName, Action<AuthResult> callback)
	{
		onResult = callback;
		if (Target == LoginTarget.FACEBOOK)
			SignInService.Login(ServiceName, OnLoginResult);
		else
			SignInService.Login(ServiceName, callbackObjectName, ReceiverPrefix + "LoginResult");
	}

	public void Logout(string callbackObjectName, Action<AuthResult> callback)
	{
		onResult = callback;
		if (Target == LoginTarget.FACEBOOK)
			SignInService.Logout(ServiceName, OnLogoutResult);
		else
			SignInService.Logout(ServiceName, callbackObjectName, ReceiverPrefix + "LogoutResult");
	}

	public void OnLoginResult(string resultJson)
	{
		Deliver(ToResult(resultJson, true));
	}

	public void OnLogoutResult(string resultJson)
	{
		Deliver(ToResult(resultJson, false));
	}

	AuthResult ToResult(string resultJson, bool login)
	{
		JsonData json = JsonMapper.ToObject(resultJson);

		AuthResult result = new AuthResult();
		result.login = login;
		result.status = (bool)json["status"];
		// Absent fields read as null.
		result.email = json["email"] != null ? json["email"].ToString() : null;
		result.accessToken = json["access_token"] != null ? json["access_token"].ToString() : null;
		return result;
	}

	void Deliver(AuthResult result)
	{
		Action<AuthResult> callback = onResult;
		onResult = null;
		if (callback != null)
			callback(result);
	}
}
