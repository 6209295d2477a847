/*
 * Static slot for the pool interface; loaders skip loading while it is null.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

public class ByteAnimationPool
{
    public static ByteAnimationPoolInterface GetInstance;
}
