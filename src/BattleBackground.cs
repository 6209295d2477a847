/*
 * Keeps one battle scenery instance under bgRoot, chosen by bgName. SetBackground reuses the
 * current instance when its name still matches bgName, re-initialising its BGscroll; otherwise it
 * destroys the instance and starts a load through BackgroundAssetLoader. lastBG, lastBGName and
 * backScript are set only in the load callback, which also parents the scenery and then runs
 * onLoadFinish.
 */
using UnityEngine;
using System;
using SmoothMoves;


public class BattleBackground : MonoSingletonBreakable<BattleBackground>
{
    public const string BattleTag = "Battle";

    public enum BGAssets
    {
        forest,
        ghost,
        ocean,
        walls,
        scrapyard,
        skycastle,
        space,
        stoneage,
        volcano,
        village,
        arena
    }

    public BGAssets bgName = BGAssets.arena;
    public Transform bgRoot;

    /// <summary>
    /// lastBG and lastBGName are assigned together in the load callback, so a name match means the
    /// instance under bgRoot can be kept.
    /// </summary>
    GameObject lastBG = null;
    BGAssets lastBGName;

    BGscroll backScript = null;

    void Awake()
    {
        InitializeSingleton();
    }

    public void SetBackground(Action onLoadFinish = null)
    {
        // Already made
        if (lastBG != null)
        {
            // When reusing, onLoadFinish runs synchronously here; after a load it runs later from
            // the coroutine callback.
            if (lastBGName == bgName)
            {
                if (backScript == null)
                {
                    backScript = lastBG.GetComponentInChildren<BGscroll>();
                }
                backScript.Init();
                if(onLoadFinish != null)
                {
                    onLoadFinish();
                }
                return;
            }
            Destroy(lastBG);
            LoadBG(onLoadFinish);
        }
        else
        {
            LoadBG(onLoadFinish);
        }
    }

    void LoadBG(Action onLoadFinish = null)
    {
        // The enum value's name is the asset name, so BGAssets.ocean loads "ocean".
        StartCoroutine(BackgroundAssetLoader.CreateUI(bgName.ToString(), (loaded) =>
        {
            lastBG = loaded;
            lastBGName = bgName;

            // Parenting comes before the local resets, so the scenery sits at bgRoot's origin at
            // unit local scale.
            loaded.transform.SetParent(bgRoot);
            loaded.transform.localScale = Vector3.one;
            loaded.transform.localPosition = Vector3.zero;
            backScript = loaded.GetComponentInChildren<BGscroll>();
            if(onLoadFinish != null)
            {
                onLoadFinish();
            }
        }));
    }

    public void BackgroundOn(bool on )
    {
        bgRoot.gameObject.SetActive(on);
    }

    /// <summary>
    /// Depths are applied to whichever scenery is current; calling this before any load has
    /// finished does nothing.
    /// </summary>
    public void SetBackDepth(int back, int mid, int front)
    {
        if(backScript == null && lastBG != null)
        {
            backScript = lastBG.GetComponentInChildren<BGscroll>();
        }
        if (backScript != null)
        {
            backScript.SetDepth(back, mid, front);
        }
    }
}
