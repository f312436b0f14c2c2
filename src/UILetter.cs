/*
 * Displays one letter tile of the current level's word, taking its sprite and background colour
 * from the current level data. SetValues sorts the character by the weight that the level data
 * returns for it. A space becomes fully transparent. Any other character with a negative weight
 * gets a sprite from the additional alphabet and is forced open. A character with a non-negative
 * weight gets a tinted background and either its deactivated or its active sprite. SetActive later
 * switches a closed letter to its active sprite, plays a sound and runs a halo animation with the
 * stored background colour.
 */
using UnityEngine;
using UnityEngine.UI;
using net.priririx.Extension;

namespace net.priririx.words
{
    public class UILetter : MonoBehaviour
    {
        [SerializeField]
        private Image image;
        [SerializeField]
        private Image background;
        /// <summary>
        /// Index into CurrLevelData.Alphabet when non-negative; a negative value sends SetValues
        /// into the space or additional-alphabet branch instead.
        /// </summary>
        int weight;
        bool isOpen;
        /// <summary>
        /// Only the non-negative-weight branch assigns this, so for other characters SetActive's
        /// halo gets the default colour.
        /// </summary>
        Color32 bgColor;
        char letterChar;
        public int Weight { get { return weight; } }
        public bool IsOpen { get { return isOpen; } }

        public void SetValues(char letterChar, int startGenNum, bool isOpen)
        {
            this.letterChar = letterChar;
            this.isOpen = isOpen;
            weight = ResourceManager.Instance.LevelManager.CurrLevelData.GetWeightByLetterValue(letterChar);
            
            // A space keeps isOpen exactly as passed in, because this branch only clears the
            // colours.
            if (weight < 0)
            {
                if(letterChar.Equals(' '))
                {
                    image.color = new Color32(0, 0, 0, 0);
                    background.color = new Color32(0, 0, 0, 0);
                }
                else
                {
                    image.sprite = ResourceManager.Instance.LevelManager.CurrLevelData.GetSpriteFromAdditionAlphabeat(letterChar);
                    // Characters outside the weighted alphabet are shown open whatever the isOpen
                    // argument was.
                    this.isOpen = true;
                }
            }
            else
            {
                weight = ResourceManager.Instance.LevelManager.CurrLevelData.GetWeightByLetterValue(letterChar);
                bgColor = ResourceManager.Instance.LevelManager.CurrLevelData.Alphabet[weight].color;
                // An alpha of 120 out of 255 leaves the background about 47% opaque, so the
                // alphabet colour shows as a tint.
                bgColor.a = 120;
                background.color = bgColor;
                background.transform.localScale = new Vector3(0.92f, 0.92f, 0.92f);
                if (!this.isOpen)
                {
                    // A closed letter shows the alphabet entry's deactivated sprite until
                    // SetActive replaces it.
                    image.sprite = ResourceManager.Instance.LevelManager.CurrLevelData.Alphabet[weight].deactive;
                    this.isOpen = false;
                }
                else
                {
                    image.sprite = ResourceManager.Instance.LevelManager.CurrLevelData.GetActiveSpriteByLetterValue(letterChar);
                    this.isOpen = true;
                }
            }
        }

        /// <summary>
        /// Reads letterChar and bgColor from the last SetValues call, so SetValues must run first.
        /// </summary>
        public void SetActive()
        {
            image.sprite = ResourceManager.Instance.LevelManager.CurrLevelData.GetActiveSpriteByLetterValue(letterChar);
            isOpen = true;
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.LetterCompleted);

            Helpers.AnimHalo(background, bgColor);
        }
    }
}
