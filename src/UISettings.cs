namespace net.priririx.words
{
    /// <summary>
    /// Settings popup; its buttons call UIController directly.
    /// </summary>
    public class UISettings : UIPopup
    {
    }
}
