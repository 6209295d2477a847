// The prefabs of the guild's screens and rows.
using System;
using UnityEngine;

namespace Host
{
    public static partial class Prefabs
    {
        static void Guild()
        {
        }
    }
}
