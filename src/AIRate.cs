/*
 * Serializable pair of a name and an avatar sprite.
 */
using System;
using UnityEngine;

namespace net.priririx.words {
	[Serializable]
	public struct AIRate {

		public string name;
		public Sprite avatar;
	}
}
