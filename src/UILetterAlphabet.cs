/*
 * Shows one alphabet letter as text and recolours it with one of three serialized colours, chosen
 * by the state passed to ChangeColor. SetValues sets the displayed string and the public Weight
 * that callers read back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace net.priririx.words
{
    public class UILetterAlphabet : MonoBehaviour
    {
        public enum ColorLetterInAlphabet
        {
            Active,
            NotActive,
            Open
           
        }

        [SerializeField]
        private Text value;

        [SerializeField]
        private Color32 activeColor;
        [SerializeField]
        private Color32 openColor;
        [SerializeField]
        private Color32 notActiveColor;

        public int Weight;

        public void SetValues(string v, int weight)
        {
            value.text = v;
            Weight = weight;
        }

        /// <summary>
        /// Values outside the three enum members leave the colour unchanged, because the switch has
        /// no default branch.
        /// </summary>
        public void ChangeColor(ColorLetterInAlphabet type)
        {
            switch(type)
            {
                case ColorLetterInAlphabet.Active:
                    value.color = activeColor;
                    break;
                case ColorLetterInAlphabet.NotActive:
                    value.color = notActiveColor;
                    break;
                case ColorLetterInAlphabet.Open:
                    value.color = openColor;
                    break;

            }

        }

    }
}
