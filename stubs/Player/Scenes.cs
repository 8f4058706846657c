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
                Component pages = Get(Counted(Popup("LEVEL_INFO", "PopupLevelUI"), "m_powerSlots", Total("POWER_INDEX")), "m_pageIndicator");
                Counted(Counted(Counted(pages, "m_pageIndicators", 8, GameType("tk2dSprite")), "m_selectedColors", 8), "m_deselectedColors", 8);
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
                Counted(Asset(Root("LevelManager"), "m_monsterPrefab", "TileMonster"), "m_iconSprites", 3);
                Component levelUp = Popup("LEVEL_UP", "PopupLevelUpUI");
                for (int i = 1; i <= 3; i++) Group(Counted(levelUp, "m_digit" + i + "Sprites", i), "m_digit" + i + "Sprites");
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
                Component plate = Root("CardPlate", "m_cards", 6, "m_shadowSprites", 6, "m_shadowLocks", 6, "m_hoverEffects", 6,
                    "m_lefts", 3, "m_rights", 3, "m_backCardPlates", 4, "m_glowCardPlates", 4, "m_trackLights", 4);
                if (plate != null) plate.gameObject.AddComponent<BoxCollider2D>();
                Prefab(plate, "m_legendParticlePrefab", "LegendaryCardParticle", "m_particles", 2);
                foreach (Component card in plate == null ? new Component[0] : (IList)Field(plate.GetType(), "m_cards").GetValue(plate)) CardDetail(card);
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
            Prefab("SHOP_NOTICE", "PopupShopNoticeUI", "m_rows", 6);
            Prefab("REWARD", "PopupRewardUI", "m_rewardRoots", 3);
            object colors = Total("POWER_CARD_COLOR");
            Prefab("SPARK_MENU", "PopupSparkUI", "m_smallSparkCountList", colors, "m_bigSparkCountList", colors,
                "m_smallSparkEffectList", colors, "m_supremeSparkCountList", Total("SUPREME_SPARK_TYPE"));
            Prefab("GEM_SHOP", "PopupShopMini", "m_isGemShop", true);
        }

        // A popup's prefab, which PopupManager loads as Prefabs/<POPUP_TYPE name>, holding its component with the given field
        // values and, for a list field given a count, that many child objects (its rows, labels...), made once as the prefab holds them.
        static void Prefab(string name, string typeName, params object[] fields)
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/" + name);
            Type t = GameType(typeName);
            if (t == null || prefab.GetComponent(t) != null) return;
            Component c = prefab.AddComponent(t);
            for (int k = 0; k + 1 < fields.Length; k += 2)
            {
                FieldInfo f = Field(t, (string)fields[k]);
                if (!(fields[k + 1] is int) || f.FieldType == typeof(int)) { f.SetValue(c, fields[k + 1]); continue; }
                int n = (int)fields[k + 1];
                Type e = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.GetGenericArguments()[0];
                IList list = f.FieldType.IsArray ? Array.CreateInstance(e, n) : (IList)Activator.CreateInstance(f.FieldType);
                for (int i = 0; i < n; i++)
                {
                    GameObject go = Resources.Load<GameObject>("Prefabs/" + name + "/" + f.Name + i);
                    go.transform.SetParent(prefab.transform, false);
                    object o = e == typeof(GameObject) ? go : e == typeof(Transform) ? go.transform : (object)go.AddComponent(e);
                    if (f.FieldType.IsArray) list[i] = o; else list.Add(o);
                }
                f.SetValue(c, list);
            }
        }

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

        static void Set(Component c, string name, object value)
        {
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
            Transform holder = new GameObject(name).transform;
            holder.SetParent(c.transform, false);
            for (int i = 0; i < n; i++)
            {
                GameObject go = Blank(name + i, holder);
                object o = e == typeof(GameObject) ? go : e == typeof(Transform) ? go.transform : (object)go.AddComponent(e);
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

        // A prefab that a root holds in a field: an inactive blank object under it holding the type, with the given field values.
        static void Prefab(Component owner, string field, string typeName, params object[] fields)
        {
            Type t = GameType(typeName);
            if (owner == null || t == null) return;
            GameObject go = Blank(typeName, owner.transform);
            go.SetActive(false);
            Component c = go.AddComponent(t);
            for (int i = 0; i + 1 < fields.Length; i += 2) Set(c, (string)fields[i], fields[i + 1]);
            Set(owner, field, go);
        }

        // A prefab that a root holds in a field and instantiates as it is, active: a prefab asset holding the type.
        static Component Asset(Component owner, string field, string typeName)
        {
            Type t = GameType(typeName);
            if (owner == null || t == null) return null;
            Component c = (Component)Resources.Load("Scenes/" + (++s_assets) + "/" + field, t);
            Set(owner, field, c.gameObject);
            return c;
        }

        // A prefab's list field whose items share a parent of their own (a group the code shows or hides): that parent, named after it.
        static void Group(Component c, string field)
        {
            IList list = c == null ? null : Field(c.GetType(), field).GetValue(c) as IList;
            if (list == null || list.Count == 0 || ((Component)list[0]).transform.parent != c.transform) return;
            GameObject g = Resources.Load<GameObject>("Scenes/" + (++s_assets) + "/" + field);
            g.transform.SetParent(c.transform, false);
            foreach (Component e in list) e.transform.SetParent(g.transform, false);
        }

        // A popup prefab as the PopupManager loads it (Resources "Prefabs/<POPUP_TYPE>"), holding its popup type.
        static Component Popup(string popup, string typeName)
        {
            Type t = GameType(typeName);
            if (t == null) return null;
            return (Component)typeof(GameObject).GetMethod("GetComponent", Type.EmptyTypes).MakeGenericMethod(t).Invoke(Resources.Load<GameObject>("Prefabs/" + popup), null);
        }

        // A prefab's array or list field given a count, while still empty (prefabs are loaded once and kept): that many blank
        // children of the prefab holding the element type (or the given one), or plain values; gives the field's component.
        static Component Counted(Component c, string field, object count, Type element = null)
        {
            FieldInfo f = c == null || count == null ? null : Field(c.GetType(), field);
            if (f == null) return null;
            IList old = f.GetValue(c) as IList;
            if (old != null && old.Count > 0) return c;
            Type e = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.GetGenericArguments()[0];
            int n = (int)count;
            IList list = f.FieldType.IsArray ? Array.CreateInstance(e, n) : (IList)Activator.CreateInstance(f.FieldType);
            for (int i = 0; i < n; i++)
            {
                object o = e.IsValueType ? Activator.CreateInstance(e) : Resources.Load("Scenes/" + (++s_assets) + "/" + field + i, element ?? e);
                if (o is Component) ((Component)o).transform.SetParent(c.transform, false);
                if (f.FieldType.IsArray) list[i] = o; else list.Add(o);
            }
            f.SetValue(c, list);
            return c;
        }

        // A prefab's component field, made a blank child now if still empty (a prefab loaded in a scene's build is filled after it).
        static Component Get(Component c, string field)
        {
            FieldInfo f = c == null ? null : Field(c.GetType(), field);
            if (f == null) return null;
            Component v = f.GetValue(c) as Component;
            if (v != null) return v;
            v = (Component)Resources.Load("Scenes/" + (++s_assets) + "/" + field, f.FieldType);
            v.transform.SetParent(c.transform, false);
            f.SetValue(c, v);
            return v;
        }

        // A power card's face (PowerCardDetail): its three rune icons, a line for each of its stats (one, and one a bonus stage),
        // and its special power's label in a panel of its own.
        static void CardDetail(Component card)
        {
            Type sprite = GameType("tk2dSprite");
            if (sprite != null) Field(card.GetType(), "m_runeIcons").SetValue(card, Children(card, "m_runeIcons", sprite.MakeArrayType(), 3));
            Set(card, "m_statList", 4);
            Type text = GameType("tk2dTextMesh");
            if (text != null) Field(card.GetType(), "m_specialLabel").SetValue(card, Blank("m_specialLabel", Blank("m_special", card.transform).transform).AddComponent(text));
        }

        // A blank prefab's copy, as the engine makes for placeholders: asking it for a component adds one.
        static GameObject Blank(string name, Transform parent)
        {
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>(name));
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
