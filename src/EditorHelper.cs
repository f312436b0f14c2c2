/*
 * Provides a static Pause entry point taking a flag, with an empty body.
 */
using System.Security.Cryptography;
using UnityEngine;

namespace net.priririx.words
{
    public class EditorHelper : MonoBehaviour
    {
        public static void Pause(bool isPaused)
        {
        }
    }

}
