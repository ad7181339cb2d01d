/*
 * Fades in a logo, then loads either the daily-gift scene or the main scene in the background, and
 * fades the splash away once the new scene is active. Start finds the splash objects by name,
 * hides the logo and launches a coroutine that runs every later step in order. The object is kept
 * across the scene change so the coroutine can finish the fade-out and then destroy it.
 */
using System.Collections;
using Assets.Scripts.Helpers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Scripts
{
    public class SplashScreen : MonoBehaviour
    {
        private GameObject _splashScreen;
        private GameObject _splashScreenGroup;
        private Image _splashImageComponent;
        private Image _splashBgImageComponent;

        public float FadeDuration = 1.0f;
        public float WaitTimeBeforeStartLoadingGame = 3.0f;

        /// <summary>
        /// Start is called on the frame when a script is enabled just before
        /// any of the Update methods is called the first time.
        /// </summary>
        void Start()
        {
            AnalyticsEvent.GameStart();
            AnalyticsEvent.ScreenVisit("splash_screen");
            
            _splashScreen = GameObject.Find("SplashScreen");
            _splashScreenGroup = GameObject.Find("SplashScreen/Bg");
            _splashImageComponent = _splashScreen.transform.Find("Bg/Logo").GetComponent<Image>();
            _splashImageComponent.color = new Color(1f, 1f, 1f, 0.0f);

            StartCoroutine(SplashAnimation());
            
            AnalyticsEvent.Custom("splash_screen_loaded");
            
            DontDestroyOnLoad(gameObject);
        }
        
        private IEnumerator SplashAnimation()
        {
            var waitForFadeDuration = new WaitForSeconds(FadeDuration);

            yield return new WaitForSeconds(0.05f);
            // DOFade runs as a tween and does not block, so the next wait counts from the start of
            // the fade. With the defaults, the logo fades in for 1 second and then stays fully
            // shown for 2 more.
            _splashImageComponent.DOFade(1.0f, FadeDuration);

            yield return new WaitForSeconds(WaitTimeBeforeStartLoadingGame);

            var sceneLoader = SceneManager.LoadSceneAsync(GiftManager.HasDailyGift() ? AppController.DailyGiftScene : AppController.MainScene);
            // While activation is held back, Unity stops loading at progress 0.9. The loop
            // releases activation once that value is reached, then waits frame by frame until
            // isDone.
            sceneLoader.allowSceneActivation = false;
            while (!sceneLoader.isDone)
            {
                if (Mathf.Approximately(sceneLoader.progress, 0.9f))
                {
                    sceneLoader.allowSceneActivation = true;
                }

                yield return null;
            }

            _splashImageComponent.DOFade(0.0f, FadeDuration);
            yield return waitForFadeDuration;

            _splashScreenGroup.GetComponent<CanvasGroup>().DOFade(0.0f, FadeDuration);
            yield return waitForFadeDuration;
            
            DestroyImmediate(gameObject);
        }
    }
}
