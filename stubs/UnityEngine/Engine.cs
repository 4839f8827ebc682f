// Stand-in for the Unity engine (UnityEngine): input, time, resources, logging, rendering holders, UI and events.
// Not Unity's code; written from what the game's scripts call. Nothing is rendered: these hold values only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        // For the host program only, not Unity API: what is pressed in the next frame.
        public static HashSet<string> keys = new HashSet<string>();
        public static HashSet<int> mouseButtons = new HashSet<int>();
        public static Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Vector3 mousePosition;

        public static bool GetKeyDown(string name) => keys.Contains(name);
        /// <summary>
        /// GetKey reads the same one-frame set as GetKeyDown, so it is true only in frames where
        /// the host adds the key, while in Unity it stays true for as long as the key is held.
        /// </summary>
        public static bool GetKey(string name) => keys.Contains(name);
        public static bool GetMouseButtonDown(int button) => mouseButtons.Contains(button);
        /// <summary>
        /// An axis that is not set gives 0 here, where Unity throws for an axis that is not set up
        /// in its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;
    }

    public static class Time
    {
        /// <summary>
        /// This is a fixed step, where Unity's deltaTime is the measured time of the last frame.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Resources
    {
        // For the host program only, not Unity API: what Load finds under each path.
        public static Dictionary<string, Object> registered = new Dictionary<string, Object>();

        public static Object Load(string path, Type systemTypeInstance)
        {
            return registered.TryGetValue(path, out Object obj) && systemTypeInstance.IsInstanceOfType(obj) ? obj : null;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader here, while Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Texture : Object { }

    public enum RenderTextureFormat { ARGB32 }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { }
    }

    public class Sprite : Object { }

    public class Material : Object
    {
        public Shader shader;
        public Vector2 mainTextureScale = new Vector2(1, 1);
        public Vector2 mainTextureOffset;
        private HashSet<string> keywords = new HashSet<string>();
        private Dictionary<string, object> properties = new Dictionary<string, object>();

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public void SetTexture(string propertyName, Texture value) => properties[propertyName] = value;
        public void SetFloat(string propertyName, float value) => properties[propertyName] = value;
        public void SetInt(string propertyName, int value) => properties[propertyName] = value;
    }

    public class Renderer : Component
    {
        private Material rendererMaterial;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;

        // Each renderer has its own material, as Renderer.material gives in Unity.
        public Material material
        {
            get { return rendererMaterial ?? (rendererMaterial = new Material()); }
            set { rendererMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Light : Behaviour { }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Slider : Behaviour
    {
        public float minValue;
        public float maxValue = 1;
        /// <summary>
        /// This is a plain field that is not clamped between minValue and maxValue, unlike Unity's
        /// Slider.value.
        /// </summary>
        public float value;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public InputButton button;
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }
}
