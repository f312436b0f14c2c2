namespace net.priririx.words
{
    /// <summary>
    /// Game-over popup; its play button behaves as the pause popup's one.
    /// </summary>
    public class UIGameOver : UIPause
    {
    }
}
