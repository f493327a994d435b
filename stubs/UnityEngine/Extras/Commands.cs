// Stand-in driver for the player's keyboard, mouse and screen (namespace Stubs): the typed commands of the README,
// fed to the Unity stand-in's Input and UI. Also hooks the extras (input, particles, physics) into the player loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Stubs
{
    public static class Commands
    {
        private static readonly Dictionary<string, Action<string[]>> _registered = new Dictionary<string, Action<string[]>>();
        private static readonly List<KeyCode> _held = new List<KeyCode>();
        private static Transform _hovered;

#pragma warning disable CA2255
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Hook()
        {
            Engine.OnFrameStart += Input.FrameStart;
            Engine.OnPhysics += ParticleSystem.Step;
            Engine.OnPhysics += Physics.Step;
            Engine.OnReset += () => { _held.Clear(); _hovered = null; Input.Reset(); ParticleSystem.Reset(); Physics.Reset(); Cursor.Reset(); };
        }

        // The handler gets the words after the command's name.
        public static void Register(string name, Action<string[]> handler) => _registered[name] = handler;

        // Runs commands one a line until the end of input or `quit`.
        public static void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
                if (!Execute(line)) break;
        }

        // Runs one typed command; false after `quit`.
        public static bool Execute(string line)
        {
            string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            string cmd = words[0];
            string[] args = words.Skip(1).ToArray();
            try
            {
                if (cmd != "show" && cmd != "hold" && cmd != "mouse" && cmd != "move" && cmd != "look") ReleaseHeld();
                if (_registered.TryGetValue(cmd, out Action<string[]> handler)) { handler(args); return true; }
                switch (cmd)
                {
                    case "quit": return false;
                    case "show": Console.Write(Show()); break;
                    case "wait": Engine.Wait(Num(args, 0)); break;
                    case "click":
                        Button button = Find<Button>(Rest(line, 1));
                        InUi(() => button.onClick.Invoke());
                        break;
                    case "type":
                        InputField field = Find<InputField>(Arg(args, 0));
                        string text = Rest(line, 2);
                        InUi(() => field.text = text);
                        break;
                    case "slide":
                        Slider slider = Find<Slider>(Arg(args, 0));
                        float value = Num(args, 1);
                        InUi(() => slider.value = value);
                        break;
                    case "key": Hold(Key(Arg(args, 0)), 0f); ReleaseHeld(); break;
                    case "hold": Hold(Key(Arg(args, 0)), Num(args, 1)); break;
                    case "mouse": Hold(KeyCode.Mouse0 + (int)Num(args, 0), Num(args, 1)); break;
                    case "move":
                        Input.SetAxis("Horizontal", Num(args, 0));
                        Input.SetAxis("Vertical", Num(args, 1));
                        Engine.Wait(Num(args, 2));
                        Input.SetAxis("Horizontal", 0);
                        Input.SetAxis("Vertical", 0);
                        break;
                    case "scroll":
                        Input.NudgeAxis("Mouse ScrollWheel", Num(args, 0));
                        Engine.Step(1);
                        break;
                    case "hover":
                        string name = Rest(line, 1);
                        Transform over = UnityEngine.Object.FindObjectsOfType<Transform>().FirstOrDefault(t => Named(t, name) && Shown(t, true))
                            ?? throw new CommandError("no active object named " + name);
                        Transform left = _hovered;
                        _hovered = over;
                        InUi(() =>
                        {
                            // Only the handlers on the named object itself get the exit and enter
                            // calls; Unity's EventSystem finds the hovered object by raycast and
                            // sends enter and exit to its parents as well.
                            if (left != null) foreach (IPointerExitHandler h in left.GetComponents<IPointerExitHandler>()) h.OnPointerExit(new PointerEventData());
                            foreach (IPointerEnterHandler h in over.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(new PointerEventData());
                        });
                        break;
                    case "look":
                        Input.NudgeAxis("Mouse X", Num(args, 0));
                        Input.NudgeAxis("Mouse Y", Num(args, 1));
                        Engine.Step(1);
                        break;
                    default: throw new CommandError("unknown command: " + cmd);
                }
            }
            catch (Exception e) { Console.WriteLine("error: " + e.Message); }
            return true;
        }

        // Down in the first frame and held for the given time; it stays down through `show`, `move`, `look` and
        // another `hold` or `mouse` (the Tab list, firing while scoped or moving), and is up in the first frame
        // of the next other command.
        private static void Hold(KeyCode key, float seconds)
        {
            Input.Press(key);
            _held.Add(key);
            Engine.Step(Math.Max(1, (int)Math.Round(seconds / Time.deltaTime)));
        }

        private static void ReleaseHeld()
        {
            if (_held.Count == 0) return;
            foreach (KeyCode key in _held) Input.Release(key);
            _held.Clear();
            Engine.Step(1);
        }

        private class CommandError : Exception { public CommandError(string message) : base(message) { } }

        private static string Arg(string[] args, int i) => i < args.Length ? args[i] : throw new CommandError("missing argument");
        private static float Num(string[] args, int i) =>
            float.TryParse(Arg(args, i), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : throw new CommandError("not a number: " + args[i]);
        // The line from its n-th word on, spaces kept.
        private static string Rest(string line, int n)
        {
            string s = line.Trim();
            for (int i = 0; i < n; i++)
            {
                int space = s.IndexOfAny(new[] { ' ', '\t' });
                s = space < 0 ? "" : s.Substring(space).TrimStart();
            }
            return s;
        }

        private static KeyCode Key(string name)
        {
            if (name == ",") return KeyCode.Comma;
            if (name == ".") return KeyCode.Period;
            if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
            return Enum.TryParse(name, true, out KeyCode key) && !int.TryParse(name, out _) ? key : throw new CommandError("unknown key: " + name);
        }

        // UI handlers run as the player's clicks do: in the shared context, an exception logged; then a frame passes.
        private static void InUi(Action action)
        {
            Engine.Run(0, action);
            Engine.Step(1);
        }

        // The first active, interactable control that can be clicked, named NAME (or ending in the path Parent/NAME),
        // else labelled NAME.
        private static T Find<T>(string name) where T : Selectable
        {
            // The control is picked by its name or label, not by what lies under the pointer, so
            // one covered by another panel can still be clicked; in Unity the topmost raycast
            // target under the pointer takes the click.
            T[] all = UnityEngine.Object.FindObjectsOfType<T>().Where(c => Shown(c, true) && c.IsInteractable()).ToArray();
            return all.FirstOrDefault(c => Named(c.transform, name))
                ?? all.FirstOrDefault(c => string.Equals(Label(c.transform), name, StringComparison.OrdinalIgnoreCase))
                ?? throw new CommandError($"no active {typeof(T).Name} named {name}");
        }

        private static bool Named(Transform t, string path)
        {
            string[] parts = path.Split('/');
            for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
                if (t == null || t.gameObject.name != parts[i]) return false;
            return true;
        }

        // Active and enabled under an enabled canvas; for clicks no CanvasGroup above blocks raycasts,
        // for sight none is fully transparent.
        internal static bool Shown(Component c, bool forClick)
        {
            if (c == null || !c.gameObject.activeInHierarchy || c is Behaviour b && !b.enabled) return false;
            bool canvas = false;
            for (Transform t = c.transform; t != null; t = t.parent)
            {
                foreach (Canvas cv in t.GetComponents<Canvas>()) { if (!cv.enabled) return false; canvas = true; }
                // CanvasGroup.ignoreParentGroups is not read here, so any disabled-raycast or
                // fully transparent group above counts; in Unity a group with ignoreParentGroups
                // set stops the groups above it from applying.
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && (forClick ? !g.blocksRaycasts : g.alpha <= 0f)) return false;
            }
            return canvas;
        }

        // Each enabled top canvas with its visible texts, buttons, fields and sliders.
        public static string Show()
        {
            var sb = new StringBuilder();
            foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>())
            {
                if (canvas.transform.parent != null && canvas.transform.parent.GetComponentInParent<Canvas>() != null) continue;
                if (!Shown(canvas, false)) continue;
                var items = new StringBuilder();
                Walk(canvas.transform, 1, items);
                if (items.Length > 0) sb.Append("canvas ").AppendLine(canvas.gameObject.name).Append(items);
            }
            return sb.ToString();
        }

        private static void Walk(Transform parent, int depth, StringBuilder sb)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform t = parent.GetChild(i);
                if (!t.gameObject.activeSelf) continue;
                if (t.GetComponents<Canvas>().Any(c => !c.enabled) || t.GetComponents<CanvasGroup>().Any(g => g.enabled && g.alpha <= 0f)) continue;
                string line = Describe(t);
                if (line != null) sb.Append(' ', depth * 2).AppendLine(line);
                if (t.GetComponent<Button>() == null && t.GetComponent<InputField>() == null && t.GetComponent<Slider>() == null) Walk(t, t.GetComponent<Canvas>() != null ? depth + 1 : depth, sb);
            }
        }

        private static string Describe(Transform t)
        {
            string name = t.gameObject.name;
            if (t.GetComponent<Canvas>() is Canvas) return "canvas " + name;
            if (t.GetComponent<Button>() is Button b && b.enabled)
                return $"button {name} \"{Label(t)}\"" + (b.IsInteractable() ? "" : " (off)");
            if (t.GetComponent<InputField>() is InputField f && f.enabled)
                return $"field {name} \"{f.text}\"" + (f.IsInteractable() ? "" : " (off)");
            if (t.GetComponent<Slider>() is Slider s && s.enabled)
                return string.Format(CultureInfo.InvariantCulture, "slider {0} {1:0.###} ({2:0.###}..{3:0.###})", name, s.value, s.minValue, s.maxValue)
                    + (s.IsInteractable() ? "" : " (off)");
            if (t.GetComponent<Text>() is Text x && Seen(x)) return $"{name}: {Flat(x.text)}";
            return null;
        }

        private static string Label(Transform t) =>
            string.Join(" | ", t.GetComponentsInChildren<Text>().Where(x => Seen(x) && Shown(x, false)).Select(x => Flat(x.text)));

        private static bool Seen(Text x) => x.enabled && x.text.Length > 0 && x.color.a > 0f;

        private static string Flat(string s) => s.Replace("\r", "").Replace("\n", " / ");
    }
}
