// Plain stand-in for Unity's UI and scene loading, not Unity itself: no rendering; only the
// members that src/ and example/ call.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }

    public class InputField : Component
    {
        public string text;
    }

    public class Button : Component
    {
        public bool interactable = true;
        public Action onClick;
    }

    public class Slider : Component
    {
        float current;
        public Action<float> onValueChanged;

        public float value
        {
            get => current;
            set
            {
                if (current != value)
                {
                    current = value;
                    onValueChanged?.Invoke(value);
                }
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Stand-in only: the host's builder of each scene, by name.
        public static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

        // Every object but those kept by DontDestroyOnLoad goes, then the named scene is built.
        public static void LoadScene(string sceneName)
        {
            Engine.scene.RemoveAll(g => !g.kept);
            builders[sceneName]();
        }
    }
}
