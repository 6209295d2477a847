
/// <summary>
/// Something the render order manager can place: a character visual, an effect or a cinematic
/// prefab. -1 from GetRenderQueue means there is nothing to draw.
/// </summary>
public interface IRenderOrderObject
{
    void SetRenderQueue(int renderQueue);

    int GetRenderQueue();
}
