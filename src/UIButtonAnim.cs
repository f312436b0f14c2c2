/*
 * Gives press feedback by scaling its RectTransform to 0.94 on pointer down and back to 1 on
 * pointer up, each over 0.1 s. On enable it puts back a scale that was left away from 1.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace net.priririx.words
{
	public class UIButtonAnim : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
 	{
		private RectTransform _rectTransform;

		void Start()
		{
			_rectTransform = GetComponent<RectTransform>();
		}

		void OnEnable()
		{
			// OnEnable runs before Start on first activation, so the RectTransform is fetched here
			// if Start has not yet done it.
			if (_rectTransform == null)
			{
				_rectTransform = GetComponent<RectTransform>();
			}

			// Only x is checked; any scale left by an interrupted press is put back to 1 on all
			// axes.
			if (_rectTransform.localScale.x != 1.0f)
			{
				_rectTransform.localScale = Vector3.one;
			}
		}

		#region Subscribe method
		public void OnPointerUp(PointerEventData eventData)
		{
			_rectTransform.DOScale(1.0f, 0.1f);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			_rectTransform.DOScale(0.94f, 0.1f);
		}
		#endregion
	}
}
