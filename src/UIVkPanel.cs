using UnityEngine;

namespace net.priririx.words
{
    /// <summary>
    /// The VK panel screen; it holds only scene objects.
    /// </summary>
    public class UIVkPanel : MonoBehaviour
    {
    }
}
