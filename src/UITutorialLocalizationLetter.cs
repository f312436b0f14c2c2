/*
 * Shows the English or Russian sprite on this object's Image to match the current LanguageManager
 * language. The sprite is applied on enable and again on every language change event.
 */
using net.priririx.Lang;
using UnityEngine;
using UnityEngine.UI;

namespace net.priririx.words {

	public class UITutorialLocalizationLetter : MonoBehaviour {
		[SerializeField]
		private Sprite ruLetter;

		[SerializeField]
		private Sprite enLetter;

		private Image img;

		private void OnEnable() {
			// The Image is looked up once and cached for later enables.
			if (img == null) {
				img = GetComponent<Image>();
			}
			LanguageManager_OnChangeLang(LanguageManager.Instance.currentLang);
			LanguageManager.Instance.OnChangeLang += LanguageManager_OnChangeLang;
		}

		private void OnDisable() {
			if (!LanguageManager.IsNull) {
				LanguageManager.Instance.OnChangeLang -= LanguageManager_OnChangeLang;
			}
			
		}

		/// <summary>
		/// Any other language leaves the current sprite in place.
		/// </summary>
		void LanguageManager_OnChangeLang(LanguageManager.LanguageList lang) {
			if (lang == LanguageManager.LanguageList.English) {
				img.sprite = enLetter;
			} else if (lang == LanguageManager.LanguageList.Russian) {
				img.sprite = ruLetter;
			}
		}


	}
}
