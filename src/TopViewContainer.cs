/*
 * Lazily instantiates top-level view prefabs under one scene object and caches them by view name,
 * reached through a static instance set in Awake. GetTopViewUI returns the cached object or
 * creates, parents and registers one with UIFlow.
 */
using UnityEngine;
using System.Collections.Generic;

public class TopViewContainer : MonoBehaviour
{
    private Dictionary<UIView.TopViewName, GameObject> topViewUIs;

    static private TopViewContainer _instance = null;

    /// <summary>
    /// Every static method needs _instance; before Awake or after OnDestroy it is null and they
    /// throw.
    /// </summary>
    static public GameObject GetTopViewUI(UIView.TopViewName topView)
    {
        if (_instance.topViewUIs.ContainsKey(topView))
        {
            return _instance.topViewUIs[topView];
        }

        return _instance.CreateViewUI(topView);
    }

    static public void OnResetStart()
    {
        _instance.topViewUIs = new Dictionary<UIView.TopViewName, GameObject>();

        // Iterates backwards so destroying index i does not shift the children still to visit.
        for (int i = _instance.transform.childCount - 1; i >= 0; i--)
        {
            Transform child = _instance.transform.GetChild(i);
            child.gameObject.SetActive(false);
            DestroyImmediate(child.gameObject);
        }
    }

    static public void OnResetEnd()
    {

    }

    private GameObject CreateViewUI(UIView.TopViewName viewUI)
    {
        GameObject go = Instantiate(HomeUILoadManager.GetUIAsset(viewUI.ToString())) as GameObject;

        // Reparenting keeps world placement, so the prefab's local scale and position are saved
        // and then restored.
        Vector3 scale = go.transform.localScale;
        Vector3 localPos = go.transform.localPosition;

        go.transform.parent = _instance.transform;
        go.transform.localScale = scale;
        go.transform.localPosition = localPos;
        topViewUIs.Add(viewUI, go);

        UIFlow.GetInstance.RegisterUIView(go.GetComponent<UIView>());

        return go;
    }

    void Awake()
    {
        topViewUIs = new Dictionary<UIView.TopViewName, GameObject>();

        _instance = this;
    }

    void OnDestroy()
    {
        topViewUIs.Clear();
        topViewUIs = null;
        _instance = null;
    }
}
