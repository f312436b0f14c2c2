/*
 * Delegate types for callbacks: a general parameterless and a single-argument form, and game
 * signatures carrying a word, opened or matched letters, a booster action with cast position, or a
 * game state.
 */
namespace net.priririx.words {

	#region simple delegates

	public delegate void _SimpleDelegate();

	public delegate void _SimpleDelegate<T>(T t);

	#endregion

	#region game delegates

	public delegate void _CreateLevel(Word word);

	public delegate void _OpenLetter(RenderLetterElement letter, WordLetter l, int index);

	public delegate void _MatchingLetter(RenderLetterElement letter);

	public delegate void _FreezeGameDelegate(TypeActionBooster type, UnityEngine.Vector2 castPosition);

	public delegate void _ChangeGameProcessDelegate(GameProcess process);

	#endregion
}
