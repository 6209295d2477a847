/*
 * Makes two battle characters equal whenever their hash codes match, so hash-based collections use
 * GetHashCode for both hashing and equality.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SmoothMoves;
using TELRIVIO;

public class BattleCharacterEqualityComparer : IEqualityComparer<BattleCharacter>
{
    public int GetHashCode(BattleCharacter foo)
    {
        return foo.GetHashCode();
    }
    public bool Equals(BattleCharacter foo1, BattleCharacter foo2)
    {
        return foo1.GetHashCode() == foo2.GetHashCode();
    }
}
