// The prefabs of the stage tiles, stage info, deck, battle screens and results, highpass, dungeons.
using System;
using UnityEngine;

namespace Host
{
    public static partial class Prefabs
    {
        static void Stages()
        {
        }
    }
}
