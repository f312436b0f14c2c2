/*
 * Stateless helpers shared across the game. They convert Unix time, format countdowns, compare and
 * remap floats, and hash strings to MD5 hex. A few are coroutines (a delayed action, a rolling
 * number text), and the rest start DOTween fades or draw debug lines. The coroutines do nothing
 * until a MonoBehaviour passes them to StartCoroutine.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace net.priririx.words
{
    /// <summary>
    /// Small shared helpers: time, numbers, hashes and a few UI animations.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// The epoch is UTC, so timestamps taken on any device agree.
        /// </summary>
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static double GetCurrentUnixTimestamp()
        {
            // Returns a fractional number of seconds, not whole ones.
            return (DateTime.UtcNow - UnixEpoch).TotalSeconds;
        }

        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Converts to the device's time zone, so the same timestamp shows different clock
            // times on different devices.
            return UnixEpoch.AddSeconds(unixTimeStamp).ToLocalTime();
        }

        /// <summary>
        /// Seconds as hh:mm:ss.
        /// </summary>
        public static string FormatTimeWithHours(double seconds)
        {
            // A negative value is clamped to zero, so a countdown that has passed its end shows
            // 00:00:00.
            TimeSpan time = TimeSpan.FromSeconds(Math.Max(0, seconds));
            // TotalHours is used instead of Hours, so a value over a day keeps counting hours. For
            // example, 90000 seconds gives "25:00:00".
            return string.Format("{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
        }

        public static bool Compare2Float(float a, float b)
        {
            // The tolerance is absolute, not relative. For example, 1.005 and 1.0 count as equal,
            // but 1.02 and 1.0 do not.
            return Mathf.Abs(a - b) < 0.01f;
        }

        public static float DistanceXY(Vector3 a, Vector3 b)
        {
            return Vector2.Distance(new Vector2(a.x, a.y), new Vector2(b.x, b.y));
        }

        /// <summary>
        /// Maps a value linearly from one range onto another.
        /// </summary>
        public static float ToAnotherSystemValue(float value, float fromMin, float fromMax, float toMin, float toMax)
        {
            // Example: value 5 in the range 0..10 mapped onto 100..200 gives 100 + 5 * 100 / 10 =
            // 150. Values outside the source range map outside the target range, and equal fromMin
            // and fromMax divide by zero.
            return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
        }

        public static string CreateMD5(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // Each byte becomes two uppercase hex digits, so the 16-byte hash gives a
                    // 32-character string.
                    sb.Append(hash[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }

        public static IEnumerator ActionAfterDelay(float delay, Action action)
        {
            // WaitForSeconds counts scaled time, so the delay stretches when Time.timeScale is
            // lowered.
            yield return new WaitForSeconds(delay);
            action();
        }

        public static void DrawRectangle(Rect rect, Color color)
        {
            Debug.DrawLine(new Vector3(rect.xMin, rect.yMin), new Vector3(rect.xMax, rect.yMin), color);
            Debug.DrawLine(new Vector3(rect.xMax, rect.yMin), new Vector3(rect.xMax, rect.yMax), color);
            Debug.DrawLine(new Vector3(rect.xMax, rect.yMax), new Vector3(rect.xMin, rect.yMax), color);
            Debug.DrawLine(new Vector3(rect.xMin, rect.yMax), new Vector3(rect.xMin, rect.yMin), color);
        }

        /// <summary>
        /// Counts the text from one number to another over the duration, then calls back.
        /// </summary>
        public static IEnumerator AnimRouletteNumberText(Text text, float from, float to, float duration, float delay, Action onComplete, string format = "{0}")
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            float time = 0f;
            while (time < duration)
            {
                // The fraction time / duration runs from 0 toward 1, so the first frame shows
                // from. With a zero duration the loop never runs and only the final value is
                // written.
                text.text = string.Format(format, Mathf.RoundToInt(Mathf.Lerp(from, to, time / duration)));
                yield return null;
                // The time grows after the yield, so each frame adds the previous frame's length.
                time += Time.deltaTime;
            }
            // The exact target is written after the loop, because the last frame of the loop can
            // stop just short of it.
            text.text = string.Format(format, Mathf.RoundToInt(to));
            if (onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// Flashes the tile background in the colour, then fades it back out.
        /// </summary>
        public static void AnimHalo(Image background, Color32 color)
        {
            background.color = color;
            // The Yoyo loop fades the alpha to zero in 0.5 s, then back to the given colour's
            // alpha in another 0.5 s.
            background.DOFade(0f, 0.5f).SetLoops(2, LoopType.Yoyo);
        }

        /// <summary>
        /// The screen rectangle between two markers, bottom left to top right.
        /// </summary>
        public static Rect RectTransformToScreenSpace(RectTransform bottomLeft, RectTransform topRight)
        {
            Vector3 min = Camera.main.WorldToScreenPoint(bottomLeft.position);
            Vector3 max = Camera.main.WorldToScreenPoint(topRight.position);
            // Width and height come out negative if the markers are swapped.
            return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        }
    }

    public static class RectExtension
    {
        public static bool Intersect(Rect a, Rect b)
        {
            return a.Overlaps(b);
        }
    }
}
