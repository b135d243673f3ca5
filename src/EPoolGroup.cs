/// <summary>
/// The pool groups of PoolManager, named by these values.
/// </summary>
public enum EPoolGroup
{
	GAMEPLAY,
	MOB,
	FX,
	INTERRACTIVE_OBJECT,
	TELEGRAPH
}
