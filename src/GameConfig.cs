/*
 * Central tuning asset for the game, set in the Unity Inspector: prefabs, sprites, audio clips and
 * their volumes, materials, languages, animation timings, and economy and ad rules. On first
 * access, Instance finds the first loaded GameConfig asset. It then overwrites a subset of the
 * economy, ad and slow-down values from Unity RemoteSettings, keeping the Inspector value wherever
 * a remote key is absent.
 */
using Assets.Scripts.Entities;
using UnityEngine;
using System.Linq;
using UnityEngine.Assertions;

/// <summary>
/// Adds a Config/Game Config entry to the asset creation menu. If several GameConfig assets are
/// loaded, Instance takes whichever FindObjectsOfTypeAll returns first.
/// </summary>
[CreateAssetMenu(fileName = "GameConfig", menuName = "Config/Game Config")]
public class GameConfig : ScriptableObject
{
    [Header("Game Models")]
    [Tooltip("Oyun içinde kullanılan araç modeli (prefab)")]
    public GameObject Truck;
    public GameObject Switcher;

    [Header("Level Counts")]
    [Tooltip("\"Classic\" kategorisindeki level sayısı")]
    public int ClassicLevelCount = 1;

    [Header("Sprites")]
    [Tooltip("Doğru araç geldiğinde görünecek ikon")]
    public Sprite HomeCorrectIcon;
    [Tooltip("Yanlış araç geldiğinde görünecek ikon")]
    public Sprite HomeWrongIcon;
    public Sprite StarIcon;
    public Sprite EmptyStarIcon;
    public Sprite LevelButtonPlayed;
    public Sprite LevelButtonNotPlayed;
    public Sprite LevelButtonDisabled;
    public Sprite NewHighScore;
    public Sprite Score;
    public Sprite HealthIconActive;
    public Sprite HealthIconPassive;

    [Header("Home Particles")]
    public GameObject PackageEffect;

    [Header("General Settings")]
    [Tooltip("Her oyun sonunda kazanılacak star sayısı.")]
    public int MinimumCoinCountForEachSuccessfullGame = 50;
    [Tooltip("Kazanılan coin'i hesplarken kullanılacak çarpan")]
    [Range(1, 5)]
    public int EarnedCoinCountMultiplier = 2;
    [Tooltip("GameOver olduktan sonra kullanıcının oyuna devam edebilmesi için yapılabilecek bir teklif varsa, o teklifin geçerlilik süresini belirtir")]
    public int GameOverOfferCountdownInSeconds = 10;
    [Tooltip("Menü içinde belirtilen süre içinde herhangi bir işlem yapılmadıysa reklam gösterir")]
    public int ShowInterstitialAdInMenuInXSecond = 10;
    [Tooltip("İlk kaç bölüm için reklam göstermemyi belirtir. Maximum 5 olabilir")]
    [Range(1, 5)]
    public int DoNotShowAdForTheFirstXLevels = 3;
    [Tooltip("Oyunun yüzde kaç'ı tamamlandıktan sonra devem etmek için teklif modal'ı gösterilmesi gerektiğini belirtir")]
    public int RequiredPercentageToShowOfferModalAfterGameOver = 50;
    [Tooltip("Game Over olduktan sonra oyuna devam edebilmek için gerekli minimum coin miktarı")]
    public int RequiredCoinCountToContinuePlaying = 50;
    [Tooltip("Slow Down efekti çarpanı, örneğin yarı yarıya yavaşlatmak için 0.5 değerini kullan")]
    public float SlowDownMultiplier = 0.5f;
    [Tooltip("Speed Up efekti çarpanı, örneğin 2 kat hızlandırmak için 2 değerini kullan")]
    public float SpeedUpMultiplier = 2f;

    [Header("Dil Seçenekleri")]
    public Languages[] Languages;

    [Header("Ses Efektleri")]
    public AudioClip UiButton;
    public AudioClip MenuMusic;
    public AudioClip LevelMusic;
    public AudioClip RoadSwitchEffect;
    public AudioClip TruckDrivingEffect;
    public AudioClip ReachRightStationEffect;
    public AudioClip ReachWrongStationEffect;
    public AudioClip GameSlowDownStartedEffect;
    public AudioClip GameSlowDownCompletedEffect;
    public AudioClip GameCompletedEffect;
    public AudioClip GameOverEffect;

    [Header("Ev Materialleri")]
    public Material[] VehicleAndStationMaterials;

    [Header("Switcher Settings")]
    public float SwitcherRotationSpeed = 10;

    [Tooltip("Slow down ayarları")]
    public int GameSlowDownLengthInSeconds = 5;
    public int RequiredCoinCountForGameSlowDownEffect = 50;

    [Header("Game Logo Animation Settings")]
    public float GameLogoPunchScaleValue = 0.5f;
    public float GameLogoPunchScaleDuration = 1f;

    [Header("\"Tap To Play\" Animation Settings")]
    public float TapToPlayAnimationLoopTime = 1f;

    [Header("Home Animation Settings")]
    public bool IsHomePuchScaleEnabled = true;
    public float HomePunchScaleValue = 0.2f;
    public float HomePunchScaleDuration = 1f;

    [Header("Home Icon Animation Settings")]
    [Tooltip("İkon'un scale up/down süresi")]
    public float HomeIconScaleDuration = .5f;
    [Tooltip("İkon'un fade in/out süresi")]
    public float HomeIconFadeDuration = .5f;
    [Tooltip("Kaybolmadan önce beklemesi gereken süre")]
    public float HomeIconWaitTimeBeforeDisappear = 3;


    /// <summary>
    /// These volumes are clamped to 0 to 1 only in the Inspector, and none of them is remotely
    /// synced.
    /// </summary>
    [Range(0, 1)]
    public float UiButtonVolume = 1;
    [Range(0, 1)]
    public float MenuMusicVolume = 1;
    [Range(0, 1)]
    public float LevelMusicVolume = 1;
    [Range(0, 1)]
    public float RoadSwitchEffectVolume = 0.5f;
    [Range(0, 1)]
    public float TruckDrivingEffectVolume = 0.7f;
    [Range(0, 1)]
    public float ReachRightStationEffectVolume = 1;
    [Range(0, 1)]
    public float ReachWrongStationEffectVolume = 1;
    [Range(0, 1)]
    public float GameSlowDownStartedEffectVolume = 1;
    [Range(0, 1)]
    public float GameSlowDownCompletedEffectVolume = 1;
    [Range(0, 1)]
    public float GameCompletedEffectVolume = 1;
    [Range(0, 1)]
    public float GameOverEffectVolume = 1;

    /// <summary>
    /// Cached asset reference; it is resolved lazily and reused until Unity reports it missing.
    /// </summary>
    private static GameConfig _instance;
    public static GameConfig Instance
    {
        get
        {
            // !_instance uses UnityEngine.Object's bool conversion, which is false for null and
            // for a destroyed object, so either case triggers a new lookup.
            if (!_instance)
            {
                // FindObjectsOfTypeAll sees only assets already in memory, including ones not
                // placed in any scene. If none is loaded, FirstOrDefault gives null.
                _instance = Resources.FindObjectsOfTypeAll<GameConfig>().FirstOrDefault();

                // If no asset was found, the sync call throws on null and the empty catch swallows
                // it. _instance stays null, so the next access searches again. A failure partway
                // through the sync is swallowed the same way, keeping the fields already assigned.
                try
                {
                    _instance.SyncRemoteSettings();
                }
                catch
                {
                    // ignored
                }
            }

            return _instance;
        }
    }

    /// <summary>
    /// Each call passes the field's current value as the default, so a key missing from
    /// RemoteSettings leaves the field unchanged. For example, with no remote SpeedUpMultiplier it
    /// stays at 2. Only these nine fields are remote-tunable; all others come solely from the
    /// asset.
    /// </summary>
    void SyncRemoteSettings()
    {
        GameOverOfferCountdownInSeconds = RemoteSettings.GetInt(nameof(GameOverOfferCountdownInSeconds), GameOverOfferCountdownInSeconds);
        ShowInterstitialAdInMenuInXSecond = RemoteSettings.GetInt(nameof(ShowInterstitialAdInMenuInXSecond), ShowInterstitialAdInMenuInXSecond);
        RequiredPercentageToShowOfferModalAfterGameOver = RemoteSettings.GetInt(nameof(RequiredPercentageToShowOfferModalAfterGameOver), RequiredPercentageToShowOfferModalAfterGameOver);
        SlowDownMultiplier = RemoteSettings.GetFloat(nameof(SlowDownMultiplier), SlowDownMultiplier);
        SpeedUpMultiplier = RemoteSettings.GetFloat(nameof(SpeedUpMultiplier), SpeedUpMultiplier);
        GameSlowDownLengthInSeconds = RemoteSettings.GetInt(nameof(GameSlowDownLengthInSeconds), GameSlowDownLengthInSeconds);
        DoNotShowAdForTheFirstXLevels = RemoteSettings.GetInt(nameof(DoNotShowAdForTheFirstXLevels), DoNotShowAdForTheFirstXLevels);
        EarnedCoinCountMultiplier = RemoteSettings.GetInt(nameof(EarnedCoinCountMultiplier), EarnedCoinCountMultiplier);
        RequiredCoinCountToContinuePlaying = RemoteSettings.GetInt(nameof(RequiredCoinCountToContinuePlaying), RequiredCoinCountToContinuePlaying);
    }
}
