// The game's scenes for the Player: build index (SCENE_TYPE) -> the code that builds that scene's root objects.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Scenes
    {
        // One SceneManager.Register line per scene. Roots wake (Awake, OnEnable) in the order they are built, so build
        // the managers before the controller that looks them up; fields set here are kept, the rest get placeholders. E.g.
        //   SceneManager.Register((int)SCENE_TYPE.INTRO_SCENE, "Intro", () => { Root<AudioManager>(); Root<IntroMenuController>(); });
        // Camera.main is the first active camera (one tagged MainCamera first): a scene whose code reads it needs one built early.
        public static void Register()
        {
        }

        // A root object named after T holding a T (its serialized fields are filled as an empty scene would).
        public static T Root<T>() where T : Component
        {
            return new GameObject(typeof(T).Name).AddComponent<T>();
        }
    }
}
