/*
 * Starts the login scene. Awake builds the StartGame object, and Start runs a coroutine that
 * begins preloading the saved battle deck. It then waits until the shared components report done
 * and the popup loading prefab is loaded, and loads the operating notice UI. Finally it copies the
 * network manager's game and chat server URLs into PlayerPrefs and starts the opening sequence.
 */
using System.Collections;
using System.Collections.Generic;
using TELRIVIO;
using UnityEngine;

public class LoginMode : MonoBehaviour
{
    private const string PREF_IP = "serverIP";
    private const string PREF_CHATURL = "chatServerURL";

    private StartGame startGame;

    private string ServerUrl;
    private string ChatServerURL;

    private void Awake()
    {
        startGame = new StartGame();
    }

    private void Start()
    {
        StartCoroutine(Initialize());
    }

    /// <summary>
    /// Each wait loop checks once per frame and has no time limit, so the coroutine stays suspended
    /// until its condition holds and StartOpening is never reached before that.
    /// </summary>
    private IEnumerator Initialize()
    {
        LoadPlayerDeck();

        SharedComponents sharedComponents = MonoSingletonWithCreate<SharedComponents>.GetInstance;
        while (sharedComponents.done == false)
        {
            yield return null;
        }

        // Initialize is only requested when the loading prefab is absent, so an already loaded
        // prefab is not initialized again.
        if(!MonoSingleton<PopupGenerator>.GetInstance.IsLoadedLoadingPrefab())
        {
            MonoSingleton<PopupGenerator>.GetInstance.Initialize();
            while(!MonoSingleton<PopupGenerator>.GetInstance.IsLoadedLoadingPrefab())
                yield return null;
        }

        MonoSingleton<OperatingNotice>.GetInstance.LoadUI();

        ServerUrl = MonoSingletonWithCreate<NetworkManager>.GetInstance.ServerUrl;
        ChatServerURL = MonoSingletonWithCreate<NetworkManager>.GetInstance.ChatServerUrl;

        // 기존 설정 백업
        PlayerPrefs.SetString(PREF_IP, ServerUrl);
        PlayerPrefs.SetString(PREF_CHATURL, ChatServerURL);

        MonoSingletonWithCreate<NetworkManager>.GetInstance.ServerUrl = ServerUrl;

        startGame.StartOpening();
    }

    /// <summary>
    /// Deck preloading is requested before any of the waits in Initialize.
    /// </summary>
    private void LoadPlayerDeck()
    {
        Debug.Log("LoadPlayerDeck");

        GeneralInfo genInfo = Singleton<GeneralInfo>.GetInstance;
        List<int> playerIDList = new List<int>();        
        string playerDeckStr = PlayerPrefs.GetString("PlayerDeck");
        // A missing or empty "PlayerDeck" preference falls back to the initial character ids from
        // GeneralInfo; otherwise the string is parsed as a JSON integer list such as "[101,102]".
        if (string.IsNullOrEmpty(playerDeckStr))
        {
            playerIDList = genInfo.GetInitCharacterID();
        }
        else
        {
            playerIDList = LitJson.JsonMapper.ToObject<List<int>>(playerDeckStr);          
        }

        BattlePool bp = MonoSingleton<BattlePool>.GetInstance;
        playerIDList.ForEach(id =>
                             {
                                 Debug.LogFormat("Preload Start {0}", id);
                                 // Each character id gets its own cache request, and every
                                 // completion callback flushes the pool's loading time statistics.
                                 bp.CacheForCharacter(id, (instGO) =>
                                                           {
                                                               bp.FlushLoadingTimeStatistics();
                                                               return;
                                                           });
                             });
    }
}
