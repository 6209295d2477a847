
/// <summary>
/// Where effects go back when they are done (BattlePool).
/// </summary>
public interface CharacterFxPoolInterface
{
	void DestroyCharacterFx(CharacterFxInst inst);
}
