// Replacement of DOTween (DG.Tweening): the tweens the scripts start (scale, punch, move on Y, fade),
// each moving its value from where it is when it starts (after any delay) to the end over its duration
// in scaled frame time, advanced once a frame by UnityPlayer.FrameUpdated.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public class Tweener
    {
        private static readonly List<Tweener> Running = new List<Tweener>();

        private readonly UnityEngine.Object _target;
        private readonly float _duration;
        private readonly bool _eased;
        private readonly Func<Action<float>> _begin;
        private Action<float> _apply;
        private float _delay, _elapsed;

        static Tweener()
        {
            UnityPlayer.FrameUpdated += () =>
            {
                float dt = Time.deltaTime;
                foreach (var tween in Running.ToArray())
                {
                    if (!tween.Step(dt))
                    {
                        Running.Remove(tween);
                    }
                }
            };
        }

        // begin reads the start value and returns what sets the value at a progress from 0 to 1.
        internal Tweener(UnityEngine.Object target, float duration, bool eased, Func<Action<float>> begin)
        {
            _target = target;
            _duration = duration;
            _eased = eased;
            _begin = begin;
            Running.Add(this);
        }

        public Tweener SetDelay(float delay)
        {
            _delay = Math.Max(0f, delay);
            return this;
        }

        // False once the tween is over, or its target destroyed.
        private bool Step(float dt)
        {
            if (_target == null)
            {
                return false;
            }
            _delay -= dt;
            if (_delay > 0f)
            {
                return true;
            }
            _elapsed -= _delay;
            _delay = 0f;
            _apply = _apply ?? _begin();
            float p = _duration <= 0f ? 1f : Math.Min(1f, _elapsed / _duration);
            // DOTween's default ease is OutQuad; a punch swings linearly in time.
            _apply(_eased ? p * (2f - p) : p);
            return p < 1f;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, true, () =>
            {
                var from = target.localScale;
                return p => target.localScale = from + (endValue - from) * p;
            });
        }

        /// <summary>Swings the scale out by punch and back, vibrato times, ending where it started.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10,
            float elasticity = 1f)
        {
            return new Tweener(target, duration, false, () =>
            {
                var from = target.localScale;
                return p =>
                {
                    float swing = p >= 1f ? 0f : (float)Math.Sin(p * Math.PI * Math.Max(1, vibrato)) * (1f - p);
                    target.localScale = from + punch * (swing < 0f ? swing * Math.Min(1f, Math.Max(0f, elasticity)) : swing);
                };
            });
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return new Tweener(target, duration, true, () =>
            {
                float from = target.position.y;
                return p =>
                {
                    var at = target.position;
                    target.position = new Vector3(at.x, from + (endValue - from) * p, at.z);
                };
            });
        }

        public static Tweener DOFade(this Material target, float endValue, float duration)
        {
            return Fade(target, endValue, duration, () => target.color, c => target.color = c);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Fade(target, endValue, duration, () => target.color, c => target.color = c);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new Tweener(target, duration, true, () =>
            {
                float from = target.alpha;
                return p => target.alpha = from + (endValue - from) * p;
            });
        }

        private static Tweener Fade(UnityEngine.Object target, float end, float duration, Func<Color> get, Action<Color> set)
        {
            return new Tweener(target, duration, true, () =>
            {
                float from = get().a;
                return p =>
                {
                    var c = get();
                    set(new Color(c.r, c.g, c.b, from + (end - from) * p));
                };
            });
        }
    }
}
