/*
 * Builds in code everything the game's scripts load: a GameConfig filled with named blank sprites
 * and clips, two languages, four package materials and three prefabs. It then registers one
 * builder per scene name with UnityPlayer. Every builder first calls Persistent, which creates the
 * app controller, the whole UI canvas described by UiSpec, and the sound, ads and purchase
 * managers. Level scenes then add one fixed track layout. Setup must run before any scene loads,
 * because the builders read Config. The UI tree is fully built and hidden before UiManager is
 * added, and its paths are the ones Program reads.
 */
using System;
using System.IO;
using Assets.Scripts;
using Assets.Scripts.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// What Unity would load from the project's assets and scenes: the GameConfig with placeholder
    /// art, the prefabs, and each scene's objects, built in code as the scripts look them up.
    /// </summary>
    public static class Scenes
    {
        public const string First = "Splash";
        /// <summary>
        /// Sets both Config.ClassicLevelCount and how many level scenes are registered:
        /// "Scene/Levels/Classic/1" through "/12".
        /// </summary>
        public const int ClassicLevelCount = 12;

        public static GameConfig Config { get; private set; }

        // Each line: a path under the UI canvas, then the components on it.
        private static readonly string[] UiSpec =
        {
            "MenuContainer/MainMenu/Logo", "MenuContainer/MainMenu/tapToPlay/Text Text",
            "MenuContainer/MainMenu/coinIcon/coinValue Text", "MenuContainer/MainMenu/btnAchievements/Text Text",
            "MenuContainer/MainMenu/btnLeaderboards/Text Text",
            "MenuContainer/LevelTypeSelectionMenu/Panel/btnLevelSelection/Text Text",
            "MenuContainer/LevelTypeSelectionMenu/Panel/btnEndlessGame/Text Text",
            "MenuContainer/LevelTypeSelectionMenu/btnBack/Text Text",
            "MenuContainer/LevelSelection/Back/Text Text", "MenuContainer/LevelSelection/Group",
            "MenuContainer/LevelSelection/btnPrev Button", "MenuContainer/LevelSelection/btnNext Button",
            "MenuContainer/OptionsMenu/titleOptions Text", "MenuContainer/OptionsMenu/Back/Text Text",
            "MenuContainer/OptionsMenu/Group/toggleSound Toggle", "MenuContainer/OptionsMenu/Group/toggleSound/Label Text",
            "MenuContainer/OptionsMenu/Group/toggleHdEffects Toggle",
            "MenuContainer/OptionsMenu/Group/toggleHdEffects/Label Text",
            "MenuContainer/OptionsMenu/Group/toggleLang/Background Image",
            "MenuContainer/OptionsMenu/Group/toggleLang/Label Text",
            "MenuContainer/OptionsMenu/Group/btnCloudSync/Label Text",
            "MenuContainer/OptionsMenu/Group/btnRestorePurchases/Label Text",
            "MenuContainer/InfoMenu/btnBack/Text Text",
            "MenuContainer/PowerUpsMenu/coinIcon/coinValue Text",
            "MenuContainer/PowerUpsMenu/Group/btnVehicleRepair CanvasGroup",
            "MenuContainer/PowerUpsMenu/Group/btnVehicleSpeedUp CanvasGroup",
            "MenuContainer/PowerUpsMenu/Group/btnGameSlowDown CanvasGroup",
            "MenuContainer/PowerUpsMenu/Group/btnAdditionalTime CanvasGroup",
            "MenuContainer/ShoppingMenu/coinIcon/coinValue Text", "MenuContainer/ShoppingMenu/btnBack/Text Text",
            "MenuContainer/ShoppingMenu/OffersGroup/btnCoins1K/name Text",
            "MenuContainer/ShoppingMenu/OffersGroup/btnCoins1K/price Text",
            "MenuContainer/ShoppingMenu/OffersGroup/btnCoins5K/name Text",
            "MenuContainer/ShoppingMenu/OffersGroup/btnCoins5K/price Text",
            "MenuContainer/ShoppingMenu/OffersGroup/btnCoins10K/name Text",
            "MenuContainer/ShoppingMenu/OffersGroup/btnCoins10K/price Text",
            "MenuContainer/ShoppingMenu/OffersGroup/btnRemoveAds CanvasGroup",
            "MenuContainer/ShoppingMenu/OffersGroup/btnRemoveAds/name Text",
            "MenuContainer/ShoppingMenu/OffersGroup/btnRemoveAds/price Text",
            "MenuContainer/InGameMenu/coinIcon/coinValue Text", "MenuContainer/InGameMenu/packages/passedVehicles Text",
            "MenuContainer/InGameMenu/healthBar/Group", "MenuContainer/InGameMenu/slowMotion Button",
            "MenuContainer/InGameMenu/slowMotion/cost CanvasGroup", "MenuContainer/InGameMenu/toggleSpeed Button Image",
            "MenuContainer/InGameMenu/Tutorials",
            "MenuContainer/InGamePauseMenu/Paused Text", "MenuContainer/InGamePauseMenu/Group/btnResume/Text Text",
            "MenuContainer/InGamePauseMenu/Group/btnRestart/Text Text",
            "MenuContainer/InGamePauseMenu/Group/btnQuitGame/Text Text",
            "MenuContainer/InGameGameComplete/Text Text", "MenuContainer/InGameGameComplete/StarsGroup",
            "MenuContainer/InGameGameComplete/Panel/ScoreGroup/Image Image",
            "MenuContainer/InGameGameComplete/Panel/ScoreGroup/score Text",
            "MenuContainer/InGameGameComplete/Panel/EarnedCoins/coinValue Text",
            "MenuContainer/InGameGameComplete/Group/btnNextLevel/Text Text",
            "MenuContainer/InGameGameComplete/Group/btnRestart/Text Text",
            "MenuContainer/InGameGameComplete/Group/btnHome/Text Text",
            "MenuContainer/GameOverOffer/Countdown Text", "MenuContainer/GameOverOffer/Group/btnUseCoin/Text Text",
            "MenuContainer/GameOverOffer/Group/btnWatchAd/Text Text",
            "MenuContainer/InGameGameOverMenu/GameOver Text", "MenuContainer/InGameGameOverMenu/Group/btnRestart/Text Text",
            "MenuContainer/InGameGameOverMenu/Group/btnQuitGame/Text Text",
            "MenuContainer/DailyGiftDrawings/Image/message Text",
            "MenuContainer/Loader CanvasGroup", "MenuContainer/Loader/Text Text",
            "ModalContainer/SignInModal/Text Text", "ModalContainer/SignInModal/Group/btnCancel/Text Text",
            "ModalContainer/SignInModal/Group/btnSignIn/Text Text", "ModalContainer/ConfirmQuitModal/Text Text",
            "ModalContainer/ConfirmQuitModal/Group/btnNo/Text Text", "ModalContainer/ConfirmQuitModal/Group/btnYes/Text Text",
            "ModalContainer/WaitingModal/Text Text", "ModalContainer/InfoModal/Text Text",
            "ModalContainer/InfoModal/btnOk/Text Text", "ModalContainer/ErrorModal/Text Text",
            "ModalContainer/ErrorModal/btnOk/Text Text"
        };

        /// <summary>
        /// One tutorial card is made under InGameMenu/Tutorials for each name; only "switcher" also
        /// gets a WorldToScreenPositionHelper.
        /// </summary>
        private static readonly string[] TutorialCards = { "mountain", "switcher", "slow-down", "speed-up", "packages" };

        /// <summary>Makes the assets and registers every scene the scripts load.</summary>
        public static void Setup()
        {
            MakeAssets();

            UnityPlayer.RegisterScene(First, () =>
            {
                Persistent();
                var splash = new GameObject("SplashScreen");
                var bg = Child(splash.transform, "Bg");
                bg.AddComponent<CanvasGroup>();
                Child(bg.transform, "Logo").AddComponent<Image>();
                // SplashScreen is added last, once its Bg and Logo children already exist.
                splash.AddComponent<SplashScreen>();
            });
            UnityPlayer.RegisterScene(AppController.DailyGiftScene, () =>
            {
                Persistent();
                new GameObject("DailyGift").AddComponent<DailyGift>();
            });
            // The main scene holds nothing beyond the objects every scene shares.
            UnityPlayer.RegisterScene(AppController.MainScene, Persistent);
            for (var i = 1; i <= ClassicLevelCount; i++)
            {
                // The loop variable is copied so each lambda keeps its own number; a for variable
                // is shared across iterations, so without the copy every builder would see 13.
                var order = i;
                UnityPlayer.RegisterScene("Scene/Levels/Classic/" + order, () =>
                {
                    Persistent();
                    // The name "Level" + order becomes the controller's RemoteSettingsKey, and
                    // only level 1 is marked as the tutorial.
                    Level("Level" + order, order == 1, false);
                });
            }

            UnityPlayer.RegisterScene("Scene/Levels/Endless", () =>
            {
                Persistent();
                Level("Endless", false, true);
            });
        }

        private static void MakeAssets()
        {
            Config = ScriptableObject.CreateInstance<GameConfig>();
            Config.name = "GameConfig";
            // The copy in the config must agree with the number of scenes registered in Setup.
            Config.ClassicLevelCount = ClassicLevelCount;

            // Blank placeholder art and sound, each named after the field that holds it.
            foreach (var field in typeof(GameConfig).GetFields())
            {
                // Only public fields are visited. A Sprite field such as StarIcon gets a sprite
                // named "StarIcon", which Program compares by reference when counting stars and
                // prints by name for the score badge.
                if (field.FieldType == typeof(Sprite)) field.SetValue(Config, new Sprite { name = field.Name });
                if (field.FieldType == typeof(AudioClip)) field.SetValue(Config, new AudioClip { name = field.Name });
            }

            var english = ScriptableObject.CreateInstance<Languages>();
            english.name = "English";
            english.LanguageImage = new Sprite { name = "LanguageImage" };

            // The second language, its texts read from Turkish.json beside the host.
            var turkish = JsonUtility.FromJson<Languages>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Turkish.json")));
            turkish.name = "Turkish";
            turkish.LanguageImage = new Sprite { name = "LanguageImage" };
            Config.Languages = new[] { english, turkish };

            Config.VehicleAndStationMaterials = new Material[4];
            // The four materials are named "Package-1" to "Package-4", the names Program prints
            // for stations and trucks.
            for (var i = 0; i < 4; i++) Config.VehicleAndStationMaterials[i] = new Material { name = "Package-" + (i + 1) };

            Config.Truck = UnityPlayer.CreatePrefab("Truck");
            Config.Truck.AddComponent<Truck>();
            // The truck prefab gets a Body child holding a MeshRenderer.
            Child(Config.Truck.transform, "Body").AddComponent<MeshRenderer>();

            Config.Switcher = UnityPlayer.CreatePrefab("Switcher");
            Config.PackageEffect = UnityPlayer.CreatePrefab("PackageEffect");
            // The package-effect prefab carries a ParticleSystem component.
            Config.PackageEffect.AddComponent<ParticleSystem>();
        }

        /// <summary>The objects every scene holds, as the scenes' prefabs would bring them.</summary>
        private static void Persistent()
        {
            // Config is set on AppController right after AddComponent, before the UI and the
            // managers are created.
            new GameObject("AppController").AddComponent<AppController>().GameConfig = Config;
            Ui();
            new GameObject("SoundManager").AddComponent<SoundManager>().GameConfig = Config;
            new GameObject("AdsManager").AddComponent<AdsManager>();
            new GameObject("IAPManager").AddComponent<IAPManager>();
        }

        private static void Ui()
        {
            var canvas = new GameObject("UI");
            foreach (var line in UiSpec)
            {
                // The first space-separated part is the path, and the rest name components.
                // "MenuContainer/Loader CanvasGroup" makes or reuses the Loader node and adds
                // CanvasGroup, which is looked for in UnityEngine.UI first and then in
                // UnityEngine.
                var parts = line.Split(' ');
                // Node reuses the parts that already exist, so lines with a shared prefix hang off
                // the same objects.
                var node = Node(canvas.transform, parts[0]);
                for (var i = 1; i < parts.Length; i++) node.AddComponent(typeof(Text).Assembly.GetType("UnityEngine.UI." + parts[i]) ?? typeof(Text).Assembly.GetType("UnityEngine." + parts[i]));
            }

            var levels = canvas.transform.Find("MenuContainer/LevelSelection/Group");
            // Ten level buttons, each with bg, bg/Text, bg/lock and three star images: the
            // children Program.Levels reads.
            for (var i = 1; i <= 10; i++)
            {
                var button = Child(levels, "btnLevel" + i);
                button.AddComponent<Button>();
                Node(button.transform, "bg").AddComponent<Image>();
                Node(button.transform, "bg/Text").AddComponent<Text>();
                Node(button.transform, "bg/lock").AddComponent<Image>();
                Stars(Child(button.transform, "Stars").transform);
            }

            Stars(canvas.transform.Find("MenuContainer/InGameGameComplete/StarsGroup"));
            var health = canvas.transform.Find("MenuContainer/InGameMenu/healthBar/Group");
            // Three health images under the health bar group.
            for (var i = 1; i <= 3; i++) Child(health, "health" + i).AddComponent<Image>();

            var tutorials = canvas.transform.Find("MenuContainer/InGameMenu/Tutorials");
            foreach (var card in TutorialCards)
            {
                // Tutorial cards get a RectTransform at creation; the other nodes built here have
                // a plain Transform.
                var cardObject = new GameObject(card, typeof(RectTransform));
                cardObject.transform.parent = tutorials;
                Node(cardObject.transform, "Text").AddComponent<Text>();
                Node(cardObject.transform, "btnOk/Text").AddComponent<Text>();
                if (card == "switcher") cardObject.AddComponent<WorldToScreenPositionHelper>().TargetObjectTag = "switch";
            }

            // The labels the scene gives the buttons whose texts no script sets.
            foreach (var label in new[] { "GameOverOffer/Group/btnWatchAd", "MainMenu/btnAchievements", "MainMenu/btnLeaderboards" })
            {
                // LastIndexOf("/btn") + 4 keeps the text after "btn": "MainMenu/btnAchievements"
                // gets the label "Achievements".
                canvas.transform.Find("MenuContainer/" + label + "/Text").GetComponent<Text>().text = label.Substring(label.LastIndexOf("/btn") + 4);
            }

            // As the scene holds them: every page, modal and the buttons only a sign-in shows
            // start hidden, and the scripts show them.
            foreach (var container in new[] { "MenuContainer", "ModalContainer" })
            {
                var parent = canvas.transform.Find(container);
                // Hides each page and modal, but leaves MenuContainer itself on, so a page shows
                // as soon as a script enables it.
                for (var i = 0; i < parent.childCount; i++) parent.GetChild(i).gameObject.SetActive(false);
            }

            // ModalContainer itself starts hidden as well, and Program prints modals only while it
            // is on.
            canvas.transform.Find("ModalContainer").gameObject.SetActive(false);
            canvas.transform.Find("MenuContainer/MainMenu/btnAchievements").gameObject.SetActive(false);
            canvas.transform.Find("MenuContainer/MainMenu/btnLeaderboards").gameObject.SetActive(false);
            // Tutorials is switched off on its own, so it stays hidden even after InGameMenu
            // shows.
            tutorials.gameObject.SetActive(false);
            // UiManager is added only after the whole tree exists and is hidden.
            var ui = canvas.AddComponent<UiManager>();

            // The options toggles start on, and a change calls the UiManager method that reads it.
            var options = canvas.transform.Find("MenuContainer/OptionsMenu/Group");
            var sound = options.Find("toggleSound").GetComponent<Toggle>();
            // isOn is set before the listener is added, so starting the toggle on does not call
            // ToggleSound.
            sound.isOn = true;
            // The listener ignores the value passed to it; it only calls the method, which reads
            // the toggle's new state.
            sound.onValueChanged.AddListener(isOn => ui.ToggleSound());
            var hdEffects = options.Find("toggleHdEffects").GetComponent<Toggle>();
            hdEffects.isOn = true;
            // The HD toggle is wired the same way, starting on before its listener is attached.
            hdEffects.onValueChanged.AddListener(isOn => ui.ToggleHdEffects());
        }

        private static void Stars(Transform group)
        {
            // Adds star1 to star3, the images Program.Stars counts.
            for (var i = 1; i <= 3; i++) Child(group, "star" + i).AddComponent<Image>();
        }

        /// <summary>
        /// One small layout for every level: entry, road, a switch with two ways, a road and a
        /// station at the end of each way.
        /// </summary>
        private static void Level(string remoteSettingsKey, bool isTutorial, bool isEndless)
        {
            var controller = new GameObject("GameController").AddComponent<GameController>();
            controller.RemoteSettingsKey = remoteSettingsKey;
            // Every level gets a duration of 10 and LevelOrder 1.
            controller.Duration = 10;
            controller.IsTutorialScene = isTutorial;
            controller.IsEndlessGame = isEndless;
            controller.LevelOrder = 1;

            // The camera carries the "level-camera" tag.
            var camera = new GameObject("LevelCamera") { tag = "level-camera" };
            camera.AddComponent<Camera>();
            camera.transform.position = new Vector3(1, 4, -6);

            // Each output, added to its item's position, lands on the next item. Entry (0,0,0)
            // plus (0,0,2) reaches Road at z 2, and Road plus (0,0,2) reaches Switch at z 4.
            Item<VehicleEntryItem>("Entry", new Vector3(0, 0, 0), new Vector3(0, 0, 2));
            Item<RoadItem>("Road", new Vector3(0, 0, 2), new Vector3(0, 0, 2));
            // Direction 0 leads to Road-A at (0,0,6) and direction 1 to Road-B at (2,0,4), so the
            // switch's two ways split forward and sideways.
            var switchItem = Item<SwitchItem>("Switch", new Vector3(0, 0, 4), new Vector3(0, 0, 2), new Vector3(2, 0, 0));
            // The "switch" tag matches the TargetObjectTag given to the switcher tutorial card in
            // Ui.
            switchItem.gameObject.tag = "switch";
            switchItem.gameObject.AddComponent<SphereCollider>();
            // One track child per direction of the switch, each holding a MeshRenderer.
            Child(switchItem.transform, "Track-0").AddComponent<MeshRenderer>();
            Child(switchItem.transform, "Track-1").AddComponent<MeshRenderer>();

            // A road between the switch and each station: a truck leaves the switch, so it can
            // flip again, before it comes close enough to its station to deliver.
            Item<RoadItem>("Road-A", new Vector3(0, 0, 6), new Vector3(0, 0, 2));
            // Road-A's output (0,0,2) from z 6 reaches Station-A at z 8; the station's own output
            // points one unit further on.
            Station("Station-A", new Vector3(0, 0, 8), new Vector3(0, 0, 1));
            Item<RoadItem>("Road-B", new Vector3(2, 0, 4), new Vector3(2, 0, 0));
            // Road-B at (2,0,4) plus (2,0,0) reaches Station-B at (4,0,4).
            Station("Station-B", new Vector3(4, 0, 4), new Vector3(1, 0, 0));
        }

        private static void Station(string name, Vector3 position, Vector3 output)
        {
            var station = Item<StationItem>(name, position, output);
            // Each station gets a Body with a MeshRenderer and an Icon with a SpriteRenderer.
            Child(station.transform, "Body").AddComponent<MeshRenderer>();
            Child(station.transform, "Icon").AddComponent<SpriteRenderer>();
        }

        private static T Item<T>(string name, Vector3 position, params Vector3[] outputs) where T : LevelItemBase
        {
            var item = new GameObject(name).AddComponent<T>();
            item.transform.position = position;
            // One Direction per output, in the order given, so the index of an output is the index
            // of its direction.
            item.Directions = new Direction[outputs.Length];
            // Each element is written in place through its array index.
            for (var i = 0; i < outputs.Length; i++) item.Directions[i].OutputPoint = outputs[i];
            return item;
        }

        private static GameObject Child(Transform parent, string name)
        {
            var child = new GameObject(name);
            // Parents through transform.parent; the new object keeps the default transform values.
            child.transform.parent = parent;
            return child;
        }

        /// <summary>Finds or makes each part of a path below the root.</summary>
        private static GameObject Node(Transform root, string path)
        {
            // Each path segment is looked up before it is made: for "bg/Text" under a level
            // button, bg already exists and only Text is created.
            foreach (var name in path.Split('/')) root = root.Find(name) ?? Child(root, name).transform;
            return root.gameObject;
        }
    }
}
