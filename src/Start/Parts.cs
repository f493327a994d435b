using UnityEngine;

namespace Start
{
    /// <summary>
    /// Small makers of the 3D objects the room and its prefabs are built of, as the editor's
    /// GameObject menu makes them. A part is put under its parent before it gets components, so a
    /// part of a prefab wakes only in its clones.
    /// </summary>
    public static class Parts
    {
        public static GameObject Node(string name, Transform parent, Vector3 position = default)
        {
            var node = new GameObject(name);

            if (parent != null)
            {
                node.transform.SetParent(parent, false);
            }

            node.transform.localPosition = position;
            return node;
        }

        public static T Add<T>(string name, Transform parent, Vector3 position = default) where T : Component
        {
            return Node(name, parent, position).AddComponent<T>();
        }

        /// <summary>
        /// A box collider on its own object; position is the box's centre.
        /// </summary>
        public static BoxCollider Box(string name, Transform parent, Vector3 position, Vector3 size, int layer = 0, bool trigger = false)
        {
            var box = Add<BoxCollider>(name, parent, position);
            box.size = size;
            box.isTrigger = trigger;
            box.gameObject.layer = layer;
            return box;
        }

        public static ParticleSystem Particles(string name, Transform parent, bool loop = true, float duration = 1f)
        {
            var particles = Add<ParticleSystem>(name, parent);
            var main = particles.main;
            main.loop = loop;
            main.duration = duration;
            return particles;
        }

        public static T Renderer<T>(string name, Transform parent, params Material[] materials) where T : Renderer
        {
            var renderer = Add<T>(name, parent);
            renderer.sharedMaterials = materials;
            return renderer;
        }

        public static AudioSource Audio(GameObject owner, string clip)
        {
            var audio = owner.AddComponent<AudioSource>();
            audio.clip = new AudioClip(clip);
            return audio;
        }
    }
}
