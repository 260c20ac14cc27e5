// Stand-in of the Unity engine's UI, scene management and Input System packages, not the packages:
// only the members that the game's scripts and the console host call.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The scenes in the build: the host registers what builds each one.</summary>
        public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        /// <summary>At the end of the frame, destroys every object not kept and builds the scene.</summary>
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
    }
}

namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        readonly object value;
        public InputValue(object value) { this.value = value; }
        public T Get<T>() where T : struct => (T)value;
    }

    public class Mouse
    {
        public static Mouse current = new Mouse();
        public Vector2Control delta = new Vector2Control();
    }

    public class Vector2Control
    {
        public AxisControl x = new AxisControl();
    }

    public class AxisControl
    {
        /// <summary>What the host set for this frame.</summary>
        public float value;
    }
}
