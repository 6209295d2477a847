// The prefabs of the hero list, the detail view and its tabs, summon, upgrade, equipment, bricks.
using System;
using UnityEngine;

namespace Host
{
    public static partial class Prefabs
    {
        static void Heroes()
        {
        }
    }
}
