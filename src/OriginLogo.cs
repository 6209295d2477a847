/*
 * Shows a logo for at least three seconds while the "boracay" protocol is requested, then fades
 * the textures out and loads the next scene. FadeOut sends the request and starts WaitLogo, which
 * polls LogoFinished. onSucceedBoracay stores the server addresses and sets GoToDownload by
 * comparing asset versions. FadeOut waits for ReceivedBoracay before fading, and a failed request
 * is sent again, so the fade waits until a reply arrives.
 */
using System.Collections;
using LitJson;
using UnityEngine;

public class OriginLogo : MonoBehaviour
{
    [SerializeField]
    private UITexture[] Textures;

    private bool LogoFinished;

    private bool GoToDownload;
    private bool ReceivedBoracay;

    private void Start()
    {
        StartCoroutine(FadeOut());
    }

    private IEnumerator FadeOut()
    {
        JsonData data = new JsonData();
        NetworkManager.GetInstance.RequestProtocol2("boracay", data, onSucceedBoracay, FailMsg, false, true);

        StartCoroutine(WaitLogo());

        LogoFinished = false;
        yield return new WaitForSeconds(3f);
        while (!ReceivedBoracay)
            yield return null;

        float startTime = Time.time;
        // t grows at half the elapsed seconds, so alpha falls from 1 to 0 over about two seconds;
        // after one second, alpha is 0.5.
        float t = (Time.time - startTime) * 0.5f;
        while (t <= 1f)
        {
            foreach (UITexture tex in Textures)
                tex.color = new Color(1f, 1f, 1f, 1f - t);
            t = (Time.time - startTime) * 0.5f;
            yield return null;
        }

        // The last pass of the loop can leave alpha slightly above zero, so it is set to exactly
        // zero here.
        foreach (UITexture tex in Textures)
            tex.color = new Color(1f, 1f, 1f, 0f);

        LogoFinished = true;
    }

    private IEnumerator WaitLogo()
    {
        while (!LogoFinished)
            yield return null;
        if (GoToDownload)
        {
            SceneChangeWatcher.GetInstance.LoadLevelAdditiveAsync("download");
        }
        else
        {
            Debug.Log("asset is up to date.");
            DownloadAssets.LoadLevel();
        }
    }

    public void onSucceedBoracay(JsonData data)
    {
        ReceivedBoracay = true;
        Boracay.GetInstance.HostAddress = (string)data.GetField("url");
        string sServerUrl = (string)data.GetField("game_server_url");
        NetworkManager.GetInstance.ServerUrl = sServerUrl;
        string chatUrl = (string)data.GetField("chat_server_url");
        NetworkManager.GetInstance.ChatServerUrl = chatUrl;

        Boracay.GetInstance.Level = (int)data.GetField("level");

        int iAssetVersion = -1;
        if (data.HasField("asset_version"))
            iAssetVersion = (int)data.GetField("asset_version");

        // A missing asset_version stays -1 and always leads to the download scene; otherwise the
        // download runs only when the versions differ, such as 5 stored and 6 received.
        GoToDownload = iAssetVersion == -1 || (Boracay.GetInstance.AssetVersion != iAssetVersion);

        // Stored only after the comparison, because the comparison needs the previous value.
        Boracay.GetInstance.AssetVersion = iAssetVersion;
    }

    public void FailMsg(string failMsg)
    {
        Debug.Log(failMsg);
        // Asked again: the next scenes need the addresses this reply carries.
        NetworkManager.GetInstance.RequestProtocol2("boracay", new JsonData(), onSucceedBoracay, FailMsg, false, true);
    }
}
