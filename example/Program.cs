/*
 * Runs one chosen scene in real time and drives it from a script on standard input. Main checks
 * the scene name and reads the options. It sets the data and resources folders, builds the scene
 * through Scenes, and then steps EngineLoop in a paced loop. For every scene but the server, a
 * background thread feeds input lines into a queue that the loop shares. The loop runs at most one
 * queued command per frame through Run, which returns how long to wait before the next one. Click,
 * Press, TypeText and Show find their targets in the ActiveMenus of Dir.mm and under Dir.hud.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Path = System.IO.Path;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The player: Host client|server|splash|effects|account [--webservice URL] [--appkey KEY] [--data DIR] [game parameters].
    /// It builds the scene and runs the frames in real time. All but the server read their input from
    /// standard input, a line a command: key NAME, click (the mouse), click METHOD [ROW], press BUTTON, release BUTTON,
    /// type FIELD TEXT (a text field, or a slider's value), wait SECONDS, show, quit.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string[] scenes = { "client", "server", "splash", "effects", "account" };
            // No arguments, or a first argument outside the five scene names, prints the usage and
            // exits with code 2.
            if (args.Length < 1 || !scenes.Contains(args[0]))
            {
                Console.Error.WriteLine("usage: Host.exe client|server|splash|effects|account [--webservice URL] [--appkey KEY] [--data DIR] [-netaddress A -netport N ...]");
                return 2;
            }
            var settings = new Settings();
            // The default data folder is per scene under the temp directory, such as
            // "javelin-client"; --data replaces it.
            string data = Path.Combine(Path.GetTempPath(), "javelin-" + args[0]);
            // The bound i + 1 < args.Length guarantees args[i + 1] exists, so an option given as
            // the last argument is ignored. Unknown arguments are skipped, and a repeated option
            // keeps its last value.
            for (int i = 1; i + 1 < args.Length; i++)
            {
                if (args[i] == "--webservice") settings.WebService = args[i + 1];
                else if (args[i] == "--appkey") settings.AppKey = args[i + 1];
                else if (args[i] == "--data") data = args[i + 1];
            }
            // CreateDirectory makes the folder if it is absent. Its full path is set before the
            // scene is built, so the new components already see it.
            Application.persistentDataPath = Directory.CreateDirectory(data).FullName;
            Resources.Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");

            if (args[0] == "client") Scenes.BuildClient(settings);
            else if (args[0] == "server") Scenes.BuildServer(settings);
            else if (args[0] == "splash") Scenes.BuildSplash();
            else if (args[0] == "effects") Scenes.BuildEffects();
            else Scenes.BuildAccountTest(settings);

            // Shared by the reader thread, which enqueues, and the frame loop, which dequeues.
            var commands = new ConcurrentQueue<string>();
            // Set only after the last line has been enqueued, so inputEnded together with an empty
            // queue means every command has been taken.
            bool inputEnded = false;
            // The server reads no commands, so it runs until EngineLoop.QuitRequested.
            if (args[0] != "server")
            {
                // A background thread, so a ReadLine still blocked does not keep the process alive
                // after Main returns.
                new Thread(() =>
                {
                    string line;
                    while ((line = Console.ReadLine()) != null) commands.Enqueue(line);
                    inputEnded = true;
                }) { IsBackground = true }.Start();
            }

            var clock = Stopwatch.StartNew();
            double last = 0, waitUntil = 0;
            while (!EngineLoop.QuitRequested)
            {
                double now = clock.Elapsed.TotalSeconds;
                // The step is capped at 0.1 s, so a long stall is not passed on as one big jump.
                // For example, a 0.35 s gap gives a step of 0.1.
                EngineLoop.Step((float)Math.Min(now - last, 0.1));
                last = now;
                // Commands wait until the previous command's wait is over, and at most one runs
                // per frame.
                if (now >= waitUntil && commands.TryDequeue(out string command))
                {
                    double wait = Run(command);
                    // The wait is counted from after Run returns, not from the start of the frame.
                    waitUntil = clock.Elapsed.TotalSeconds + wait;
                }
                else if (now >= waitUntil && inputEnded && commands.IsEmpty) break;
                // A 15 ms sleep keeps the loop under about 66 frames a second.
                Thread.Sleep(15);
            }
            return 0;
        }

        /// <summary>Runs a command; gives the seconds to wait before the next one.</summary>
        public static double Run(string line)
        {
            // At most three parts, so the third keeps its spaces. For example, "type Name Ann Lee"
            // gives "type", "Name" and "Ann Lee".
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return 0;
            switch (words[0])
            {
                case "key":
                    // The name must parse as a KeyCode member, such as "Escape"; anything else
                    // prints "unknown key".
                    if (words.Length > 1 && Enum.TryParse(words[1], out KeyCode key)) Input.PressKey(key);
                    else Console.WriteLine("unknown key");
                    return 0.1;
                case "click":
                    if (words.Length == 1) Input.Click();
                    else Click(words[1], words.Length > 2 && int.TryParse(words[2], out int row) ? row : 1);
                    return 0.1;
                case "press":
                case "release":
                    // A missing button name is passed as an empty string. Press and release return
                    // no wait, so a pair of them runs on consecutive frames.
                    Press(words.Length > 1 ? words[1] : "", words[0] == "press");
                    return 0;
                case "type":
                    TypeText(words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : "");
                    return 0;
                case "wait":
                    // The invariant culture parses "0.5" the same way in every locale. A missing
                    // or bad number waits 1 second.
                    return words.Length > 1 && double.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double s) ? s : 1;
                case "show":
                    Show();
                    return 0;
                case "quit":
                    Application.Quit();
                    return 0;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    return 0;
            }
        }

        /// <summary>
        /// An empty list when Dir.mm is null, so callers can iterate without a null check.
        /// </summary>
        static List<MenuController> OpenMenus => Dir.mm?.ActiveMenus ?? new List<MenuController>();

        /// <summary>
        /// Matches only public instance methods that take no parameters, since Type.EmptyTypes is
        /// passed as the signature.
        /// </summary>
        static MethodInfo PublicMethod(Component c, string name) => c.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);

        /// <summary>
        /// Does what a button bound to the public method of an open menu does; else what the button
        /// of the row-th row of an open menu with that method does; else presses and releases the HUD's button of that name.
        /// </summary>
        static void Click(string method, int row)
        {
            // Searching the list from its end means the last menu in ActiveMenus that has the
            // method wins.
            MenuController menu = Enumerable.Reverse(OpenMenus).FirstOrDefault(m => PublicMethod(m, method) != null);
            // Otherwise takes the row-th match, 1-based, among the menus' child behaviours (not
            // the menus themselves), across all open menus in order. For example, row 2 picks the
            // second match, and row 0 or a row past the end gives null.
            Component target = menu ?? OpenMenus.SelectMany(m => m.GetComponentsInChildren<MonoBehaviour>().Where(c => c != m && PublicMethod(c, method) != null)).ElementAtOrDefault(row - 1);
            // With no Dir.mm, the first active behaviour anywhere with the method replaces any
            // earlier pick, and the row is ignored.
            if (Dir.mm == null) target = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(c => PublicMethod(c, method) != null);
            // The fallback presses and then releases a HUD button. When none matches, Press prints
            // its own line as well as the one below.
            if (target != null) PublicMethod(target, method).Invoke(target, null);
            else if (Press(method, true)) Press(method, false);
            else Console.WriteLine("no open menu, row or HUD button has " + method);
        }

        /// <summary>Presses or releases the HUD's button of that name.</summary>
        static bool Press(string button, bool down)
        {
            // Null when Dir.hud is null or no trigger's object has exactly that name.
            EventTrigger trigger = Dir.hud?.GetComponentsInChildren<EventTrigger>().FirstOrDefault(t => t.gameObject.name == button);
            if (trigger == null) Console.WriteLine("the HUD has no button " + button);
            else if (down) trigger.OnPointerDown(new PointerEventData(Dir.es));
            else trigger.OnPointerUp(new PointerEventData(Dir.es));
            // Click relies on this result to decide whether to send the release.
            return trigger != null;
        }

        static void TypeText(string field, string text)
        {
            foreach (MenuController menu in OpenMenus)
            {
                // Within each menu, input fields are searched before sliders, and the first match
                // in menu order wins.
                foreach (InputField input in menu.GetComponentsInChildren<InputField>())
                    if (input.gameObject.name == field)
                    {
                        input.text = text;
                        return;
                    }
                foreach (Slider slider in menu.GetComponentsInChildren<Slider>())
                    if (slider.gameObject.name == field && slider.gameObject.activeInHierarchy)
                    {
                        // Text that is not a number throws a FormatException from float.Parse.
                        slider.value = float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                        return;
                    }
            }
            // Reached only when no open menu had a matching field.
            Console.WriteLine("no open menu has the input " + field);
        }

        /// <summary>Prints the open menus and their visible texts, as the screen would show them.</summary>
        static void Show()
        {
            foreach (MenuController menu in OpenMenus)
            {
                Console.WriteLine("[" + menu.GetType().Name + "]");
                foreach (Component c in menu.GetComponentsInChildren<Component>())
                {
                    // Takes the first non-null text among TMP_Text, Text and InputField;
                    // components with empty text print nothing.
                    string text = (c as TMPro.TMP_Text)?.text ?? (c as Text)?.text ?? (c as InputField)?.text;
                    if (!string.IsNullOrEmpty(text)) Console.WriteLine("  " + ObjectPath(c.transform, menu.transform) + ": " + text);
                }
            }
            // Flushes so a process reading the piped output gets the listing at once.
            Console.Out.Flush();
        }

        /// <summary>
        /// Gives the path below the menu without the menu's own name. For example, Menu/Panel/Title
        /// gives "Panel/Title", and the menu itself gives "".
        /// </summary>
        static string ObjectPath(Transform t, Transform root) => t == root || t.parent == null ? "" : (t.parent == root ? "" : ObjectPath(t.parent, root) + "/") + t.gameObject.name;
    }
}
