/*
 * Serializable booster shop entry with prefabs, cost and descriptions, plus TypeActionBooster,
 * whose default value 0 is FromClick.
 */
using System;
using UnityEngine;

namespace net.priririx.words {
	public enum TypeActionBooster {
		FromClick,

		FromMatch
	}
	
	[Serializable]
	public struct BoosterShopElement {

		public int id;
		public string title;
		public GameObject smallPrefab;
		public GameObject bigPrefab;
		public int cost;
		public string mainDesc;
		public string otherDesc;
	}
}
