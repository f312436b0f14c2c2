/*
 * Holds a level's serialized words and letter groups, and maps a character to a group index or to
 * a sprite; each lookup scans groups in order and returns the first match.
 */
using System.Linq;
using UnityEngine;

namespace net.priririx.words
{
    public class LevelData : MonoBehaviour
    {
        [SerializeField] private Word[] words;
        [SerializeField] private AlphabeatLetter[] alphabeat;
        [SerializeField] public AlphabeatLetter[] additionAlphabeat;

        public Word[] Words
        {
            get { return words; }
            set { this.words = value; }
        }

        public AlphabeatLetter[] Alphabet
        {
            get { return alphabeat; }
            set { alphabeat = value; }
        }

        /// <summary>
        /// The weight is the group's position, so a letter in the first group weighs 0; a character
        /// found in no group gives -1.
        /// </summary>
        public int GetWeightByLetterValue(char v)
        {
            for (var i = 0; i < alphabeat.Length; i++)
            {
                if (alphabeat[i].letters.Contains(v))
                {
                    return i;
                }
            }

            return -1;
        }

        public Sprite GetActiveSpriteByLetterValue(char v)
        {
            for (var i = 0; i < alphabeat.Length; i++)
            for (var j = 0; j < alphabeat[i].letters.Length; j++)
            {
                if (alphabeat[i].letters[j].Equals(v))
                {
                    // letters and active are read as parallel arrays: the sprite comes from the
                    // letter's own index j.
                    return alphabeat[i].active[j];
                }
            }

            return null;
        }

        /// <summary>
        /// Same scan as the active lookup, but over additionAlphabeat; returns null when nothing
        /// matches.
        /// </summary>
        public Sprite GetSpriteFromAdditionAlphabeat(char v)
        {
            for (var i = 0; i < additionAlphabeat.Length; i++)
            for (var j = 0;
                j < additionAlphabeat[i].letters.Length;
                j++)
            {
                if (additionAlphabeat[i].letters[j].Equals(v))
                {
                    return additionAlphabeat[i].active[j];
                }
            }

            return null;
        }
    }
}
