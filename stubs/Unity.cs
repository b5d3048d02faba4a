/*
 * A plain stand-in for the Unity engine (not served by any registry): game objects that hold
 * components and run a new component's Awake as Unity does, the value types the plug-in uses, and
 * IMGUI's GUILayout, which records each call of a draw so that a host can read it back and click a
 * toggle or a button by its text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject") { this.name = name; }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            c.gameObject = this;
            components.Add(c);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(c, null);
            return c;
        }

        public T GetComponent<T>() where T : class { return components.OfType<T>().FirstOrDefault(); }
        public Component[] GetComponents() { return components.ToArray(); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public T GetComponent<T>() where T : class { return gameObject?.GetComponent<T>(); }
    }

    public class MonoBehaviour : Component { }

    public struct Vector2
    {
        public float x, y;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
    }

    public class GUILayoutOption { }

    public static class GUILayout
    {
        /// <summary>What the last draw showed, one line a call: "Label: …", "Toggle [x] …", "Button: …".</summary>
        public static readonly List<string> Drawn = new List<string>();
        private static readonly List<string> clicks = new List<string>();

        /// <summary>The next toggle or button drawn with each text is clicked.</summary>
        public static void Click(params string[] texts) { clicks.AddRange(texts); }

        /// <summary>Runs one draw and returns what it showed.</summary>
        public static List<string> Frame(Action draw)
        {
            Drawn.Clear();
            draw();
            return Drawn.ToList();
        }

        private static bool Clicked(string text) { return clicks.Remove(text); }

        public static void Label(string text) { Drawn.Add("Label: " + text); }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            if (Clicked(text)) value = !value;
            Drawn.Add("Toggle [" + (value ? "x" : " ") + "] " + text);
            return value;
        }
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            Drawn.Add("Button: " + text);
            return Clicked(text);
        }
        public static void Space(float pixels) { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static Vector2 BeginScrollView(Vector2 position, params GUILayoutOption[] options) { return position; }
        public static void EndScrollView() { }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
    }
}
