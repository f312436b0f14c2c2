/*
 * Serializable grid layout settings; width and height measure from first to last cell, so sizeX 5
 * with offset 1.2 gives width 4.8.
 */
using System;
using UnityEngine;

namespace net.priririx.words
{
    [Serializable]
    public struct FieldValue
    {
        public float startPosX;
        public float startPosY;
        public int sizeX;
        public int sizeY;
        public float offset;
        public RenderLetterElement renderLetterTemplate;
        public MotionLetterElement motionLetterTemplate;

        public float width { get { return (float)(sizeX - 1) * offset; } }
        public float height { get { return (float)(sizeY - 1) * offset; } }
    }
}
