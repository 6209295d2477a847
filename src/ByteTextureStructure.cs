using UnityEngine;

/// <summary>
/// One packed sprite sheet of a ByteAnimationLoader: its name, the texture bytes and their meta
/// data.
/// </summary>
[System.Serializable]
public class ByteTextureStructure
{
    public string ImageName;
    public TextAsset ByteTexture;
    public TextAsset ByteTextureMetaData;
}
