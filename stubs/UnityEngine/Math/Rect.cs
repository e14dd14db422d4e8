// Stand-in for the Unity engine's Rect (engine API used by src/; not the engine's code).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Vector2 min
        {
            get { return new Vector2(x, y); }
        }
    }
}
