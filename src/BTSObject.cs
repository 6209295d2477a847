
/// <summary>
/// Marker interface carried by BattleBullet; nothing is called through it.
/// </summary>
public interface BTSObject
{
}
