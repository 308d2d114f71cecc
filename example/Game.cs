using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Ixmetro.Game;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The host's part: registers the scenes, loads scene 0 and plays the player's typed commands, one frame after each.
    /// </summary>
    public class Game
    {
        private readonly TextWriter _output;
        public bool Stopped { get; private set; }

        public Game(TextWriter output)
        {
            _output = output;
            Engine.Reset();
            var prefabs = new Prefabs();
            Engine.RegisterScene(0, () => Scene0.Build(prefabs));
            Engine.RegisterScene(1, () => Scene1.Build(prefabs));
            Engine.RegisterScene(2, () => Scene2.Build(prefabs));
            SceneManager.LoadScene(0);
            Engine.Frame();
        }

        /// <summary>Plays one typed command; false once the game has stopped.</summary>
        public bool Execute(string line)
        {
            if (Stopped) return false;
            line = line.Trim();
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int frames = 1;
            switch (verb)
            {
                case "": return true;
                case "quit": Stopped = true; return false;
                case "click":
                    var button = Find(rest)?.GetComponent<Button>();
                    if (button != null && button.isActiveAndEnabled && button.interactable) button.onClick.Invoke();
                    else _output.WriteLine($"cannot click {rest}");
                    break;
                case "type":
                    var (field, text) = FindWithText(rest);
                    if (field != null && field.isActiveAndEnabled)
                    {
                        field.Select();
                        if (!field.readOnly)
                        {
                            field.text = "";
                            foreach (char ch in text) field.Append(ch);
                        }
                    }
                    else _output.WriteLine($"cannot type into {rest}");
                    break;
                case "choose":
                    var dropdown = Find(rest.Substring(0, Math.Max(0, rest.LastIndexOf(' '))))?.GetComponent<TMP_Dropdown>();
                    if (dropdown != null) dropdown.value = int.Parse(args[^1], CultureInfo.InvariantCulture);
                    else _output.WriteLine($"no dropdown at {rest}");
                    break;
                case "key":
                    var key = Key(rest);
                    Input.HoldKey(key);
                    Engine.Frame();
                    Input.ReleaseKey(key);
                    frames = 0;
                    break;
                case "hold": Input.HoldKey(Key(rest)); break;
                case "release": Input.ReleaseKey(Key(rest)); break;
                case "mouse": Input.MoveMouse(Number(args[0]), Number(args[1])); break;
                case "move": Fire(c => c.WASDorLeftJoyStick(new InputAction.CallbackContext(new Vector2(Number(args[0]), Number(args[1]))))); break;
                case "updown": Fire(c => c.UpDown(new InputAction.CallbackContext(Number(args[0])))); break;
                case "wait": frames = Math.Max(1, (int)Math.Round(Number(args[0]) / Engine.FrameTime)); break;
                case "show": Show(rest); break;
                default: _output.WriteLine($"unknown command: {verb}"); break;
            }
            for (int i = 0; i < frames && !Engine.QuitRequested; i++) Engine.Frame();
            if (Engine.QuitRequested) Stopped = true;
            return !Stopped;
        }

        private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        private static KeyCode Key(string s) => (KeyCode)Enum.Parse(typeof(KeyCode), s, true);

        /// <summary>The player's input actions reach the local player's InputController.</summary>
        private static void Fire(Action<InputController> action)
        {
            foreach (var controller in UnityEngine.Object.FindObjectsOfType<InputController>())
                if (controller.IsLocalPlayer) action(controller);
        }

        /// <summary>Finds the object at PATH: names from a root joined by "/", "Name#2" for the second of that name.</summary>
        public static GameObject Find(string path)
        {
            IEnumerable<GameObject> level = Engine.Roots();
            GameObject found = null;
            foreach (var part in path.Split('/'))
            {
                int hash = part.LastIndexOf('#');
                string name = part;
                int index = 1;
                if (hash > 0 && int.TryParse(part.Substring(hash + 1), out index)) name = part.Substring(0, hash);
                else index = 1;
                found = level.Where(g => g.name == name).Skip(index - 1).FirstOrDefault();
                if (found == null) return null;
                level = Children(found);
            }
            return found;
        }

        private static (TMP_InputField, string) FindWithText(string rest)
        {
            for (int i = rest.Length; i > 0; i--)
            {
                if (i < rest.Length && rest[i] != ' ') continue;
                var field = Find(rest.Substring(0, i))?.GetComponent<TMP_InputField>();
                if (field != null) return (field, i < rest.Length ? rest.Substring(i + 1) : "");
            }
            return (null, "");
        }

        private static IEnumerable<GameObject> Children(GameObject g) =>
            Enumerable.Range(0, g.transform.childCount).Select(i => g.transform.GetChild(i).gameObject);

        private void Show(string path)
        {
            if (path.Length == 0) ShowAll(Engine.Roots(), "");
            else
            {
                var g = Find(path);
                if (g == null) _output.WriteLine($"nothing at {path}");
                else ShowObject(g, path);
            }
        }

        private void ShowAll(IEnumerable<GameObject> objects, string prefix)
        {
            var seen = new Dictionary<string, int>();
            foreach (var g in objects.ToList())
            {
                seen[g.name] = seen.TryGetValue(g.name, out int n) ? n + 1 : 1;
                ShowObject(g, prefix + g.name + (seen[g.name] > 1 ? "#" + seen[g.name] : ""));
            }
        }

        private void ShowObject(GameObject g, string path)
        {
            if (!g.activeSelf)
            {
                _output.WriteLine(path + " (inactive)");
                return;
            }
            var shows = new List<string>();
            foreach (var c in g.GetComponentsInChildren<Component>().Where(c => c.gameObject == g))
            {
                switch (c)
                {
                    case TMP_Text t: shows.Add($"text \"{t.text}\""); break;
                    case TextMesh t: shows.Add($"text \"{t.text}\""); break;
                    case TMP_InputField f: shows.Add($"input \"{f.text}\""); break;
                    case TMP_Dropdown d: shows.Add($"value {d.value}"); break;
                    case Image i: shows.Add($"fill {i.fillAmount.ToString("0.##", CultureInfo.InvariantCulture)}"); break;
                    case Button b: shows.Add($"interactable {(b.interactable && b.enabled).ToString().ToLowerInvariant()}"); break;
                }
            }
            if (!(g.transform is RectTransform))
            {
                var p = g.transform.position;
                shows.Add(FormattableString.Invariant($"at ({p.x:0.##}, {p.y:0.##}, {p.z:0.##})"));
            }
            _output.WriteLine(shows.Count == 0 ? path : path + " " + string.Join(", ", shows));
            ShowAll(Children(g), path + "/");
        }
    }
}
