// The Player's frame loop and command runner, callable from tests: Start, Step, RunSeconds, Execute(command), Screen().
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public class Game
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly string[] TextTypes = { "tk2dTextMesh", "tk2dUITextInput", "Text", "InputField" };
        public TextWriter Out = Console.Out;

        public Game(string dataPath)
        {
            EngineLoop.Reset();
            if (dataPath != null) { Directory.CreateDirectory(dataPath); Application.persistentDataPath = dataPath; }
            try { Assembly.Load("Assembly-CSharp"); } catch (Exception) { }
            Scenes.Register();
        }

        public void Start()
        {
            SceneManager.Load(0, LoadSceneMode.Single);
            Step();
        }

        public void Step() { EngineLoop.Step(); }

        public void RunSeconds(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / EngineLoop.FrameTime));
            for (int i = 0; i < frames && !Application.isQuitRequested; i++) Step();
        }

        public void Quit() { EngineLoop.Quit(); }

        // Runs one command line; false once the run should end (quit, or the game quit).
        public bool Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return true;
            string[] parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string cmd = parts[0];
            try
            {
                switch (cmd)
                {
                    case "quit": return false;
                    case "wait":
                        float s;
                        if (parts.Length < 2 || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out s)) throw new Failure("expected a number of seconds");
                        RunSeconds(s);
                        break;
                    case "screen": foreach (string l in Screen()) Out.WriteLine(l); break;
                    case "tap": Tap(Arg(parts, 1)); break;
                    case "click": Click(Arg(parts, 1)); break;
                    case "type": TypeText(Arg(parts, 1), parts.Length > 2 ? parts[2] : ""); break;
                    case "swipe": Swipe(Arg(parts, 1).ToUpperInvariant()); break;
                    case "back": Input.PressKey(KeyCode.Escape); Step(); break;
                    default: throw new Failure("unknown command");
                }
            }
            catch (Failure f) { Out.WriteLine(cmd + ": " + f.Message); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return !Application.isQuitRequested;
        }

        class Failure : Exception { public Failure(string m) : base(m) { } }

        static string Arg(string[] parts, int i)
        {
            if (parts.Length <= i) throw new Failure("missing argument");
            return parts[i];
        }

        // ------------------------------------------------------------ screen
        public List<string> Screen()
        {
            List<string> lines = new List<string>();
            foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
                if (t.parent == null && t == t.gameObject.transform) Collect(t, t.name, lines);
            return lines;
        }

        void Collect(Transform t, string path, List<string> lines)
        {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.GetComponents<Component>())
            {
                bool input;
                string text = TextOf(c, out input);
                if (text != null && (text.Length > 0 || input)) lines.Add(path + ": " + text.Replace("\n", "\\n"));
            }
            foreach (Transform ch in t) Collect(ch, path + "/" + ch.name, lines);
        }

        static string TextOf(object c, out bool input)
        {
            input = false;
            for (Type x = c.GetType(); x != null; x = x.BaseType)
            {
                int k = Array.IndexOf(TextTypes, x.Name);
                if (k < 0) continue;
                input = k == 1 || k == 3;
                PropertyInfo p = c.GetType().GetProperty("text", All) ?? c.GetType().GetProperty("Text", All);
                return p == null ? null : (p.GetValue(c) as string ?? "");
            }
            return null;
        }

        // ------------------------------------------------------------ tap, click, type
        public static Type FindType(string name)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(name, false);
                if (t != null) return t;
            }
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types) if (t != null && t.Name == name) return t;
            }
            return null;
        }

        static Component Active(string typeName)
        {
            Type t = FindType(typeName);
            if (t == null) throw new Failure("no type " + typeName);
            foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(t))
            {
                Behaviour b = o as Behaviour;
                if (b == null || b.enabled) return (Component)o;
            }
            throw new Failure("no active " + typeName);
        }

        static void Split(string target, out string type, out string member)
        {
            int dot = target.LastIndexOf('.');
            if (dot <= 0 || dot == target.Length - 1) throw new Failure("expected Type.member");
            type = target.Substring(0, dot); member = target.Substring(dot + 1);
        }

        void Tap(string target)
        {
            string type, method;
            Split(target, out type, out method);
            Component c = Active(type);
            MethodInfo m = null;
            for (Type x = c.GetType(); x != null && m == null; x = x.BaseType)
                foreach (MethodInfo mi in x.GetMethods(All | BindingFlags.DeclaredOnly))
                    if (mi.Name == method && mi.GetParameters().Length <= 1) { m = mi; break; }
            if (m == null) throw new Failure(type + " has no handler " + method);
            object[] args = null;
            if (m.GetParameters().Length == 1)
            {
                Type pt = m.GetParameters()[0].ParameterType;
                object arg = null;
                if (typeof(Component).IsAssignableFrom(pt))
                {
                    Transform item = c.transform.Find(method);
                    GameObject go = item != null ? item.gameObject : new GameObject(method);
                    go.transform.SetParent(c.transform, false);
                    arg = go.GetComponent(pt) ?? go.AddComponent(pt);
                }
                else if (pt.IsValueType) arg = Activator.CreateInstance(pt);
                args = new[] { arg };
            }
            m.Invoke(c, args);
        }

        static object Member(string target, out string name)
        {
            string type;
            Split(target, out type, out name);
            Component c = Active(type);
            for (Type x = c.GetType(); x != null; x = x.BaseType)
            {
                FieldInfo f = x.GetField(name, All | BindingFlags.DeclaredOnly);
                if (f != null) return f.GetValue(c);
                PropertyInfo p = x.GetProperty(name, All | BindingFlags.DeclaredOnly);
                if (p != null) return p.GetValue(c);
            }
            throw new Failure(type + " has no field " + name);
        }

        static Component Holding(object v, string[] typeNames)
        {
            GameObject go = v as GameObject ?? (v is Component ? ((Component)v).gameObject : null);
            if (go == null) return null;
            foreach (string n in typeNames)
            {
                if (v is Component && v.GetType().Name == n) return (Component)v;
                Component c = go.GetComponent(n);
                if (c != null) return c;
            }
            return null;
        }

        void Click(string target)
        {
            string name;
            object v = Member(target, out name);
            if (v == null || v is UnityEngine.Object && (UnityEngine.Object)v == null) throw new Failure(name + " is empty");
            Component item = Holding(v, new[] { "tk2dUIItem" });
            if (item == null) throw new Failure(name + " holds no tk2dUIItem");
            MethodInfo m = item.GetType().GetMethod("SimulateClick", All, null, Type.EmptyTypes, null);
            if (m == null) throw new Failure("tk2dUIItem has no SimulateClick");
            if (false.Equals(m.Invoke(item, null))) throw new Failure(name + " can't be touched now (inactive, disabled or UI input off)");
        }

        void TypeText(string target, string text)
        {
            string name;
            object v = Member(target, out name);
            if (v == null || v is UnityEngine.Object && (UnityEngine.Object)v == null) throw new Failure(name + " is empty");
            Component input = Holding(v, new[] { "tk2dUITextInput", "InputField" });
            if (input == null) throw new Failure(name + " holds no text input");
            PropertyInfo p = input.GetType().GetProperty("Text", All) ?? input.GetType().GetProperty("text", All);
            if (p == null || !p.CanWrite) throw new Failure(input.GetType().Name + " has no settable text");
            p.SetValue(input, text);
        }

        // ------------------------------------------------------------ swipe
        void Swipe(string dir)
        {
            Vector3 d;
            switch (dir)
            {
                case "UP": d = new Vector3(0, 200); break;
                case "DOWN": d = new Vector3(0, -200); break;
                case "LEFT": d = new Vector3(-200, 0); break;
                case "RIGHT": d = new Vector3(200, 0); break;
                default: throw new Failure("expected UP, DOWN, LEFT or RIGHT");
            }
            Component touch = Active("TouchInputUI");
            if (!touch.gameObject.activeInHierarchy) throw new Failure("no active TouchInputUI");
            FieldInfo itemField = touch.GetType().GetField("m_uiItem", All);
            FieldInfo downField = touch.GetType().GetField("m_isTouchDown", All);
            object item = itemField == null ? null : itemField.GetValue(touch);
            Vector3 c = new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
            Input.mousePosition = c;
            Input.SetMouseButton(0, true);
            Step();
            // When nothing turned the press into the item's events, deliver them to the TouchInputUI's handlers as its item would.
            bool direct = downField != null && !(bool)downField.GetValue(touch);
            if (direct) Handler(touch, "OnTouchInputDown", item);
            for (int i = 1; i <= 3; i++) { Input.mousePosition = c + d * (i / 3f); Step(); }
            Input.SetMouseButton(0, false);
            if (direct) { Handler(touch, "OnTouchInputUp", item); Handler(touch, "OnTouchInputRelease", item); }
            Step();
        }

        static void Handler(Component c, string name, object arg)
        {
            MethodInfo m = c.GetType().GetMethod(name, All);
            if (m == null) return;
            try { m.Invoke(c, new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }
}
