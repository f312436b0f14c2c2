// Plain stand-in for DOTween's shortcut extensions (DG.Tweening), not the real library: the DO...
// methods the game calls. Each reads its start value when the tween starts and lands exactly on
// the end value.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static float Lerp(float a, float b, float e)
        {
            return e == 1f ? b : a + (b - a) * e;
        }

        private static Vector2 Lerp(Vector2 a, Vector2 b, float e)
        {
            return new Vector2(Lerp(a.x, b.x, e), Lerp(a.y, b.y, e));
        }

        private static Vector3 Lerp(Vector3 a, Vector3 b, float e)
        {
            return new Vector3(Lerp(a.x, b.x, e), Lerp(a.y, b.y, e), Lerp(a.z, b.z, e));
        }

        private static Tweener Fade(object target, float duration, Func<Color> get, Action<Color> set, float endValue)
        {
            return new Tweener(target, duration, () =>
            {
                float start = get().a;
                return e =>
                {
                    Color c = get();
                    c.a = Lerp(start, endValue, e);
                    set(c);
                };
            });
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.localScale;
                return e => target.localScale = Lerp(start, endValue, e);
            });
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.position;
                return e => target.position = Lerp(start, endValue, e);
            });
        }

        /// <summary>Rotations are stored, not drawn: the Euler angles run straight to the end values.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            // The RotateMode argument is not used. DOTween's Fast mode takes the shortest way, so
            // from 350° to 10° it turns 20°, while this runs the angle back through 340°.
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.localEulerAngles;
                return e => target.localEulerAngles = Lerp(start, endValue, e);
            });
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector2 start = target.anchoredPosition;
                return e => target.anchoredPosition = Lerp(start, endValue, e);
            });
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float start = target.anchoredPosition.x;
                return e => target.anchoredPosition = new Vector2(Lerp(start, endValue, e), target.anchoredPosition.y);
            });
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float start = target.anchoredPosition.y;
                return e => target.anchoredPosition = new Vector2(target.anchoredPosition.x, Lerp(start, endValue, e));
            });
        }

        /// <summary>Moves straight to the end while numJumps arcs of height jumpPower lift y.</summary>
        public static Tweener DOJumpAnchorPos(this RectTransform target, Vector2 endValue, float jumpPower, int numJumps, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector2 start = target.anchoredPosition;
                return e =>
                {
                    float f = e * Math.Max(numJumps, 1) % 1f;
                    target.anchoredPosition = Lerp(start, endValue, e) + new Vector2(0f, e == 1f ? 0f : 4f * jumpPower * f * (1f - f));
                };
            });
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector2 start = target.sizeDelta;
                return e => target.sizeDelta = Lerp(start, endValue, e);
            });
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float start = target.alpha;
                return e => target.alpha = Lerp(start, endValue, e);
            });
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Fade(target, duration, () => target.color, c => target.color = c, endValue);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Fade(target, duration, () => target.color, c => target.color = c, endValue);
        }
    }
}
