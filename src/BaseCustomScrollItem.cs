/*
 * Base for item providers that a scroll view calls for item objects and the data count.
 */
using UnityEngine;

public abstract class BaseCustomScrollItem : MonoBehaviour
{
    public CustomScrollView customScrollView;

    public abstract GameObject GetNextContents(int index);
    public abstract int GetDataCount();
}
