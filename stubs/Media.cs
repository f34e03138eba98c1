// Stand-in for the rest of Unity the scripts touch: Animator, audio (no device: playing prints the
// clip's name), ParticleSystem, SpriteRenderer, TextMesh, Gizmos, Playables (Timeline),
// UnityEngine.UI's Button, TextMesh Pro's TMP_Text and SceneManager.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public void SetBool(string name, bool value)
        {
        }

        public void SetTrigger(string name)
        {
        }
    }

    public class AudioClip : Object
    {
        private readonly float m_length;

        /// <summary>Host: a clip of that name and length in seconds.</summary>
        public AudioClip(string name, float length)
        {
            this.name = name;
            m_length = length;
        }

        public float length => m_length;
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) => Debug.Write($"Sound: {clip.name}");

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            go.AddComponent<AudioSource>().PlayOneShot(clip);
            Object.Destroy(go, clip.length);
        }
    }

    public class ParticleSystem : Component
    {
        public float startSize = 1f;

        /// <summary>Host: how many times Play was called.</summary>
        public int PlayCount { get; private set; }

        public void Play() => PlayCount++;
    }

    public class SpriteRenderer : Behaviour
    {
        public Color color = Color.white;
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public static class Gizmos
    {
        /// <summary>Host: the lines drawn, each from and to.</summary>
        public static readonly List<(Vector3 from, Vector3 to)> Lines = new List<(Vector3, Vector3)>();

        public static Color color { set { } }

        public static void DrawLine(Vector3 from, Vector3 to) => Lines.Add((from, to));

        /// <summary>Host: the lines of the object's OnDrawGizmosSelected, as when it is selected in the editor.</summary>
        public static List<(Vector3 from, Vector3 to)> DrawSelected(GameObject go)
        {
            Lines.Clear();
            foreach (var mb in go.GetComponents<MonoBehaviour>()) StandIn.Send(mb, "OnDrawGizmosSelected");
            return new List<(Vector3, Vector3)>(Lines);
        }
    }
}

namespace UnityEngine.Playables
{
    public class PlayableAsset : Object
    {
        /// <summary>Host: the length in seconds.</summary>
        public double duration;
    }

    public class PlayableDirector : Behaviour
    {
        public bool playOnAwake = true;
        public PlayableAsset playableAsset;
        public double time;

        public bool Playing { get; private set; }

        public void Play() => Playing = true;
        public void Pause() => Playing = false;

        internal void Advance(float deltaTime)
        {
            if (Playing) time += deltaTime;
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Button : MonoBehaviour
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public bool interactable = true;
        public ButtonClickedEvent onClick;

        /// <summary>Host: a click, which a button takes only while it is active and interactable.</summary>
        public bool Click()
        {
            if (!interactable || !isActiveAndEnabled) return false;
            onClick.Invoke();
            return true;
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text = "";
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Destroys the scene and builds it again with the builder the host registered under that name.</summary>
        public static void LoadScene(string sceneName) => StandIn.LoadScene(sceneName);
    }
}
