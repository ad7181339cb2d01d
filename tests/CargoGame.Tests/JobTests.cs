/*
 * Plays the game end to end through a HostSession by sending it text commands such as press,
 * click, key, tap and wait, then asserting on the text the session exposes: Screen, a single Line,
 * Coins and the Transcript. Most tests start at the main menu through AtMainMenu, which can first
 * seed a save built by Progress into a new temporary folder, and StartLevel then walks the menus
 * into a level. Stored results are checked by reading the data folder back with
 * InProcess.LoadGameData. Tests that restart the game keep the first session's DataPath and pass
 * it to the second, so the first must quit before the second opens.
 */
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Entities;
using Xunit;

namespace CargoGame.Tests
{
    /// <summary>Tests of what the game offers a player, each played through the example host as a player plays it.</summary>
    public class JobTests
    {
        /// <summary>
        /// Returns a host only once its screen reports the main page. When saved is given, a new
        /// folder is always created and any dataPath passed alongside is replaced by it. With
        /// neither argument the host picks its own folder, which later tests read back through
        /// DataPath.
        /// </summary>
        private static HostSession AtMainMenu(GameData saved = null, IDictionary<string, string> settings = null, string dataPath = null)
        {
            if (saved != null)
            {
                // Each seeded test gets its own folder, so saves from one test never leak into
                // another.
                dataPath = Directory.CreateTempSubdirectory("cargo-game-").FullName;
                InProcess.SaveGameData(dataPath, saved);
                // Marking the gift as taken keeps the start from adding a daily gift to the seeded
                // coins. Tests such as the power-up one depend on that exact count (250 less two
                // buys of 100 leaves 50).
                InProcess.GiftTakenToday(dataPath);
            }

            var session = new HostSession(dataPath, settings);
            // Blocks until the text appears, so callers may act on the menu at once.
            session.WaitFor("page: MAIN");
            return session;
        }

        /// <summary>A saved game with the first levels played for one star, so the next can be chosen.</summary>
        private static GameData Progress(int unlockedLevelIndex, int coins = 300)
        {
            // Coins default to 300, the figure the shop and cloud tests compare against.
            var data = new GameData { CoinCount = coins };
            // Every level below the unlocked index gets one star and score 10. For example,
            // Progress(2) completes indexes 0 and 1 and unlocks index 2, which is the button
            // btnLevel3.
            for (var i = 0; i < unlockedLevelIndex; i++) data.SetCompletedLevel(i, LevelType.Classic, new LevelResult { Star = 1, Score = 10 });
            // The unlocked index is set directly on CompletedClassicLevels rather than derived
            // from the completed levels.
            data.CompletedClassicLevels.UnlockedLevelIndex = unlockedLevelIndex;
            return data;
        }

        /// <summary>
        /// level is the 1-based button number, one more than its saved index. The first press is
        /// TapToPlay, so this must start from the main page.
        /// </summary>
        private static void StartLevel(HostSession game, int level)
        {
            game.Do("press TapToPlay");
            game.Do("press ShowLevelSelectionMenu");
            game.Do("click MenuContainer/LevelSelection/Group/btnLevel" + level);
            game.WaitFor("page: IN_GAME");
        }

        [Fact]
        public void StartShowsTheSplashThenTheDailyGiftOnceADayThenTheMainMenu()
        {
            string dataPath;
            // A session with no data path starts from empty storage, so it shows the splash and
            // then the gift.
            using (var first = new HostSession())
            {
                dataPath = first.DataPath;
                Assert.Contains("scene: Splash", first.Screen);
                first.Do("wait 6");
                Assert.Contains("scene: DailyGift", first.Screen);
                first.WaitFor("page: MAIN");
                // Quitting before the using block ends lets the second session reopen the same
                // folder.
                first.Quit();
            }

            // The same folder on the same day skips the gift, so the main menu follows the splash
            // directly.
            using (var second = new HostSession(dataPath))
            {
                second.Do("wait 6");
                Assert.Contains("scene: Main", second.Screen);
                Assert.Contains("page: MAIN", second.Screen);
            }
        }

        [Fact]
        public void DailyGiftGrantsAndShowsACoinGiftThenOpensTheMainMenu()
        {
            using (var game = new HostSession())
            {
                var shown = game.WaitFor("shown: DailyGiftDrawings");
                // The gift is the text between the first '[' and the trailing ']' of the page
                // line; for example "[100]" gives 100.
                var gift = int.Parse(game.Line("page:").Split('[')[1].TrimEnd(']'));
                Assert.Contains(gift, new[] { 50, 100, 150, 200 });
                // The gift is added to the 300 coins the new game shows, both on screen and on the
                // main menu.
                Assert.Contains("coins: " + (300 + gift), game.Screen);
                game.WaitFor("page: MAIN");
                Assert.Contains("MainMenu [TAP TO PLAY / " + (300 + gift), game.Screen);
            }
        }

        [Fact]
        public void MenusOpenWithTheirButtonsAndCloseWithTheBackKeyAndTheQuitPromptQuits()
        {
            using (var game = AtMainMenu(Progress(0)))
            {
                Assert.Contains("page: LEVEL_TYPE_SELECTION", game.Do("press TapToPlay"));
                Assert.Contains("page: LEVEL_SELECTION", game.Do("press ShowLevelSelectionMenu"));
                // Escape steps back one menu at a time. On the main page it opens the quit prompt
                // instead, as shown at the end of this test.
                Assert.Contains("page: LEVEL_TYPE_SELECTION", game.Do("key Escape"));
                Assert.Contains("page: MAIN", game.Do("key Escape"));
                Assert.Contains("page: OPTIONS", game.Do("press ShowOptionsMenu"));
                Assert.Contains("page: MAIN", game.Do("key Escape"));
                Assert.Contains("page: INFO", game.Do("press ShowInfoMenu"));
                Assert.Contains("page: MAIN", game.Do("press ShowMainMenu"));
                Assert.Contains("modal: ConfirmQuitModal [Do you want to Quit?", game.Do("key Escape"));
                // HideModals closes the prompt without quitting, so the prompt can be opened again
                // by its own button.
                Assert.DoesNotContain("modal:", game.Do("press HideModals"));
                Assert.Contains("modal: ConfirmQuitModal", game.Do("press AskToQuitApp"));
                Assert.Contains("game closed", game.Do("press QuitApp"));
            }
        }

        [Fact]
        public void LevelSelectionShowsPagesOfTenWithLocksAndTheSavedStars()
        {
            var saved = Progress(2);
            // Overrides level index 0 with three stars, while index 1 keeps the single star from
            // Progress.
            saved.SetCompletedLevel(0, LevelType.Classic, new LevelResult { Star = 3, Score = 40 });
            using (var game = AtMainMenu(saved))
            {
                game.Do("press TapToPlay");
                game.Do("press ShowLevelSelectionMenu");
                // Completed buttons read "number stars*", the unlocked but unplayed one shows only
                // its number, and later ones show locked.
                Assert.Contains("levels: btnLevel1=1 3*, btnLevel2=2 1*, btnLevel3=3, btnLevel4=locked", game.Screen);
                Assert.Contains("btnLevel10=locked | page 1/2", game.Screen);
                // Ten buttons per page. With only three levels open, the whole second page is
                // locked.
                Assert.Contains("levels: btnLevel1=locked, btnLevel2=locked | page 2/2", game.Do("press LevelSelectionMenu_Next"));
                Assert.Contains("page 1/2", game.Do("press LevelSelectionMenu_Prev"));
                game.Do("click MenuContainer/LevelSelection/Group/btnLevel4");
                // Clicking a locked button leaves the selection page in place even after two
                // seconds.
                Assert.Contains("page: LEVEL_SELECTION", game.Do("wait 2"));
                game.Do("click MenuContainer/LevelSelection/Group/btnLevel3");
                game.WaitFor("page: IN_GAME");
                // The scene is named by the button number, so btnLevel3 loads scene 3.
                Assert.Contains("scene: 3", game.Screen);
            }
        }

        [Fact]
        public void ClassicLevelIsWonByRoutingEachTruckAndSavesItsStarsAndUnlocksTheNext()
        {
            // Progress(1) unlocks index 1, which StartLevel reaches as level 2.
            using (var game = AtMainMenu(Progress(1)))
            {
                var coins = game.Coins;
                StartLevel(game, 2);
                Assert.Contains("level: packages 0/3 | health 3", game.Screen);
                Assert.Contains("switch Switch: direction 0 -> Road-A", game.Screen);
                // Called with no argument, PlayLevel ends in a win, with all three packages
                // delivered and full health.
                game.PlayLevel();
                game.WaitFor("page: GAME_COMPLETE");
                Assert.Contains("stars: 3", game.Screen);
                Assert.Contains("score badge: NewHighScore", game.Screen);
                Assert.Contains("level: packages 3/3 | health 3", game.Screen);
                // A three-star win adds 50 coins, and the same sum reaches the saved file.
                Assert.Equal(coins + 50, game.Coins);
                Assert.Contains("reported to 'LEADERBOARD_TOP_SCORE_ID'", game.Transcript);
                Assert.Contains("reported to 'LEADERBOARD_PACKAGE_COMBO_ID'", game.Transcript);

                var saved = InProcess.LoadGameData(game.DataPath);
                Assert.Equal(3, saved.GetLevelResult(1, LevelType.Classic).Star);
                // Winning index 1 raises the unlocked index to 2.
                Assert.Equal(2, saved.GetUnlockedLevelIndex(LevelType.Classic));
                Assert.Equal(coins + 50, saved.CoinCount);

                game.Do("press NextLevelOrQuit");
                game.WaitFor("scene: 3");
                game.WaitFor("page: IN_GAME");
                game.Do("press PauseGame");
                // Restarting from the pause emits level_restart and reloads the same scene.
                Assert.Contains("level_restart", game.Do("press RestartGame"));
                game.WaitFor("page: IN_GAME");
                Assert.Contains("scene: 3", game.Screen);
                game.Do("press PauseGame");
                game.Do("press QuitLevel");
                game.WaitFor("page: MAIN");
                game.Do("press TapToPlay");
                // The level menu reflects the new three-star result without a restart of the host.
                Assert.Contains("btnLevel2=2 3*, btnLevel3=3, btnLevel4=locked", game.Do("press ShowLevelSelectionMenu"));
            }
        }

        [Fact]
        public void LosingOffersOneContinueForCoinsThenShowsTheGameOverMenu()
        {
            using (var game = AtMainMenu(Progress(1)))
            {
                var coins = game.Coins;
                StartLevel(game, 2);
                // With these arguments the level ends in a loss, as the assertions on the offer
                // and game-over pages show.
                game.PlayLevel(1);
                // The offer reads countdown / price / ad. The countdown drops from 10 to 9 after
                // one second of waiting.
                Assert.Contains("page: GAME_OVER_OFFER | shown: GameOverOffer [10 / 50 / WatchAd]", game.Screen);
                Assert.Contains("GameOverOffer [9 /", game.Do("wait 1"));

                game.Do("press PayCoinsToResumeGame");
                // Paying takes the offered 50 coins and resumes with health 1.
                Assert.Equal(coins - 50, game.Coins);
                Assert.Contains("health 1", game.Screen);
                game.WaitFor("page: IN_GAME");
                game.PlayLevel(3);
                // A second loss skips the offer and goes straight to the final game-over menu, so
                // only one continue is given per level.
                Assert.Contains("page: GAME_OVER | shown: InGameGameOverMenu [Game Over / Restart / Home Menu]", game.Screen);
                // No result may be stored for a lost level, so a missing result is read as zero
                // stars.
                Assert.Equal(0, InProcess.LoadGameData(game.DataPath).GetLevelResult(1, LevelType.Classic)?.Star ?? 0);
            }
        }

        [Fact]
        public void EndlessGameRunsUntilTheLivesRunOutAndKeepsTheBestResult()
        {
            using (var game = AtMainMenu(Progress(1)))
            {
                game.Do("press TapToPlay");
                // Endless mode is started from the level type menu rather than from a numbered
                // level.
                game.Do("press PlayEndlessGame");
                game.WaitFor("page: IN_GAME");
                Assert.Contains("scene: Endless", game.Screen);
                game.PlayLevel(3);
                Assert.Contains("page: GAME_OVER_OFFER", game.Screen);
                Assert.Contains("health 0", game.Screen);

                game.Do("press SkipGameOverOffer");
                // Skipping the offer ends an endless run on the complete page, with a score but no
                // stars line.
                Assert.Contains("page: GAME_COMPLETE", game.Screen);
                Assert.DoesNotContain("stars:", game.Screen);
                // The best endless result is kept at index 0. Its star and score must match what
                // the complete page showed.
                var best = InProcess.LoadGameData(game.DataPath).CompletedEndlessLevels[0];
                Assert.Equal(1, best.Star);
                Assert.Contains("Score: " + best.Score, game.Screen);
            }
        }

        [Fact]
        public void PauseStopsTheLevelAndResumesAfterTheCountdown()
        {
            using (var game = AtMainMenu(Progress(1)))
            {
                StartLevel(game, 2);
                game.Do("wait 1");
                // Shortly after the start the truck is still at the entry, and a three-second
                // pause leaves it there.
                Assert.EndsWith("on Entry", game.Line("truck "));
                Assert.Contains("page: GAME_PAUSE", game.Do("key Escape"));
                Assert.Contains("speed x0", game.Screen);
                game.Do("wait 3");
                Assert.EndsWith("on Entry", game.Line("truck "));

                // Resuming counts down before time runs again, so only after three seconds is the
                // speed x1 and the truck on the road.
                Assert.Contains("page: IN_GAME", game.Do("press ResumeGame"));
                game.Do("wait 3");
                Assert.Contains("speed x1", game.Screen);
                Assert.EndsWith("on Road", game.Line("truck "));

                // A pause while sped up stops time too.
                game.Do("press ToggleSpeed");
                Assert.Contains("speed x0", game.Do("press PauseGame"));
                // The output of the resume and of the wait are joined. After the countdown the
                // speed returns to x1, not to the sped-up x2.
                Assert.Contains("speed x1", game.Do("press ResumeGame") + game.Do("wait 3"));

                // Quitting from a pause in level 1's start countdown, before its tutorial freezes time.
                game.Do("press PauseGame");
                game.Do("press QuitLevel");
                game.WaitFor("page: MAIN");
                // Level 1 is the tutorial level. Pausing at once reaches the pause page before the
                // tutorial card freezes time.
                StartLevel(game, 1);
                Assert.Contains("page: GAME_PAUSE", game.Do("press PauseGame"));
                game.Do("press QuitLevel");
                game.WaitFor("page: MAIN");
            }
        }

        [Fact]
        public void SpeedUpTogglesAndThePaidSlowDownSpendsCoinsForAWhile()
        {
            // 60 coins pay for one slow-down at 50 and leave 10, too few for a second.
            using (var game = AtMainMenu(Progress(1, 60)))
            {
                StartLevel(game, 2);
                Assert.Contains("speed x2", game.Do("press ToggleSpeed"));
                Assert.Contains("speed x1", game.Do("press ToggleSpeed"));

                var coins = game.Coins;
                Assert.Contains("speed x0.5", game.Do("press RequestGameSlowDown"));
                Assert.Equal(coins - 50, game.Coins);
                // While slowed down, the speed toggle has no effect.
                Assert.Contains("speed x0.5", game.Do("press ToggleSpeed"));
                Assert.Contains("speed x0.5", game.Do("wait 4.5"));
                // The slow-down lasts more than 4.5 and at most 5.5 seconds, after which the speed
                // is x1 again.
                Assert.Contains("speed x1", game.Do("wait 1"));

                // With 10 coins left the request does nothing and no coins are taken.
                Assert.Contains("speed x1", game.Do("press RequestGameSlowDown"));
                Assert.Equal(coins - 50, game.Coins);
            }
        }

        [Fact]
        public void TutorialCardsShowOneByOneWithTimeFrozenOnTheTutorialLevel()
        {
            // Progress(0) unlocks only index 0, the tutorial level.
            using (var game = AtMainMenu(Progress(0)))
            {
                StartLevel(game, 1);
                game.WaitFor("basic tutorial 1 text / Got it]");
                Assert.Contains("speed x0", game.Screen);
                var truck = game.Line("truck ");
                // With the card shown the speed is x0, so the truck line is unchanged after two
                // seconds.
                game.Do("wait 2");
                Assert.Equal(truck, game.Line("truck "));

                // Cards 2 to 5 each follow one press of the step button.
                for (var card = 2; card <= 5; card++)
                {
                    Assert.Contains("/ basic tutorial " + card + " text / Got it]", game.Do("press StepNextBasicTutorial"));
                }

                // The sixth press ends the tutorial: no card remains, an analytics event is
                // emitted and time runs at x1.
                var done = game.Do("press StepNextBasicTutorial");
                Assert.Contains("tutorial_complete", done);
                Assert.DoesNotContain("basic tutorial", game.Screen);
                Assert.Contains("speed x1", game.Screen);
            }
        }

        [Fact]
        public void OptionsToggleSoundHdEffectsAndLanguageAndApplyThemAtTheNextStart()
        {
            string dataPath;
            using (var game = AtMainMenu(Progress(0)))
            {
                dataPath = game.DataPath;
                Assert.Contains("options: sound on | hd effects on | language en", game.Do("press ShowOptionsMenu"));
                Assert.Contains("volume 0", game.Do("press ToggleSound"));
                Assert.Contains("shadows Disable", game.Do("press ToggleHdEffects"));
                // Toggling the language rewrites the open menu in Turkish; a second toggle returns
                // it to English.
                Assert.Contains("OptionsMenu [Ayarlar / Geri / Ses / HD Efektler / Türkçe", game.Do("press ToggleLanguage"));
                Assert.Contains("OptionsMenu [Options / Back / Sound / HD Effects / English", game.Do("press ToggleLanguage"));
                // A third toggle leaves Turkish as the saved choice before the quit.
                game.Do("press ToggleLanguage");
                game.Quit();
            }

            // Passing only dataPath reopens the same folder without seeding a new save.
            using (var again = AtMainMenu(dataPath: dataPath))
            {
                // Language, shadows and volume are all restored at start, before the options menu
                // is opened.
                Assert.Contains("MainMenu [OYNAMAK İÇİN DOKUN", again.Screen);
                Assert.Contains("shadows Disable", again.Screen);
                Assert.Contains("volume 0", again.Screen);
                Assert.Contains("options: sound off | hd effects off | language tr", again.Do("press ShowOptionsMenu"));
            }
        }

        [Fact]
        public void PowerUpsCostCoinsAndAreRefusedWithAMessageWithoutEnough()
        {
            // 250 coins pay for two power-ups at 100 each and leave 50.
            using (var game = AtMainMenu(Progress(0, 250)))
            {
                game.Do("press ShowPowerUpsMenu");
                Assert.Contains("coins: 150", game.Do("press BuyVehicleRepair"));
                Assert.Contains("coins: 50", game.Do("press BuyGameSlowDown"));
                // The refused buy shows an error modal and leaves the coins unchanged.
                Assert.Contains("modal: ErrorModal [Don't Have Enough Coins / Ok]", game.Do("press BuyVehicleRepair"));
                Assert.Contains("coins: 50", game.Screen);

                var saved = InProcess.LoadGameData(game.DataPath);
                Assert.Equal(50, saved.CoinCount);
                // After one purchase of each, both saved counts are 3.
                Assert.Equal(3, saved.EarnedPowerUps.VehicleRepair);
                Assert.Equal(3, saved.EarnedPowerUps.GameSlowDown);
            }
        }

        [Fact]
        public void ShopSellsThroughTheStoreWhichAnswersUnpaidAndRestoresOnlyOnApple()
        {
            using (var game = AtMainMenu(Progress(0)))
            {
                // The shopping menu lists product names and prices as the store answers them.
                Assert.Contains("10.000 coins / $0.99 / Remove Ads / $0.99", game.Do("press ShowShoppingMenu"));
                game.Do("press Buy_1K_COIN");
                // The store reports the payment as declined after half a second, and no coins are
                // added.
                Assert.Contains("modal: ErrorModal [Payment not succeed. Reason: PaymentDeclined / Ok]", game.Do("wait 0.5"));
                Assert.Equal(300, game.Coins);
                // On the default platform restoring fails at once with a message.
                Assert.Contains("RestorePurchases FAIL. Not supported on this platform", game.Do("press RestorePurchases"));
            }

            // The UNITY_PLATFORM setting makes the host run as IPhonePlayer, where restore
            // succeeds after a short wait.
            using (var game = AtMainMenu(Progress(0), new Dictionary<string, string> { ["UNITY_PLATFORM"] = "IPhonePlayer" }))
            {
                game.Do("press ShowShoppingMenu");
                game.Do("press RestorePurchases");
                Assert.Contains("modal: InfoModal [Previously bought products successfully restored", game.Do("wait 0.5"));
            }
        }

        [Fact]
        public void PlayGamesSignsInSilentlyAndShowsAchievementsAndLeaderboardsWhileSignedIn()
        {
            using (var game = AtMainMenu(Progress(0)))
            {
                // Sign-in happens without a prompt, and while signed in the main menu shows the
                // achievements and leaderboard buttons.
                game.WaitFor("MainMenu [TAP TO PLAY / 300 / Achievements / Leaderboards]");
                Assert.Contains("[PlayGames] signed in", game.Transcript);
                Assert.Contains("ACHIEVEMENT_LOGIN_ID", game.Do("press ShowAchievements"));
                Assert.Contains("leaderboard", game.Do("press ShowLeaderboards"));
                game.Do("press SignOut");
                // After signing out, asking for achievements opens the sign-in modal instead.
                Assert.Contains("modal: SignInModal", game.Do("press ShowAchievements"));
                game.Do("press SignIn");
                Assert.DoesNotContain("modal:", game.Do("wait 0.5"));
                // The store_opened event is only checked once sign-in is restored.
                Assert.Contains("[Analytics] store_opened", game.Do("press ShowShoppingMenu"));
            }

            // PLAY_GAMES_OFFLINE makes sign-in fail. The menu then lacks the two buttons, the shop
            // asks for sign-in, and signing in shows an error.
            using (var offline = AtMainMenu(Progress(0), new Dictionary<string, string> { ["PLAY_GAMES_OFFLINE"] = "1" }))
            {
                Assert.Contains("MainMenu [TAP TO PLAY / 300]", offline.Screen);
                Assert.Contains("modal: SignInModal", offline.Do("press ShowShoppingMenu"));
                offline.Do("press SignIn");
                Assert.Contains("modal: ErrorModal [There was an error while log-in", offline.Do("wait 0.5"));
            }
        }

        [Fact]
        public void CloudKeepsTheProgressOfACompletedLevelAndSaveLoadBringsItBack()
        {
            using (var game = AtMainMenu(Progress(1)))
            {
                // Before any cloud save the snapshot holds nothing, and the progress stays.
                game.Do("press ShowOptionsMenu");
                // A sync before any cloud save must neither throw nor change the 300 coins.
                game.Do("press CloudSync");
                game.Do("wait 0.5");
                Assert.DoesNotContain("Exception", game.Transcript);
                Assert.Equal(300, game.Coins);

                StartLevel(game, 2);
                // Winning a level writes the cloud save, so cloudCoins holds the coins stored
                // there.
                game.PlayLevel();
                game.Do("wait 0.5");
                Assert.Contains("[PlayGames] cloud save 'CargoMania' written", game.Transcript);
                var cloudCoins = game.Coins;

                game.Do("press QuitLevel");
                game.WaitFor("page: MAIN");
                game.Do("press ShowPowerUpsMenu");
                game.Do("press BuyVehicleRepair");
                game.Do("press BuyVehicleRepair");
                // Two repairs at 100 each bring the coins below the cloud value.
                Assert.Equal(cloudCoins - 200, game.Coins);

                game.Do("press ShowOptionsMenu");
                game.Do("press CloudSync");
                game.Do("wait 0.5");
                // Syncing loads the cloud save, bringing back its coins and undoing the two
                // repairs.
                Assert.Equal(cloudCoins, game.Coins);

                game.Do("press ShowPowerUpsMenu");
                game.Do("press BuyVehicleRepair");
                var saved = InProcess.LoadGameData(game.DataPath);
                // One more repair after the sync leaves the saved count at 3, as after a single
                // buy, and keeps the three stars from the cloud.
                Assert.Equal(cloudCoins - 100, saved.CoinCount);
                Assert.Equal(3, saved.EarnedPowerUps.VehicleRepair);
                Assert.Equal(3, saved.GetLevelResult(1, LevelType.Classic).Star);
            }
        }

        [Fact]
        public void AdsShowBannersOnMenusAnInterstitialWhenIdleAndARewardedContinueButNoneAfterRemoveAds()
        {
            using (var game = AtMainMenu(Progress(1)))
            {
                // A banner shows at the bottom on the main menu, is hidden on entering the next
                // menu and shown again on returning.
                Assert.Contains("[Ads] banner shown (Bottom)", game.Transcript);
                Assert.Contains("[Ads] banner hidden", game.Do("press TapToPlay"));
                Assert.Contains("[Ads] banner shown (Bottom)", game.Do("press ShowMainMenu"));
                // About eleven idle seconds on the menu bring an interstitial.
                Assert.Contains("[Ads] interstitial shown", game.Do("wait 11"));

                StartLevel(game, 2);
                game.PlayLevel(1);
                Assert.Contains("[Ads] rewarded video shown", game.Do("press WatchRewardAdThenContinuePlay"));
                // The rewarded video closes after 2.5 seconds and play resumes with health 1,
                // without coins being spent.
                Assert.Contains("[Ads] rewarded video closed", game.Do("wait 2.5"));
                Assert.Contains("page: IN_GAME", game.Screen);
                Assert.Contains("health 1", game.Screen);
            }

            // With ads disabled in the save, no banner or interstitial appears even after twelve
            // idle seconds.
            using (var game = AtMainMenu(new GameData { IsAdsDisabled = true }))
            {
                game.Do("wait 12");
                Assert.DoesNotContain("[Ads] banner shown", game.Transcript);
                Assert.DoesNotContain("[Ads] interstitial shown", game.Transcript);
            }
        }

        [Fact]
        public void InterstitialShowsBetweenLevelsAfterTheFirstLevelsAndNotAgainWithinTheCap()
        {
            // Progress(5) opens levels 3 to 5, which are quit in turn from a pause.
            using (var game = AtMainMenu(Progress(5)))
            {
                foreach (var level in new[] { 3, 4, 5 })
                {
                    StartLevel(game, level);
                    game.Do("press PauseGame");
                    var quit = game.Do("press QuitLevel") + game.Do("wait 3");
                    // Only quitting level 4 may show an interstitial: not after level 3, and not
                    // again after level 5 within the cap.
                    Assert.Equal(level == 4, quit.Contains("[Ads] interstitial shown"));
                    game.WaitFor("page: MAIN");
                }
            }
        }

        [Fact]
        public void SoundFollowsTheGameAndIsMutedWhileAnInterstitialShows()
        {
            using (var game = AtMainMenu(Progress(1)))
            {
                Assert.Contains("audio: MenuMusic | volume 1", game.Screen);
                // Escape on the main page opens the quit prompt and plays the button sound over
                // the menu music.
                Assert.Contains("audio: UiButton, MenuMusic", game.Do("key Escape"));
                // The idle interstitial mutes the menu music, and about three seconds later it
                // plays unmuted again.
                Assert.Contains("audio: MenuMusic (muted)", game.Do("wait 10"));
                Assert.Contains("audio: MenuMusic |", game.Do("wait 3"));

                StartLevel(game, 2);
                Assert.Contains("audio: LevelMusic, TruckDrivingEffect |", game.Do("wait 1.5"));
                // Tapping the switch plays its effect, and losing the level plays the game-over
                // effect.
                Assert.Contains("RoadSwitchEffect", game.Do("tap Switch"));
                game.PlayLevel(3);
                Assert.Contains("GameOverEffect", game.Screen);
            }
        }

        [Fact]
        public void ProgressIsSavedEncodedAndLoadedAtTheNextStart()
        {
            string dataPath;
            int coins;
            // No save is seeded, so the game starts empty and passes through the daily gift before
            // the main menu.
            using (var game = AtMainMenu())
            {
                dataPath = game.DataPath;
                game.Do("press ShowPowerUpsMenu");
                game.Do("press BuyAdditionalTime");
                coins = game.Coins;
                game.Quit();
            }

            var onDisk = File.ReadAllText(Path.Combine(dataPath, "GameData"));
            // The saved file is encoded: the coin field name never appears in its plain text, yet
            // the loader still reads the power-up count back.
            Assert.DoesNotContain("CoinCount", onDisk);
            Assert.Equal(2, InProcess.LoadGameData(dataPath).EarnedPowerUps.AdditionalTime);

            // A second start on the same day shows no gift, so the coins match those saved at
            // quit.
            using (var again = new HostSession(dataPath))
            {
                again.WaitFor("page: MAIN");
                Assert.Equal(coins, again.Coins);
            }
        }

        [Fact]
        public void RemoteSettingsChangeTheConfigTheAdCapAndEachLevel()
        {
            var remote = Path.Combine(Directory.CreateTempSubdirectory("cargo-remote-").FullName, "remote.json");
            // The remote file sets the continue price to 80, sets the interstitial cap to 0 and
            // overrides level 2.
            File.WriteAllText(remote, "{\"RequiredCoinCountToContinuePlaying\": 80, \"InterstitialAdFrequencyCapping\": 0," +
                                      " \"Level2\": {\"Duration\": 20, \"VehicleSpeed\": 1.5, \"SpaceBetweenVehicles\": 5}}");
            using (var game = AtMainMenu(Progress(5), new Dictionary<string, string> { ["UNITY_REMOTE_SETTINGS"] = remote }))
            {
                StartLevel(game, 2);
                // The override doubles the packages of level 2, from the 3 seen without it to 6.
                Assert.Contains("level: packages 0/6", game.Screen);
                game.PlayLevel(1);
                // The continue price on the offer follows the remote value instead of 50.
                Assert.Contains("GameOverOffer [10 / 80 / WatchAd]", game.Screen);

                game.Do("press SkipGameOverOffer");
                // Level 2 is quit from the game-over page; levels 4 and 5 are each started and
                // paused so they can be quit in turn.
                foreach (var level in new[] { 4, 5 })
                {
                    game.Do("press QuitLevel");
                    game.WaitFor("page: MAIN");
                    StartLevel(game, level);
                    game.Do("press PauseGame");
                }

                // With the cap at 0, quitting level 5 shows an interstitial, which the uncapped
                // test never sees after level 5.
                Assert.Contains("[Ads] interstitial shown", game.Do("press QuitLevel") + game.Do("wait 3"));
            }
        }
    }
}
