/// <summary>
/// The receivers the sign-in services answer by name (see AuthManager); each passes the JSON on
/// to its AuthManager.
/// </summary>
public interface IAuthManagerResult
{
	void OAuthNaverLoginResult(string resultJson);
	void OAuthNaverLogoutResult(string resultJson);
	void OAuthGPGLoginResult(string resultJson);
	void OAuthGPGLogoutResult(string resultJson);
	void OAuthGooglePlusLoginResult(string resultJson);
	void OAuthGooglePlusLogoutResult(string resultJson);
}
