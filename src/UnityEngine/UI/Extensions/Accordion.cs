/*
 * Configures an accordion group component: adding it makes Unity also add a vertical layout group,
 * a content size fitter and a toggle group. It stores a transition mode and a duration, which
 * nothing in this class reads.
 */
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
	[RequireComponent(typeof(VerticalLayoutGroup), typeof(ContentSizeFitter), typeof(ToggleGroup))]
	[AddComponentMenu("UI/Extensions/Accordion/Accordion Group")]
	public class Accordion : MonoBehaviour
	{
        [SerializeField] private Transition m_Transition;
        [SerializeField] private float m_TransitionDuration = 0.3f;

        public enum Transition
		{
			Instant = 0,
			Tween = 1,
		}

        public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
        public float transitionDuration { get { return m_TransitionDuration; } set { m_TransitionDuration = value; } }
    }
}
