using System;
using System.Linq;
using UnityEngine;

namespace net.priririx.words
{
    /// <summary>
    /// A word of the level list: its data from LevelData and the player's progress on it.
    /// </summary>
    [Serializable]
    public class Word : ICloneable
    {
        public int WordId;
        public string WordValue;
        public WordLetter[] Letters;
        public int StartGenNum;
        public int CountStartLines = 3;
        public Sprite SpriteActive;
        public Color32 Color;

        public int Score;
        public bool IsAvailable;
        public int FailedAttemptsCount;

        public int Length
        {
            get { return Letters.Length; }
        }

        public char[] GetOpenChars()
        {
            return Letters.Where(l => l.isOpen).Select(l => l.letterValue).ToArray();
        }

        /// <summary>
        /// Copies the letters too, so opening letters on the clone leaves the level data as it is.
        /// </summary>
        public object Clone()
        {
            Word word = (Word)MemberwiseClone();
            word.Letters = (WordLetter[])Letters.Clone();
            return word;
        }
    }
}
