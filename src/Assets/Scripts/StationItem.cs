/*
 * Shows a result icon and a package effect on a station when a vehicle arrives at it. Awake hides
 * the icon, creates the particle effect as a child and subscribes to the global arrival event. The
 * handler ignores events for other level items, picks the correct or wrong icon, runs the
 * show-and-hide coroutine, and plays the particles only on a match.
 */
using System.Collections;
using Assets.Scripts.Helpers;
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts
{
    public class StationItem : LevelItemBase
    {
        private GameConfig GameConfig;
        
        private GameObject _icon;
        private SpriteRenderer _iconSpriteRenderer;
        private Vector3 _iconScale;

        private GameObject _packageEffect;
        private ParticleSystem _packageEffectParticleSystem;
        
        private readonly Vector3 _packageEffectPosition = new Vector3(0, 0.5f, 0);

        protected override void Awake()
        {
            Type = LevelItemType.Station;
            GameConfig = GameConfig.Instance;
            base.Awake();

            _icon = transform.Find("Icon").gameObject;
            _iconSpriteRenderer = _icon.GetComponent<SpriteRenderer>();
            // The authored scale is saved before the icon is shrunk to zero, so the animation can
            // grow it back to its original size.
            _iconScale = _icon.transform.localScale;

            _packageEffect = Instantiate(GameConfig.PackageEffect);
            _packageEffect.transform.parent = transform;
            _packageEffect.transform.localPosition = _packageEffectPosition;
            _packageEffectParticleSystem = _packageEffect.GetComponent<ParticleSystem>();

            // Renderer.material gives this renderer its own material, so fading its alpha changes
            // only this station's icon.
            _iconSpriteRenderer.material.color = new Vector4(1f, 1f, 1f, 0f);
            _icon.transform.localScale = Vector3.zero;

            EventBus.OnVehicleReachedToOutputPoint += HandleOnVehicleReachedToOutputPoint;
        }

        private void HandleOnVehicleReachedToOutputPoint(VehicleBase vehicle, LevelItemBase levelItem, bool isMatched)
        {
            // Every station receives every arrival event, so the handler compares GameObjects to
            // react only to its own.
            if (levelItem.gameObject != gameObject)
            {
                return;
            }

            _iconSpriteRenderer.sprite = isMatched ? GameConfig.HomeCorrectIcon : GameConfig.HomeWrongIcon;

            // Each arrival starts a new coroutine; an earlier one keeps running, and its tweens
            // overlap with the new ones.
            StartCoroutine(StartVehicleReachedAnimations());

            if (isMatched)
            {
                _packageEffectParticleSystem.Play();
            }
        }

        private IEnumerator StartVehicleReachedAnimations()
        {
            if (GameConfig.IsHomePuchScaleEnabled)
            {
                transform.DOPunchScale(Vector3.one * GameConfig.HomePunchScaleValue, GameConfig.HomePunchScaleDuration);
            }

            _icon.transform.DOScale(_iconScale, GameConfig.HomeIconScaleDuration);
            _icon.GetComponent<SpriteRenderer>().material.DOFade(1.0f, GameConfig.HomeIconFadeDuration);

            yield return new WaitForSeconds(GameConfig.HomeIconWaitTimeBeforeDisappear);

            _icon.transform.DOScale(Vector3.zero, GameConfig.HomeIconScaleDuration);
            _icon.GetComponent<SpriteRenderer>().material.DOFade(0.0f, GameConfig.HomeIconFadeDuration);
        }

        private void OnDestroy()
        {
            EventBus.OnVehicleReachedToOutputPoint -= HandleOnVehicleReachedToOutputPoint;
        }
    }
}
