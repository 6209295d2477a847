// The prefabs of the screens the header opens: mail, reward list, attendance, training, account info and icon change, options, coupon, quests, inventory, material route, direct purchase.
using System;
using UnityEngine;

namespace Host
{
    public static partial class Prefabs
    {
        static void Header()
        {
        }
    }
}
