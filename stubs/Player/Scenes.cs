// The game's scenes for the Player: build index (SCENE_TYPE) -> the root objects that scene holds, with the data a scene would set.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Scenes
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly HashSet<string> s_warned = new HashSet<string>();
        static readonly List<Component> s_roots = new List<Component>();

        // Game types are found by name at run time, so the Player builds while parts of the game don't yet.
        // Roots wake in the order they are built: the managers before the controller that looks them up.
        public static void Register()
        {
            Scene(0, "Intro", () =>
            {
                MainCamera();
                Root("AndroidInputHandler");
                Root("AudioMapper", "m_audioIds", Values("Audio"), "m_audioPaths", Paths("Audio", "Sounds/{0}.wav"),
                    "m_musicIds", Values("Music"), "m_musicPaths", Paths("Music", "Music/{0}.ogg"),
                    "m_loopAudioIds", Values("LoopAudio"), "m_loopAudioPaths", Paths("LoopAudio", "Sounds/{0}.wav"));
                Root("AudioManager", "m_isStreamingAssets", true);
                Root("LoadingManager");
                Root("ParseManager");
                Root("IAPManager");
                Root("FBManager");
                Root("AdSupplyManager");
                Root("GuildManager");
                Root("FriendManager");
                Root("EventLevelManager");
                Root("ZoneManager");
                Root("SpriteCollectionCache");
                Root("IntroMenuController");
            });
            Scene(1, "Loading", () => { MainCamera(); Root("LoadingMenuController"); });
            Scene(2, "Login", () => { Menu(); Root("LoginMenuController"); });
            Scene(3, "MainMenu", () => { Menu(); Root("MainMenuController"); });
            Scene(4, "Game", () =>
            {
                Menu();
                Root("EffectManager");
                Root("RobotLinkController");
                Root("TouchInputUI");
                Root("MonsterManager");
                Root("WallManager");
                Root("WeaponManager");
                Root("PowerManager");
                Root("LevelManager");
                Root("BoardManager");
                Root("HUDManager");
                Root("TutorialManager");
                Root("GameManager");
            });
            Scene(5, "Hive", () => { Menu(); Root("HiveMenuController"); });
            Scene(6, "Evolve", () => { Menu(); Root("EvolveMenuController"); });
            Scene(7, "CardMenu", () => { Menu(); Root("CardShopMenuController"); });
            Scene(8, "Gallery", () => { Menu(); Root("GalleryMenuController"); });
        }

        // A scene's roots are built, then each one's empty fields of a component type that another root holds are
        // wired to it (a controller's PopupManager, the game's managers, the camera), as the scene would have them.
        static void Scene(int index, string name, Action build)
        {
            SceneManager.Register(index, name, () =>
            {
                s_roots.Clear();
                build();
                foreach (Component c in s_roots) Link(c);
                s_roots.Clear();
            });
        }

        // What every menu scene holds before its controller: the camera, and the popup manager with a prefab name for each POPUP_TYPE.
        static void Menu()
        {
            MainCamera();
            Root("PopupManager", "m_popupNames", Names("POPUP_TYPE"));
        }

        static void MainCamera()
        {
            GameObject go = new GameObject("Main Camera");
            go.tag = "MainCamera";
            s_roots.Add(go.AddComponent<Camera>());
            foreach (string n in new[] { "tk2dCamera", "tk2dUICamera" })
            {
                Type t = GameType(n);
                if (t != null) s_roots.Add(go.AddComponent(t));
            }
        }

        // A root object named after the type, holding it, with the given field values; a type not in the build is skipped.
        public static Component Root(string typeName, params object[] fields)
        {
            Type t = GameType(typeName);
            if (t == null) return null;
            Component c = new GameObject(typeName).AddComponent(t);
            for (int i = 0; i + 1 < fields.Length; i += 2) Set(c, (string)fields[i], fields[i + 1]);
            s_roots.Add(c);
            return c;
        }

        static Type GameType(string name)
        {
            Type t = Game.FindType(name);
            if (t == null && s_warned.Add(name)) Debug.LogWarning("Scenes: " + name + " is not in the build; its scenes go without it");
            return t;
        }

        static void Set(Component c, string name, object value)
        {
            FieldInfo f = Field(c.GetType(), name);
            if (f == null || value == null) { Debug.LogWarning("Scenes: can't set " + c.GetType().Name + "." + name); return; }
            f.SetValue(c, value);
        }

        static FieldInfo Field(Type t, string name)
        {
            for (Type x = t; x != null; x = x.BaseType)
            {
                FieldInfo f = x.GetField(name, All);
                if (f != null) return f;
            }
            return null;
        }

        static void Link(Component c)
        {
            for (Type x = c.GetType(); x != null && x.Assembly != typeof(Component).Assembly; x = x.BaseType)
                foreach (FieldInfo f in x.GetFields(All))
                {
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), true);
                    if (!serialized || f.IsStatic || f.IsInitOnly || !typeof(Component).IsAssignableFrom(f.FieldType) || f.FieldType.IsAbstract) continue;
                    if (f.FieldType == typeof(Transform) || f.FieldType == typeof(Component) || f.FieldType == typeof(Behaviour) || f.FieldType == typeof(MonoBehaviour)) continue;
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.GetValue(c) as Component != null) continue;
                    Component other = s_roots.Find(r => r != c && f.FieldType.IsInstanceOfType(r));
                    if (other != null) f.SetValue(c, other);
                }
        }

        // An enum's names, its values, and a path for each value, for the scene data that lists them.
        static string[] Names(string enumName)
        {
            Type t = GameType(enumName);
            return t == null ? null : Enum.GetNames(t);
        }

        static Array Values(string enumName)
        {
            Type t = GameType(enumName);
            return t == null ? null : Enum.GetValues(t);
        }

        static string[] Paths(string enumName, string format)
        {
            string[] names = Names(enumName);
            return names == null ? null : Array.ConvertAll(names, n => string.Format(format, n));
        }
    }
}
