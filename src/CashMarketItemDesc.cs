using UnityEngine;
using DG.Tweening;

/// <summary>
/// Has no members.
/// </summary>
public class CashMarketItemDesc : MonoBehaviour {
}
