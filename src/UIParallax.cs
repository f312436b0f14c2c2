/*
 * Moves this UI element away from its starting anchored position in proportion to the device's
 * acceleration. FixedUpdate turns Input.acceleration times maxOffset into a target, and Update
 * eases toward that target every frame.
 */
using UnityEngine;

namespace net.priririx.words
{
    public class UIParallax : MonoBehaviour
    {
        private RectTransform parallaxRect;
        private Vector2 startRectPos;
        private Vector2 targetPos;
        [SerializeField]
        private float speed = 5f;
        [SerializeField]
        private float maxOffset = 30f;

        void Start()
        {
            parallaxRect = GetComponent<RectTransform>();
            startRectPos = parallaxRect.anchoredPosition;
            targetPos = startRectPos;
        }

        void Update()
        {
            // With t = deltaTime * speed, at 60 fps and speed 5 each frame covers about 8% of the
            // remaining distance.
            parallaxRect.anchoredPosition = Vector2.Lerp(parallaxRect.anchoredPosition, targetPos, Time.deltaTime * speed);
        }

        void FixedUpdate()
        {
            targetPos = startRectPos + new Vector2(Input.acceleration.x, Input.acceleration.y) * maxOffset;
        }
    }
}
