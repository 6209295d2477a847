// The prefabs of arena, invasion, markets, missions.
using System;
using UnityEngine;

namespace Host
{
    public static partial class Prefabs
    {
        static void Contents()
        {
        }
    }
}
