/*
 * Keeps one static slot, GetInstance, where the shared ByteTexturePoolInterface is stored.
 */
using UnityEngine;

public class ByteTexturePool
{
    public static ByteTexturePoolInterface GetInstance;
}
