/*
 * Serializable gift entry pairing a GiftType and integer v with a prefab and text.
 */
using System;
using UnityEngine;

namespace net.priririx.words {
	[Serializable]
	public struct GiftElement {

		public int id;
		public GiftType type;
		public int v;
		public GameObject prefab;
		public string text;
	}

	public enum GiftType {
		Money,

		FreezeTimeBooster,

		CastTopLetterBooster
	}
}
