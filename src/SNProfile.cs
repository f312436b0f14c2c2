/*
 * Declares an empty class with no fields, properties or methods.
 */
using UnityEngine;

namespace net.priririx.words
{
    public class SNProfile
    {
        
    }
}
