// Plain stand-in for Unity's rendering, audio and animation components (not the real engine):
// nothing is drawn or heard. Camera maps screen and world points orthographically, AudioSource
// records its plays, and Animator sends a state's end event after the length the host gave it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Orthographic: the view is 2 * orthographicSize high, centred on the camera.</summary>
    public sealed class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        private float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>The first enabled Camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Component c in Engine.all)
                {
                    if (c is Camera cam && !cam.destroyed && cam.enabled && cam.CompareTag("MainCamera") && cam.gameObject.activeInHierarchy)
                    {
                        return cam;
                    }
                }
                return null;
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x / Screen.width * 2f - 1f) * orthographicSize * aspect,
                c.y + (p.y / Screen.height * 2f - 1f) * orthographicSize, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 c = transform.position;
            return new Vector3(((w.x - c.x) / (orthographicSize * aspect) + 1f) / 2f * Screen.width,
                ((w.y - c.y) / orthographicSize + 1f) / 2f * Screen.height, w.z - c.z);
        }
    }

    /// <summary>A blank placeholder known by its name.</summary>
    public sealed class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { name = texture != null ? texture.name : "" };
        }
    }

    public enum TextureFormat
    {
        RGB24
    }

    /// <summary>Size only; no pixels are kept.</summary>
    public sealed class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        public int width { get; private set; }
        public int height { get; private set; }

        public bool LoadImage(byte[] data) { return true; }
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public sealed class Material : Object
    {
    }

    public sealed class SpriteRenderer : Behaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public int sortingOrder { get; set; }
    }

    public sealed class ParticleSystem : Component
    {
        public Color startColor { get; set; } = Color.white;

        public void Play() { }
        public void Stop() { }
    }

    public sealed class Canvas : Behaviour
    {
    }

    public sealed class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
    }

    public sealed class AudioClip : Object
    {
    }

    public sealed class AudioSource : Behaviour
    {
        /// <summary>Every clip played by an enabled source on an active object, in order; each is
        /// written out as a line.</summary>
        public static readonly List<AudioClip> Played = new List<AudioClip>();

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null && isActiveAndEnabled)
            {
                Played.Add(clip);
                Console.WriteLine("Sound " + clip.name);
            }
        }
    }

    /// <summary>
    /// Plays host-defined states (AddState): a played state runs its length in scaled time, then
    /// its end event is sent to the object's behaviours. Deactivating the object drops the state.
    /// </summary>
    public sealed class Animator : Behaviour
    {
        [Serializable]
        private sealed class State
        {
            public string name;
            public float length;
            public string endEvent;
        }

        private List<State> states = new List<State>();
        private State current;
        private float time;

        /// <summary>Host API: a state's length in seconds and the method called at its end (null = none).</summary>
        public void AddState(string state, float length, string endEvent)
        {
            states.RemoveAll(s => s.name == state);
            states.Add(new State { name = state, length = length, endEvent = endEvent });
        }

        /// <summary>Restarts the state; an unknown state does nothing.</summary>
        public void Play(string stateName)
        {
            current = states.Find(s => s.name == stateName);
            time = 0f;
        }

        internal void Advance(float dt)
        {
            if (!isActiveAndEnabled)
            {
                current = null;
                return;
            }
            if (current == null)
            {
                return;
            }
            time += dt;
            if (time >= current.length - 1e-5f)
            {
                State ended = current;
                current = null;
                if (!string.IsNullOrEmpty(ended.endEvent))
                {
                    Engine.SendToObject(gameObject, ended.endEvent);
                }
            }
        }
    }
}
