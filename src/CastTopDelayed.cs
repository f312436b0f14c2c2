namespace net.priririx.words
{
    /// <summary>
    /// A weight the top-letter booster gives a tile once its animation has started.
    /// </summary>
    public class CastTopDelayed
    {
        public RenderLetterElement letter;
        public int newWeight;

        public CastTopDelayed(RenderLetterElement letter, int newWeight)
        {
            this.letter = letter;
            this.newWeight = newWeight;
        }
    }
}
