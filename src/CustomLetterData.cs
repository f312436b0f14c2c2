/*
 * Serializable sprites for chests, keys, rocks and boosters, plus a list pairing sprites with
 * SpecialMatchType bonuses; since None is declared first, it is 0, so unset bonus entries read as
 * None.
 */
using System;
using UnityEngine;

namespace net.priririx.words {
	/// <summary>
	/// Custom works. Keys and chests
	/// </summary>
	[Serializable]
	public struct CustomLetterData {

		public Sprite chestSprite;
		public Sprite keySprite;

		public Color matchChestKeyColor;
		public SpecialMatchBonus[] matchKeyChestBonus;

		public Sprite rockSprite;
		public Sprite freezeTimeSprite;
		public Sprite castTopSprite;
	}

	[Serializable]
	public struct SpecialMatchBonus
	{
		public Sprite sprite;
		public SpecialMatchType type;
	}

	public enum SpecialMatchType {
		None,

		TotalMoney_1,

		TotalMoney_2,

		FreezeTime,

		CastTopLetter
	}
}
