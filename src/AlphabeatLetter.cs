/*
 * Serializable set of letters with active sprites, one deactive sprite and colour.
 */
using System;
using UnityEngine;

namespace net.priririx.words {
	[Serializable]
	public struct AlphabeatLetter {

		public char[] letters;
		public Sprite[] active;
		public Sprite deactive;
		public Color32 color;
	}
}
