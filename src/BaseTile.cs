/*
 * Map tile view that toggles its outline, sets the line depth and picks the tile sprite from
 * either guild-map or stage tile data.
 */
using UnityEngine;
using LitJson;
using TELRIVIO;
using System;

public class BaseTile : MonoBehaviour
{
    public GameObject LineObj;
    public UISprite LineTexture;
    public UISprite TileSprite;

    public void ActiveLine(bool active)
    {
        LineObj.SetActive(active);
    }

    public void SetBaseTileLineDepth(int depth)
    {
        LineTexture.depth = depth;
    }

    public void SetImage(string StageName, string spriteIndex, bool IsGuildWar, int depth)
    {
        if (IsGuildWar)
        {
            TileSprite.spriteName = GuildMapInfo.GetInstance.GetImageName(spriteIndex);

            // Guild-war castle sprites draw 20 above the given depth, e.g. 5 becomes 25, so they
            // sit over tiles at the base depth.
            if (TileSprite.spriteName.Contains("Castle"))
            {
                TileSprite.depth = depth + 20;
            }
            else
            {
                TileSprite.depth = depth;
            }
        }
        else
        {
            TileSprite.spriteName = StageTileInfo.GetInstance.GetImageName(StageName, spriteIndex);
            TileSprite.depth = depth;
        }
    }
}
