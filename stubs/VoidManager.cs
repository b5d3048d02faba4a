/*
 * A plain stand-in for VoidManager, the mod manager (not served by any registry): the declaration
 * a mod makes, the settings menu it may add, and the host's part of finding both in a loaded
 * plug-in's assembly. A menu is opened by calling OnOpen, then Draw each frame.
 */
using System;
using System.Linq;
using System.Reflection;
using VoidManager.CustomGUI;

namespace VoidManager.MPModChecks
{
    [Flags]
    public enum MultiplayerType { Client = 1, Session = 2 }
}

namespace VoidManager
{
    public abstract class VoidPlugin
    {
        public abstract MPModChecks.MultiplayerType MPType { get; }
        public abstract string Author { get; }
        public abstract string Description { get; }
    }

    public static class PluginHandler
    {
        public static VoidPlugin Declaration(Assembly plugin) { return Find<VoidPlugin>(plugin).FirstOrDefault(); }
        public static ModSettingsMenu[] Menus(Assembly plugin) { return Find<ModSettingsMenu>(plugin); }

        private static T[] Find<T>(Assembly plugin)
        {
            return plugin.GetTypes().Where(t => !t.IsAbstract && typeof(T).IsAssignableFrom(t)).Select(t => (T)Activator.CreateInstance(t)).ToArray();
        }
    }
}

namespace VoidManager.CustomGUI
{
    public abstract class ModSettingsMenu
    {
        public abstract string Name();
        public abstract void Draw();
        public virtual void OnOpen() { }
    }
}
