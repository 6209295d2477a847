/*
 * Keeps the UI root and a battle root, switches between them and sets the frame rate to suit. The
 * battle root is instantiated hidden from a prefab in the resources bundle on Awake and again
 * after a reset. ViewUIRoot and ViewBattleRoot change a root's active state, record which root is
 * current when turning one on, and invoke onRootChange, which by default is
 * SetBattleQualityOption.
 */
using System;
using UnityEngine;

/*
Battle reflect scene view container ui transform
*/
public class RootContainer : MonoSingleton<RootContainer> {
    public delegate void OnRootChange();
    public event OnRootChange onRootChange;

    public enum RootType {
        ui_root = 0,
        battle_root = 1,
    };
    private RootType rootType;
    [SerializeField] private GameObject UIRoot;
    [SerializeField] private GameObject BattleRoot;

    void Awake() {
        InitializeSingleton(()=> {

            // Assigning with = replaces any handlers, leaving only the frame-rate handler.
            onRootChange = new OnRootChange(SetBattleQualityOption);
            rootType = RootType.ui_root;
        });
    
        BattleRoot = null;
        CreateUI("battle_root", (root) => { BattleRoot = root; root.SetActive(false); });
    }

    /// <summary>
    /// Clears the root-change callback and destroys the battle root. OnResetEnd builds a new hidden
    /// one, but neither method adds the frame-rate handler back.
    /// </summary>
    public void OnResetStart() {
        onRootChange = null;

        DestroyImmediate(BattleRoot);
        BattleRoot = null;
    }

    public void OnResetEnd() {
        CreateUI("battle_root", (root) => { BattleRoot = root; root.SetActive(false); });
    }

    public void ViewUIRoot(bool on)
    {
        UIRoot.SetActive(on);

        // Turning a root off leaves rootType as it was, so hiding the battle root alone keeps the
        // battle frame rate until a root is turned on.
        if (on) rootType = RootType.ui_root;
        if (onRootChange != null) onRootChange();
    }

	public void ViewBattleRoot(bool on)
	{
		BattleRoot.SetActive(on);

		if (on) rootType = RootType.battle_root;
		if (onRootChange != null) onRootChange();
	}

	public void FlushOnRootChange()
	{
		onRootChange = null;
	}

    void SetBattleQualityOption()
    {
        // In battle, high quality gives 30 fps, mid gives 20 and anything else gives 10, with high
        // checked first. Outside battle the rate is always 30.
        if (rootType == RootType.battle_root)
        {
            if(MonoSingleton<OptionController>.GetInstance.m_battle_high_quality == true)
            {
                Application.targetFrameRate = 30;
            }
            else if(MonoSingleton<OptionController>.GetInstance.m_battle_mid_quality == true)
            {
                Application.targetFrameRate = 20;
            }
            else
            {
                Application.targetFrameRate = 10;
            }
        }
        else
        {
            Application.targetFrameRate = 30;
        }
    }

    //@important : 최대한 ui에서 외부적으로 로드하지 않도록 변경
    private GameObject LoadUI(string path) {
        GameObject prefab = null;
        using (AssetBundleLoader bundle = gameObject.AddComponent<AssetBundleLoaderFromResources>()) {
            // this container script->gameobject->ui(none trasform)->path(battle, pvp etc)
            bundle.Load(string.Format("UI/{0}", path.ToLower()));
            if (bundle.loadfail == false) {
                prefab = bundle.assetBundle.LoadAsset(path) as GameObject;
            }
        }
        return prefab;
    }

    private void CreateUI(string path, Action<GameObject> endAction) {
        GameObject clone = GameObject.Instantiate(LoadUI(path));
        if (endAction != null) endAction(clone);
    }
}
