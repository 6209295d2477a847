/*
 * Shows a platform sprite only while the player has no active linked login platform. It hides
 * itself in Awake when the player context is missing or a platform is active, and again when a
 * platform is added while it is enabled.
 */
using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class PlatformIcon : MonoBehaviour
{

    void Awake()
    {
        var spriteTex = GetComponent<UISprite>();
        spriteTex.spriteName = "googlegame";

        if (!PlayerContext.HasInstance || PlayerContext.GetInstance.LoginPlatforms.ActiveCount() > 0)
            gameObject.SetActive(false);
    }

    void OnEnable()
    {
        if (PlayerContext.HasInstance)
            PlayerContext.GetInstance.OnAddLoginPlatform += OnAddLoginPlatform;
    }

    void OnDisable()
    {
        if (PlayerContext.HasInstance)
            PlayerContext.GetInstance.OnAddLoginPlatform -= OnAddLoginPlatform;
    }

    private void OnAddLoginPlatform()
    {
        gameObject.SetActive(false);
    }
}
