// Stand-in for the Unity engine: the player loop, time, scenes, input, immediate-mode GUI, logging
// and the attributes the files use. Engine, InputAction.Press and GUI.Click/GUI.Text are the host
// part's own members: they stand for the game running, a key press and a mouse click.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The host part: steps time as the player loop would. Each step of 0.02 s runs Start on
    /// behaviours that have not started, then FixedUpdate, then the coroutines that are due, then
    /// OnGUI.
    /// </summary>
    public static class Engine
    {
        private const double stepSeconds = 0.02;
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static int steps;

        internal static double Now => steps * stepSeconds;

        public static void Step(float seconds)
        {
            for (int n = Math.Max(1, (int)Math.Round(seconds / stepSeconds)); n > 0; n--)
                Tick();
        }

        /// <summary>
        /// Destroys every object and clears time, scene, input and GUI, so a new run starts empty.
        /// </summary>
        public static void Reset()
        {
            foreach (var obj in Object.live.ToList())
                Object.Destroy(obj);
            coroutines.Clear();
            steps = 0;
            SceneManagement.SceneManager.Reset();
            InputSystem.InputAction.enabled.Clear();
            GUI.EndFrame();
        }

        internal static Coroutine Run(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Resume(coroutine);
            return coroutine;
        }

        private static void Resume(Coroutine coroutine)
        {
            if (!coroutine.routine.MoveNext())
            {
                coroutine.stopped = true;
                return;
            }
            coroutine.realtime = coroutine.routine.Current is WaitForSecondsRealtime;
            coroutine.resumeAt = Now + coroutine.routine.Current switch
            {
                WaitForSeconds wait => wait.seconds,
                WaitForSecondsRealtime wait => wait.seconds,
                _ => 0
            };
        }

        private static void Tick()
        {
            steps++;
            var behaviours = Object.live.OfType<MonoBehaviour>().ToList();
            foreach (var behaviour in behaviours.Where(b => b != null && !b.started))
            {
                behaviour.started = true;
                behaviour.Message("Start");
            }
            foreach (var behaviour in behaviours.Where(b => b != null))
                behaviour.Message("FixedUpdate");

            foreach (var coroutine in coroutines.ToList())
            {
                if (!coroutine.stopped && coroutine.owner != null && Now + 1e-6 >= coroutine.resumeAt)
                    Resume(coroutine);
            }
            coroutines.RemoveAll(c => c.stopped || c.owner == null);

            foreach (var behaviour in Object.live.OfType<MonoBehaviour>().ToList())
            {
                if (behaviour != null)
                    behaviour.Message("OnGUI");
            }
            GUI.EndFrame();
        }
    }

    /// <summary>
    /// Scaled and real time run together here: the stand-in never pauses or slows the game.
    /// </summary>
    public static class Time
    {
        public static float realtimeSinceStartup => (float)Engine.Now;
        public static float fixedTime => (float)Engine.Now;
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.live.OfType<T>().ToArray();
        }
    }

    public static class LayerMask
    {
        public static int NameToLayer(string layerName)
        {
            return layerName switch
            {
                "Weapons" => 8,
                _ => -1
            };
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("[Info   : Unity Log] " + message);
        public static void LogWarning(object message) => Console.WriteLine("[Warning: Unity Log] " + message);
    }

    /// <summary>
    /// Only named by a using line of the files.
    /// </summary>
    public static class Random
    {
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>
    /// Records what is drawn in a frame as text lines: a box as [title], a toggle as [x] or [ ]
    /// before its text, a button as &lt;text&gt;. A click set by the host part is taken by the
    /// control with that text in the next frame.
    /// </summary>
    public static class GUI
    {
        private static readonly List<string> drawn = new List<string>();
        private static string clicked;

        /// <summary>
        /// What the last frame drew, one control a line.
        /// </summary>
        public static string Text { get; private set; } = "";

        public static void Click(string text) => clicked = text;

        public static void Box(Rect position, string text) => drawn.Add("[" + text + "]");

        public static void Label(Rect position, string text) => drawn.Add(text);

        public static bool Toggle(Rect position, bool value, string text)
        {
            if (Take(text))
                value = !value;
            drawn.Add((value ? "[x] " : "[ ] ") + text);
            return value;
        }

        public static bool Button(Rect position, string text)
        {
            drawn.Add("<" + text + ">");
            return Take(text);
        }

        private static bool Take(string text)
        {
            if (clicked != text)
                return false;
            clicked = null;
            return true;
        }

        internal static void EndFrame()
        {
            Text = string.Join("\n", drawn);
            drawn.Clear();
            clicked = null;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DisallowMultipleComponent : Attribute
    {
    }
}

namespace UnityEngine.Profiling
{
    /// <summary>
    /// Only named by a using line of the files.
    /// </summary>
    public static class Profiler
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>
    /// Loading a scene makes it the active one and raises sceneLoaded; the host part lays out the
    /// scene's objects itself.
    /// </summary>
    public static class SceneManager
    {
        private static Scene active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName)
        {
            active = new Scene { name = sceneName };
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            active = default;
            sceneLoaded = null;
        }
    }
}

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public class InputAction : IDisposable
    {
        internal static readonly List<InputAction> enabled = new List<InputAction>();
        private readonly string binding;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.binding = binding;
        }

        public event Action<CallbackContext> performed;

        public void Enable()
        {
            if (!enabled.Contains(this))
                enabled.Add(this);
        }

        public void Disable() => enabled.Remove(this);

        public void Dispose() => Disable();

        /// <summary>
        /// The host part presses a control, such as "&lt;Keyboard&gt;/f8": every enabled action
        /// bound to it performs.
        /// </summary>
        public static void Press(string control)
        {
            foreach (var action in enabled.Where(a => a.binding == control).ToList())
                action.performed?.Invoke(new CallbackContext());
        }

        public struct CallbackContext
        {
        }
    }
}
