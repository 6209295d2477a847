using UnityEngine;

/// <summary>
/// Serves the sprites cut from the cached byte textures (BattlePool).
/// </summary>
public interface ByteTexturePoolInterface
{
    Sprite GetByteTexture(string imageName, int idx);
}
