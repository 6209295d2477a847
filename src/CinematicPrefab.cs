/*
 * Assigns consecutive material render queues to its sprite renderers from a given base, and
 * returns that base when asked.
 */
using UnityEngine;

public class CinematicPrefab : MonoBehaviour, IRenderOrderObject
{
    public SpriteRenderer[] spriteRenderes;

    public int renderQueue;

    public void SetRenderQueue(int _renderQueue)
    {
        renderQueue = _renderQueue;

        int i = 0;
        foreach (SpriteRenderer sr in spriteRenderes)
        {
            // Renderer.material gives each renderer its own material instance, so queues do not
            // collide through a shared material.
            sr.material.renderQueue = renderQueue + i;
            i++;
        }
    }

    public int GetRenderQueue()
    {
        return renderQueue;
    }
}
