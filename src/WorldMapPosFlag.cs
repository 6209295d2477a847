/*
 * Once BattlePool has loaded a light effect, parents it under uiPanel on the WorldMap layer with a
 * fixed scale, position and rotation.
 */
using UnityEngine;

public class WorldMapPosFlag : MonoBehaviour
{	
	public UIPanel uiPanel;

    public UIPanel FlagPanel;

	void Start()
	{
        BattlePool.GetInstance.LoadUIFx("ME_ui_in_light_00", () =>
            {
                CharacterFxInst fx = BattlePool.GetInstance.GetCharacterFx("ME_ui_in_light_00");
                fx.ROption = CharacterFxInst.CharacterFxRenderOption.FollowParent;
                ChangeChildLayer(fx.transform, "WorldMap");

                fx.transform.localRotation = Quaternion.Euler(new Vector3(-90, 0, 0));
                fx.transform.SetParent(uiPanel.gameObject.transform);

                fx.transform.localScale = new Vector3(4, 3.5f, 1);
                fx.transform.localPosition = Vector3.one;

                fx.transform.localRotation = Quaternion.Euler(7.3f, -180, -180);

                MeshRenderer[] rendererList = fx.gameObject.GetComponentsInChildren<MeshRenderer>();

                // Every mesh renderer gets the additive particle shader and render queue 3035,
                // above the 3000 transparent queue, so the effect draws after ordinary transparent
                // geometry; reading renderer.material gives each renderer its own material
                // instance.
                int depth = 3035;
                for (int i = 0; i < rendererList.Length; i++)
                {
                    rendererList[i].material.shader = Shader.Find("Particles/Additive");
                    rendererList[i].material.renderQueue = depth;
                }
            });
	}

    /// <summary>
    /// Applies the layer to target and to all of its descendants.
    /// </summary>
    void ChangeChildLayer(Transform target, string name)
    {
        target.gameObject.layer = LayerMask.NameToLayer(name);
        foreach (Transform child in target)
        {
            ChangeChildLayer(child, name);
        }
    }

}
