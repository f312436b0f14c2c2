/*
 * Ordered tutorial steps from level selection through booster lessons to FinishTutorial.
 */
namespace net.priririx.words {

	public enum TutorialStep {

		SelectLevel,

		CardLevel,

		ActiveGame,

		NoTutorialInGame,

		ScoreUp,

		NoScoreUp,

		Gift,

		GiftPopup,

		PrepareDoubleMoney,

		DoubleMoney,



		RockBunch,

		ChestBunch,

		Energy_1,

		ShopMoney,

		Energy_2,



		PrepareFreezeTimeBooster,

		FreezeTimeBooster_1,



		FreezeTimeBooster_2,



		PrepareFreezeTimeBooster_3,

		FreezeTimeBooster_3,



		PrepareCastTopLetterBooster,

		CastTopLetterBooster_1,

		CastTopLetterBooster_2,



		PrepareCastTopLetterBooster_3,

		CastTopLetterBooster_3,

		/// <summary>
		/// Value 25; members number by declaration order, so inserting one renumbers every later
		/// step.
		/// </summary>
		FinishTutorial
	}
}
