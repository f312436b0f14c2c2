using UnityEngine;

namespace net.priririx.words
{
    /// <summary>
    /// The Facebook panel screen; it holds only scene objects.
    /// </summary>
    public class UIFbPanel : MonoBehaviour
    {
    }
}
