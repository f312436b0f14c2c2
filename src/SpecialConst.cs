/*
 * Enumerations for where the game is, how play starts, and which sound effect plays.
 */
using UnityEngine;

namespace net.priririx.words {
	/// <summary>
	/// Where the game can be
	/// </summary>
	public enum GameProcess {

		/// <summary>
		/// First with no explicit value, so Active is 0 and default(GameProcess) is Active, not
		/// None.
		/// </summary>
		Active,

		GameOver,

		FinishLevel,

		Pause,

		SelectLevel,

		MainMenu,

		CardWord,

		ShopMoney,

		EnergyPanel,

		Settings,

		ShopBoosters,

		Loading,

		VkPanel,

		VkFriends,

		FbPanel,

		SocialLogin,

		Map,

		LangPopup,

		None
	}

	public enum ClickTypePlayGame {
		NewGame,

		Restart
	}

	public enum SoundEffects {
		/// <summary>
		/// Explicit numbers keep each value fixed even if members are reordered or inserted.
		/// </summary>
		UIButtonClick = 0,

		LetterMatch = 1,

		Freeze = 2,

		NewLineLetters = 3,

		LetterCompleted = 4,

		Victory = 5,

		Locked = 6,

		Release = 7,

		ChestOpen = 8,

		Coins = 9,

		StoneDestroy = 10,

		StikerGluing = 11
	}
}
