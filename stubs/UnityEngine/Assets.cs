// Stand-in for UnityEngine's asset types: ScriptableObject (CreateInstance), Sprite and AudioClip (blank placeholders
// that only carry a name: there is no renderer and no audio device).
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        /// <summary>A new instance with the serializer's defaults; its Awake/OnEnable run, if it has them.</summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)System.Activator.CreateInstance(typeof(T), true);
            Serializer.FillDefaults(so);
            Engine.Send(so, "Awake");
            Engine.Send(so, "OnEnable");
            return so;
        }
    }

    public class Sprite : Object
    {
        public Sprite() { }
        public Sprite(string name) { this.name = name; }
    }

    public sealed class AudioClip : Object
    {
        public AudioClip() { }
        public AudioClip(string name) { this.name = name; }
    }
}
