/*
 * Serializable letter with an open flag, and weight-generation modes.
 */
using System;

namespace net.priririx.words {
	[Serializable]
	public struct WordLetter {

		public char letterValue;

		public bool isOpen;
	}

	public enum TypeGenerateWeight {

		First,

		InGame,

		AfterContinue
	}
}
