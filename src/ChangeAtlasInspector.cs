#if UNITY_EDITOR
using UnityEngine;
using UnityEditor;

[CustomEditor(typeof(ChangeAtlas))]
public class ChangeAtlasInspector : Editor
{

    public override void OnInspectorGUI()
    {
        base.OnInspectorGUI();
        ChangeAtlas target = this.target as ChangeAtlas;

        if (GUILayout.Button ("FindSprites"))
        {
            target.FindSprites();
            Debug.Log ("Application.dataPath : " +Application.dataPath );
            for(int i = 0; i < target.sprites.Count; ++i)   
            {
                DebugUtil.Log(target.sprites[i].gameObject.GetFullName());
            }
            return;
        }
        if (GUILayout.Button ("clear"))
        {
            target.ClearAll();
            return;
        }
        GUILayout.BeginVertical();
        for (int i = 0; i < target.findAtlas.Count; i++)
        {
            GUILayout.BeginHorizontal();
            if (GUILayout.Button(target.findAtlas[i].spriteMaterial.name))
            {
                target.Change(target.findAtlas[i]);
                break;
            }
            GUILayout.EndHorizontal();
        }
        GUILayout.EndVertical();
    }
}
#endif
