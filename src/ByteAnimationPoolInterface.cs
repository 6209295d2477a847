
/// <summary>
/// Serves the cached animator meta data of a ByteAnimationLoader (BattlePool).
/// </summary>
public interface ByteAnimationPoolInterface
{
    AnimatorMetaData GetAnimationData(ByteAnimationLoader loader);
}
