/*
 * Runs the game from the console. It sets up the scenes, starts on the first one and prints the
 * opening state. Then it reads one command per line and turns it into a parameterless UiManager
 * call, a button click, a tap, a key release or a timed wait. After each command that does not
 * quit, it runs exactly one more frame, with one touch held during it for press, click and tap,
 * and prints a text snapshot. The snapshot covers the visible pages, modals, level, stations,
 * trucks and audio. Print and its helpers reach the UI only through UiManager.Instance and the
 * fixed transform paths that Scenes builds, so the two files must keep those paths in step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Assets.Scripts;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Plays the game as Unity's player would: loads the first scene, runs the frame loop and turns
    /// typed commands into a player's input, then prints what the player would see.
    /// </summary>
    public static class Program
    {
        private const string Help =
            "commands: press METHOD | click PATH | tap OBJECT | key Escape | wait SECONDS | quit";

        public static void Main()
        {
            // Setup fills Scenes.Config and registers every scene builder, so it has to run before
            // Start loads the first scene.
            Scenes.Setup();
            UnityPlayer.Start(Scenes.First);
            Console.WriteLine(Help);
            Print();

            string line;
            // The loop ends on a quit request or at the end of input, when ReadLine gives null;
            // ReadLine is only called while no quit is pending.
            while (!UnityPlayer.QuitRequested && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines starting with # are skipped without stepping a frame or
                // printing, so a command script can carry its own notes.
                if (line.Length == 0 || line.StartsWith("#")) continue;

                Console.WriteLine("> " + line);
                // Only the first space splits: "wait 0.5" gives command "wait" and argument "0.5",
                // and a bare "quit" gives an empty argument.
                var space = line.IndexOf(' ');
                var command = space < 0 ? line : line.Substring(0, space);
                var argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();

                // While the loader is up, a press or click is turned into "wait 0", so the frame
                // still advances but, with the command rewritten, no touch is held during it.
                if ((command == "press" || command == "click") && Covered())
                {
                    Console.WriteLine("the loading screen covers the buttons");
                    command = "wait";
                    argument = "0";
                }

                switch (command)
                {
                    case "press":
                        Press(argument);
                        break;
                    case "click":
                        // Find looks under the UI canvas first and then scene-wide; a button that
                        // exists but is not interactable is ignored without a message, yet the
                        // frame still steps.
                        var button = Find(argument)?.GetComponent<Button>();
                        if (button == null) Console.WriteLine("no button " + argument);
                        else if (button.interactable) button.onClick.Invoke();
                        break;
                    case "tap":
                        var target = GameObject.Find(argument);
                        if (target == null) Console.WriteLine("no object " + argument);
                        else UnityPlayer.Tap(target);
                        break;
                    case "key":
                        // The key name is matched case-insensitively, so "key escape" works; a
                        // name that is not a KeyCode makes Enum.Parse throw, and nothing here
                        // catches it.
                        UnityPlayer.ReleaseKey((KeyCode)Enum.Parse(typeof(KeyCode), argument, true));
                        break;
                    case "wait":
                        // Parsed with the invariant culture, so "0.5" means half a second whatever
                        // the machine's locale is.
                        UnityPlayer.RunFor(float.Parse(argument, CultureInfo.InvariantCulture));
                        break;
                    case "quit":
                        Application.Quit();
                        break;
                    default:
                        Console.WriteLine(Help);
                        // An unknown command only prints the help; continue skips the frame step
                        // and the snapshot.
                        continue;
                }

                // Stops before stepping so no frame runs after a quit request.
                if (UnityPlayer.QuitRequested) break;

                // A press, click or tap touches the screen during the frame that follows it.
                UnityPlayer.TouchCount = command == "press" || command == "click" || command == "tap" ? 1 : 0;
                UnityPlayer.Step();
                // Reset right after the step so exactly one frame sees the touch.
                UnityPlayer.TouchCount = 0;
                Print();
            }

            // Input that ends without a quit command still closes the game through
            // Application.Quit, as the quit command would.
            if (!UnityPlayer.QuitRequested) Application.Quit();
            Console.WriteLine("game closed");
        }

        /// <summary>
        /// A tap on the button or toggle that the scene wires to this UiManager method: a toggle
        /// flips, and its wiring calls the method, which reads the new state.
        /// </summary>
        private static void Press(string method)
        {
            var ui = UiManager.Instance;
            // Type.EmptyTypes limits the match to public instance methods that take no arguments;
            // any other name, or a name in the wrong case, gives null.
            var action = typeof(UiManager).GetMethod(method, BindingFlags.Public | BindingFlags.Instance, Type.EmptyTypes);
            if (ui == null || action == null)
            {
                Console.WriteLine("no button for " + method);
                return;
            }

            if (method == "ToggleSound" || method == "ToggleHdEffects")
            {
                // Substring(6) drops the six letters of "Toggle": "ToggleSound" becomes the path
                // ".../toggleSound". Flipping isOn fires the listener that Scenes wires to the
                // method; calling the method directly would leave the toggle unchanged.
                var toggle = ui.transform.Find("MenuContainer/OptionsMenu/Group/toggle" + method.Substring(6)).GetComponent<Toggle>();
                toggle.isOn = !toggle.isOn;
                return;
            }

            try
            {
                // A method invoked by reflection wraps its exceptions in
                // TargetInvocationException; unwrapping logs the script's own exception and keeps
                // the command loop running.
                action.Invoke(ui, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>While the loader shows, it covers every button beneath it.</summary>
        private static bool Covered()
        {
            var ui = UiManager.Instance;
            // Checks the loader's own activeSelf, so it counts as covering whenever the loader
            // object itself is switched on.
            return ui != null && ui.transform.Find("MenuContainer/Loader").gameObject.activeSelf;
        }

        private static GameObject Find(string path)
        {
            var ui = UiManager.Instance;
            var found = ui != null ? ui.transform.Find(path) : null;
            // A path relative to the canvas, such as "MenuContainer/LevelSelection/btnNext", is
            // tried first, so UI buttons hidden from a scene-wide search still resolve.
            return found != null ? found.gameObject : GameObject.Find(path);
        }

        /// <summary>What a player would see now.</summary>
        private static void Print()
        {
            var ui = UiManager.Instance;
            if (ui != null)
            {
                var shown = new List<string>();
                foreach (Transform menu in Children(ui.transform.Find("MenuContainer")))
                {
                    // Only direct children of MenuContainer count as pages; each shown page is
                    // listed with its visible texts appended.
                    if (menu.gameObject.activeSelf) shown.Add(menu.name + Texts(menu));
                }

                Console.WriteLine("page: " + AppState.ActiveMenuPage + " | shown: " + string.Join(" ", shown));

                var modals = ui.transform.Find("ModalContainer");
                // Modals are listed only while their container is on, since every modal sits under
                // it.
                if (modals.gameObject.activeSelf)
                {
                    foreach (Transform modal in Children(modals))
                    {
                        if (modal.gameObject.activeSelf) Console.WriteLine("modal: " + modal.name + Texts(modal));
                    }
                }

                var levels = ui.transform.Find("MenuContainer/LevelSelection");
                // activeInHierarchy is true only when both the page and its ancestors are on, so
                // the list appears only while level selection is actually visible.
                if (levels.gameObject.activeInHierarchy) Console.WriteLine("levels: " + Levels(levels));

                var options = ui.transform.Find("MenuContainer/OptionsMenu/Group");
                if (options.gameObject.activeInHierarchy)
                {
                    Console.WriteLine("options: sound " + (options.Find("toggleSound").GetComponent<Toggle>().isOn ? "on" : "off") +
                                      " | hd effects " + (options.Find("toggleHdEffects").GetComponent<Toggle>().isOn ? "on" : "off") +
                                      " | language " + AppState.Translate.LanguageId);
                }

                var stars = ui.transform.Find("MenuContainer/InGameGameComplete/StarsGroup");
                if (stars.gameObject.activeInHierarchy) Console.WriteLine("stars: " + Stars(stars));

                var badge = ui.transform.Find("MenuContainer/InGameGameComplete/Panel/ScoreGroup/Image");
                // Placeholder sprites carry the name of the GameConfig field they fill, so the
                // printed name tells which badge sprite the script chose.
                if (badge.gameObject.activeInHierarchy) Console.WriteLine("score badge: " + badge.GetComponent<Image>().sprite.name);
            }

            Console.WriteLine("coins: " + AppState.GameData.CoinCount + " | scene: " + AppState.LoadedScene + " | shadows " + QualitySettings.shadows);

            var controller = GameController.Instance;
            if (controller != null)
            {
                // A GameController exists only in level scenes, which also build the UI through
                // Scenes.Persistent, so the canvas looked up above is there as well.
                var packages = ui.transform.Find("MenuContainer/InGameMenu/packages/passedVehicles").GetComponent<Text>().text;
                Console.WriteLine("level: packages " + packages + " | health " + controller.HealthCount +
                                  " | speed x" + Time.timeScale.ToString(CultureInfo.InvariantCulture));
                foreach (var station in UnityEngine.Object.FindObjectsOfType<StationItem>())
                {
                    Console.WriteLine("station " + station.name + ": " + station.MaterialName);
                }

                foreach (var switchItem in UnityEngine.Object.FindObjectsOfType<SwitchItem>())
                {
                    Console.WriteLine("switch " + switchItem.name + ": direction " + switchItem.ActiveDirectionIndex + " -> " +
                                      switchItem.ActiveDirection.ConnectedLevelItem.name);
                }

                // The truck's current item lives in a private field declared on VehicleBase; it is
                // looked up once here and read from each truck below.
                var onItem = typeof(VehicleBase).GetField("_currentLevelItem", BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (var truck in UnityEngine.Object.FindObjectsOfType<Truck>())
                {
                    // Inactive trucks are skipped so only the vehicles on the track are listed.
                    if (!truck.gameObject.activeInHierarchy) continue;
                    var item = onItem.GetValue(truck) as LevelItemBase;
                    Console.WriteLine("truck " + truck.MaterialName + " on " + (item != null ? item.name : "-"));
                }
            }

            var playing = UnityEngine.Object.FindObjectsOfType<AudioSource>()
                .Where(source => source.isPlaying && source.clip != null)
                .Select(source => source.clip.name + (source.volume > 0 ? string.Empty : " (muted)"));
            Console.WriteLine("audio: " + string.Join(", ", playing) + " | volume " + AudioListener.volume);
        }

        private static string Levels(Transform levels)
        {
            var buttons = new List<string>();
            foreach (Transform button in Children(levels.Find("Group")))
            {
                if (!button.gameObject.activeSelf) continue;
                // A visible lock replaces the level number as the label.
                var label = button.Find("bg/lock").gameObject.activeSelf
                    ? "locked"
                    : button.Find("bg/Text").GetComponent<Text>().text;
                var stars = Stars(button.Find("Stars"));
                // A button reads like "btnLevel3=3 2*"; a button with no stars gets no star part.
                buttons.Add(button.name + "=" + label + (stars > 0 ? " " + stars + "*" : string.Empty));
            }

            return string.Join(", ", buttons) + " | page " + AppState.LevelSelectionMenuCurrentPage + "/" +
                   AppState.LevelSelectionMenuPageCount;
        }

        private static int Stars(Transform group)
        {
            // A star counts only when its sprite is the same object as Config.StarIcon; any other
            // sprite, such as an empty star, does not count.
            return Children(group).Count(star => star.GetComponent<Image>().sprite == Scenes.Config.StarIcon);
        }

        /// <summary>The texts a player reads on a page, in order.</summary>
        private static string Texts(Transform page)
        {
            // The activeInHierarchy filter drops texts under hidden children, and newlines become
            // spaces so each snapshot line stays on one line.
            var texts = page.gameObject.GetComponentsInChildren<Text>()
                .Where(text => text.gameObject.activeInHierarchy && !string.IsNullOrEmpty(text.text))
                .Select(text => text.text.Replace("\n", " "));
            var joined = string.Join(" / ", texts);
            // Gives an empty string when the page has no visible text, and " [a / b]" otherwise.
            return joined.Length > 0 ? " [" + joined + "]" : string.Empty;
        }

        private static IEnumerable<Transform> Children(Transform parent)
        {
            // Yields children lazily by index, in the order in which the hierarchy holds them.
            for (var i = 0; i < parent.childCount; i++) yield return parent.GetChild(i);
        }
    }
}
