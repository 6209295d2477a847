
/// <summary>
/// Cinematic action that plays the sound group of this name.
/// </summary>
public class PlaySound
{
    public string Name { get; set; }
}
