/*
 * Subclasses UIInput with no added members.
 */
using UnityEngine;

public class ChattingUIInput : UIInput {
}
