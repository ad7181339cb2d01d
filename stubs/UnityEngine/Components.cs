// Stand-in for the Unity engine: state-only versions of what Unity renders and plays (renderers,
// materials, sprites, particles, audio, camera, colliders, canvas groups).
using System;

namespace UnityEngine
{
    public class Material : Object
    {
        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }

        public Color color { get; set; } = Color.white;
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
        /// <summary>Seconds of sound; a placeholder clip lasts one second.</summary>
        public float length = 1f;
    }

    public class Renderer : Component
    {
        [NonSerialized] private bool _ownsMaterial;
        private protected Material _material;

        public bool enabled { get; set; } = true;

        /// <summary>The renderer's own material: the first read copies a shared one; a set one is kept as is.</summary>
        public Material material
        {
            get
            {
                if (!_ownsMaterial && _material)
                {
                    _material = new Material(_material) { name = _material.name + " (Instance)" };
                    _ownsMaterial = true;
                }

                return _material;
            }
            set
            {
                _material = value;
                _ownsMaterial = true;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        private static Material _spritesDefault;

        /// <summary>Starts with the shared default sprite material, as in Unity.</summary>
        public SpriteRenderer()
        {
            _material = _spritesDefault ?? (_spritesDefault = new Material { name = "Sprites-Default" });
        }

        public Sprite sprite { get; set; }
    }

    public class ParticleSystem : Component
    {
        /// <summary>Nothing is drawn.</summary>
        public void Play()
        {
        }
    }

    public class AudioSource : Behaviour
    {
        private bool _playing;
        private bool _paused;
        private int _endFrame;
        private float _volume = 1f;

        public AudioClip clip { get; set; }

        public float volume
        {
            get { return _volume; }
            set
            {
                UnityPlayer.MainThreadOnly("set_volume");
                _volume = value;
            }
        }

        public bool loop { get; set; }

        /// <summary>A clip that does not loop ends after its length.</summary>
        public bool isPlaying => _playing && !_paused && (loop || clip == null || Time.frameCount < _endFrame);

        public void Play()
        {
            _playing = true;
            _paused = false;
            if (clip != null) _endFrame = Time.frameCount + (int)Math.Ceiling(clip.length / UnityPlayer.FrameStep);
        }

        public void Pause() => _paused = _playing;
        public void UnPause() => _paused = false;
        public void Stop() => _playing = _paused = false;
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        /// <summary>Pinhole projection from the camera's position and rotation (looking along its +z).</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var d = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * d.z;
            float aspect = (float)Screen.width / Screen.height;
            return new Vector3(0.5f + d.x / (2f * halfHeight * aspect), 0.5f + d.y / (2f * halfHeight), d.z);
        }
    }

    public class Collider : Component
    {
    }

    public class SphereCollider : Collider
    {
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }
}
