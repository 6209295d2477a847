/*
 * While enabled, freezes battle by forcing GameSpeed to 0 every frame. It shows a 1280x800 dark
 * overlay with a clear rectangle over EvenColliderGo's box collider and plays a UI effect.
 * TutorialAction restores the current speed, casts TargetBc's ultimate skill and deactivates this
 * object, and OnDisable then returns the effect to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CinematicBattleTutorial : MonoBehaviour
{
    public enum TutorialBehaviorState
    {
        CastUltimateSkill
    }

    public TutorialBehaviorState State;

    public BattleCharacter TargetBc;

    public FxPanel fxPanel;
    public UIFxController controller;
    public Vector3 EffPos;
    public UITexture BlockTexture;
    public GameObject EvenColliderGo;

    private CharacterFxInst LoadedFx;
    void OnEnable()
    {
        // The effect arrives through the callback, and LoadedFx is set only once it has loaded.
        fxPanel.GetUIFx("ui_icon_character_00", delegate(CharacterFxInst loaded)
        {
            loaded.gameObject.SetActive(true);
            loaded.transform.localPosition = EffPos;
            loaded.transform.localScale = new Vector3(2f, 2f, 2f);
            loaded.Init();
            loaded.Play(controller, CharacterFxControlListenOption.All, false, false);
            LoadedFx = loaded;
        });

        Texture2D blockTextrue = new Texture2D(1280, 800);

        // Black at alpha 180/255, about 0.71.
        Color blockColor = new Color(0 / 255f, 0 / 255f, 0 / 255f, 180 / 255f);
        Vector3 colliderSize = EvenColliderGo.GetComponent<BoxCollider>().size;
        Vector3 colliderPos = EvenColliderGo.transform.localPosition;
        // Collider local coordinates are treated as pixels from the texture centre: position
        // (100,-50) and size (200,100) give start (640,300), clearing columns 640 to 840 and rows
        // 300 to 400.
        float startPosX = (blockTextrue.width / 2) + (colliderPos.x - (colliderSize.x / 2.0f));
        float startPosY = (blockTextrue.height / 2) + (colliderPos.y - (colliderSize.y / 2.0f));
        Vector2 startPos = new Vector2(startPosX, startPosY);

        for (int w = 0; w < 1280; ++w)
        {
            for (int h = 0; h < 800; ++h)
            {
                blockTextrue.SetPixel(w, h, blockColor);
                // Both rectangle edges are inclusive, and the dark pixel written just before is
                // overwritten with full transparency.
                if (w >= startPos.x && w <= startPos.x + colliderSize.x && h >= startPos.y && h <= startPos.y + colliderSize.y)
                {
                    blockTextrue.SetPixel(w, h, new Color(0, 0, 0, 0));
                }
            }
        }

        blockTextrue.Apply();

        BlockTexture.mainTexture = blockTextrue;

        StartCoroutine("TimeStop");
    }

    void OnDisable()
    {
        if (LoadedFx != null)
        {
            BattlePool.GetInstance.DestroyCharacterFx(LoadedFx);
        }
        LoadedFx = null;
    }

    private IEnumerator TimeStop()
    {
        // Rewriting the speed every frame overrides anything else that changes it until
        // TutorialAction stops this coroutine by name.
        while (true)
        {
            BattleTimeScaleManager.GetInstance.GameSpeed = 0f;
            yield return null;
        }
    }

    public void TutorialAction()
    {
        StopCoroutine("TimeStop");
        BattleTimeScaleManager.GetInstance.GameSpeed = BattleTimeScaleManager.GetInstance.CurrentGameSpeed;

        // Picks the first skill whose type is the ultimate skill state.
        BattleCharacterSkillInst ultimateSkill = TargetBc.Skills.Items.Find(s => s.Data.SkillType == BattleCharacterSM.State.UltimateSkill);

        TargetBc.Skills.Cast(ultimateSkill);

        gameObject.SetActive(false);
    }
}
