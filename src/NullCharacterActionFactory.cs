/*
 * Character action factory that returns NullCharacterAction for single combinations and destroyed
 * stone groups and throws NotSupportedException from its other members; the recoveryFilters event
 * is never raised here.
 */
using System;

public class NullCharacterActionFactory : BaseMonoBehaviour, CharacterActionFactory {
	public event RecoveryFilter recoveryFilters;

	public void SetTransientDamageMultipler(string id, float multipler, float duration) {
		throw new NotSupportedException();
	}
	
	public CharacterAction Get(CombinationInfo info) {
		return new NullCharacterAction();	
	}
	
	public CharacterAction[] Get(CombinationInfo[] infoes) {
		throw new NotSupportedException();
	}

	public NormalAttackCharacterAction GetNormalAttackCharacterAction(CombinationInfo info) {
		throw new NotSupportedException();
	}

	public StonesDestroyedCharacterAction Get(StoneGroup destroyedGroup) {
		return new NullCharacterAction();
	}
}
