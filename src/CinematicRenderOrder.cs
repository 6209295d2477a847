/*
 * Gives each listed sprite renderer's material consecutive render queues from the base and returns
 * how many it used.
 */
using UnityEngine;

public class CinematicRenderOrder : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer[] objs;

    public int SetRenderQueue(int renderQueue)
    {
        int i = 0;
        foreach (SpriteRenderer sr in objs)
        {
            sr.material.renderQueue = renderQueue + i;
            i++;
        }

        return i;
    }
}
