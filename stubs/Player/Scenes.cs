// The game's scenes for the Player: build index (SCENE_TYPE) -> the root objects that scene holds, with the data a scene would set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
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
        static bool s_asset;
        static int s_assets;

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
                Prefab(Root("LoadingManager"), "m_storyPrefab", "StoryController", "m_spriteList", 4);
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
            Scene(3, "MainMenu", () =>
            {
                Menu();
                Component menu = Root("MainMenuController", "m_planets", Total("ZONE_TYPE"), "m_mainButtons", Total("MAIN_MENU_SUB_TYPE"), "m_expeditionTimers", 3,
                    "m_eventMapUI", false, "m_colorMapUI", false, "m_eventSpaceshipUI", false);
                Planets(menu);
                Prefab(menu, "m_levelButtonPrefab", "LevelButtonUI");
            });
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
                Prefab(Root("LevelManager"), "m_monsterPrefab", "TileMonster", "m_iconSprites", 3);
                Root("BoardManager");
                object slots = Total("POWER_INDEX");
                Root("HUDManager", "m_powerSlotList", slots, "m_powerHLs", slots);
                Root("TutorialManager");
                Root("GameManager");
            });
            Scene(5, "Hive", () => { Menu(); Root("HiveMenuController", "m_powerSlots", Total("POWER_INDEX")); });
            Scene(6, "Evolve", () =>
            {
                Menu();
                object dna = Total("ALIEN_DNA");
                Root("EvolveMenuController", "m_evolveMenus", 2, "m_dnaIcons", dna, "m_dnaLabels", dna, "m_dnaSampleIcons", dna);
            });
            Scene(7, "CardMenu", () =>
            {
                Menu();
                Root("CardPlate", "m_cards", 6, "m_shadowSprites", 6, "m_shadowLocks", 6, "m_hoverEffects", 6,
                    "m_lefts", 3, "m_rights", 3, "m_backCardPlates", 4, "m_glowCardPlates", 4, "m_trackLights", 4);
                List<string> packs = PackIds();
                object n = packs == null ? null : (object)packs.Count;
                Root("CardShopMenuController", "m_cardPackIdList", packs, "m_packButtons", n, "m_packPriceIcons", n, "m_packPrices", n,
                    "m_packBuyLabels", n, "m_packIcons", n, "m_highlights", n, "m_packCardCounts", n);
            });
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
            Asset(Resources.Load<GameObject>("Prefabs/LEVEL_INFO"), "PopupLevelUI", "m_powerSlots", Total("POWER_INDEX"), "m_pageIndicator.m_pageIndicators", 6,
                "m_pageIndicator.m_selectedColors", 6, "m_pageIndicator.m_deselectedColors", 6);
        }

        // A prefab asset (one under Resources, or a scene's), as it holds it: the component, with the given fields set and, for counts, children of its own.
        static void Asset(GameObject go, string typeName, params object[] fields)
        {
            Type t = GameType(typeName);
            if (t == null || go.GetComponent(t) != null) return;
            s_asset = true;
            try
            {
                Component c = Add(go, t);
                for (int i = 0; i + 1 < fields.Length; i += 2) Set(c, (string)fields[i], fields[i + 1]);
            }
            finally { s_asset = false; }
        }

        // What a blank prefab's GetComponent<T> does: adds T, its fields filled.
        static Component Add(GameObject go, Type t)
        {
            return (Component)typeof(GameObject).GetMethod("GetComponent", Type.EmptyTypes).MakeGenericMethod(t).Invoke(go, null);
        }

        static Component Part(GameObject go, Type t) { return s_asset ? Add(go, t) : go.AddComponent(t); }

        // The camera, tagged MainCamera for the code that reads Camera.main, with tk2d's camera and UI camera.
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
        static Component Root(string typeName, params object[] fields)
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

        // A dotted name sets a field of the part held in the first one, made as a child when the part is missing.
        static void Set(Component c, string name, object value)
        {
            int dot = name.IndexOf('.');
            FieldInfo pf = dot > 0 ? Field(c.GetType(), name.Substring(0, dot)) : null;
            if (pf != null)
            {
                Component part = pf.GetValue(c) as Component;
                if (part == null) { part = Part(Blank(pf.Name, c.transform), pf.FieldType); pf.SetValue(c, part); }
                Set(part, name.Substring(dot + 1), value);
                return;
            }
            FieldInfo f = Field(c.GetType(), name);
            if (f != null && value is int && f.FieldType != typeof(int)) value = Children(c, name, f.FieldType, (int)value);
            if (f != null && false.Equals(value) && f.FieldType != typeof(bool)) value = Hidden(c, name, f.FieldType);
            if (f == null || value == null) { Debug.LogWarning("Scenes: can't set " + c.GetType().Name + "." + name); return; }
            f.SetValue(c, value);
        }

        // For an array or List field given a count: that many objects under a child named after it, each holding its element
        // type (slots, icons, labels...).
        static IList Children(Component c, string name, Type listType, int n)
        {
            Type e = listType.IsArray ? listType.GetElementType() : listType.GetGenericArguments()[0];
            IList list = listType.IsArray ? Array.CreateInstance(e, n) : (IList)Activator.CreateInstance(listType);
            if (e.IsValueType && listType.IsArray) return list;
            Transform holder = (s_asset ? Blank(name, c.transform) : new GameObject(name)).transform;
            holder.SetParent(c.transform, false);
            for (int i = 0; i < n; i++)
            {
                GameObject go = Blank(name + i, holder);
                object o = e == typeof(GameObject) ? go : e == typeof(Transform) ? go.transform : (object)Part(go, e);
                if (listType.IsArray) list[i] = o; else list.Add(o);
            }
            return list;
        }

        // For a component field given false: a child holding it that the scene keeps inactive until the code shows it.
        static Component Hidden(Component c, string name, Type t)
        {
            GameObject go = Blank(name, c.transform);
            go.SetActive(false);
            return go.AddComponent(t);
        }

        // For a GameObject field that holds a prefab: a prefab asset holding that component, with parts of its own.
        static void Prefab(Component c, string name, string typeName, params object[] fields)
        {
            if (c == null) return;
            GameObject go = Resources.Load<GameObject>("Scenes/" + ++s_assets);
            go.name = name;
            Field(c.GetType(), name).SetValue(c, go);
            Asset(go, typeName, fields);
        }

        // A blank prefab's copy, as the engine makes for placeholders: asking it for a component adds one. Within an asset, a blank asset.
        static GameObject Blank(string name, Transform parent)
        {
            GameObject go = s_asset ? Resources.Load<GameObject>("Scenes/" + ++s_assets) : (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>(name));
            go.name = name;
            go.transform.SetParent(parent, false);
            return go;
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

        static object Total(string enumName)
        {
            Type t = GameType(enumName);
            return t == null ? null : (object)Convert.ToInt32(Enum.Parse(t, "TOTAL"));
        }

        // The zone map: each zone's planet holds its zone at NORMAL, with a planet for each harder difficulty beside it.
        static void Planets(Component menu)
        {
            Type zone = GameType("ZONE_TYPE"), difficulty = GameType("ZONE_DIFFICULTY_TYPE");
            if (menu == null || zone == null || difficulty == null) return;
            int harder = Convert.ToInt32(Total("ZONE_DIFFICULTY_TYPE")) - 1;
            IList planets = (IList)Field(menu.GetType(), "m_planets").GetValue(menu);
            for (int i = 0; planets != null && i < planets.Count; i++)
            {
                Component planet = (Component)planets[i];
                Set(planet, "m_zone", Enum.ToObject(zone, i));
                Set(planet, "m_nextPlanetList", harder);
                Set(planet, "m_planetAuraList", harder);
                IList next = (IList)Field(planet.GetType(), "m_nextPlanetList").GetValue(planet);
                for (int j = 0; j < next.Count; j++)
                {
                    Set((Component)next[j], "m_zone", Enum.ToObject(zone, i));
                    Set((Component)next[j], "m_difficulty", Enum.ToObject(difficulty, j + 1));
                }
            }
        }

        // The card packs on sale, one a CARD_PLATE_TYPE: social_pack, small_pack... as in card_pack_balance.
        static List<string> PackIds()
        {
            string[] names = Names("CARD_PLATE_TYPE");
            return names == null ? null : Array.ConvertAll(names, x => x.ToLowerInvariant()).Where(x => x != "none").ToList();
        }

        static string[] Paths(string enumName, string format)
        {
            string[] names = Names(enumName);
            return names == null ? null : Array.ConvertAll(names, n => string.Format(format, n));
        }
    }
}
