// Stand-in for Unity's SceneManager and Scene (UnityEngine.SceneManagement), for the game's code only.
// Scenes are built by the builders registered with Stubs.Engine.RegisterScene. LoadScene takes effect at
// the end of the current frame, or of the next one when called outside a frame (the start, typed commands).
using System;
using System.Collections.Generic;
using Stubs;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        internal readonly int handle;
        public string name { get; }
        internal Scene(int handle, string name) { this.handle = handle; this.name = name; }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        static readonly List<AsyncOperation> _loads = new List<AsyncOperation>();
        static readonly List<AsyncOperation> _pending = new List<AsyncOperation>();
        static bool _busy;
        static int _handles = 1;

        public static void LoadScene(string sceneName)
        {
            _pending.Add(new AsyncOperation { scene = sceneName });
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation { scene = sceneName };
            _loads.Add(op);
            return op;
        }

        internal static void EndOfFrame()
        {
            foreach (AsyncOperation op in _loads.ToArray())
            {
                if (++op.frames < 3) { op.progress = 0.3f * op.frames; continue; }
                _loads.Remove(op);
                _pending.Add(op);
            }
            Process();
        }

        static void Process()
        {
            if (_busy) return;
            _busy = true;
            try
            {
                while (_pending.Count > 0)
                {
                    AsyncOperation op = _pending[0];
                    _pending.RemoveAt(0);
                    Load(op.scene);
                    op.progress = 1;
                    op.isDone = true;
                }
            }
            finally { _busy = false; }
        }

        // Single mode: every object not kept by DontDestroyOnLoad goes (OnDisable/OnDestroy), then the builder runs.
        static void Load(string name)
        {
            if (!Engine.scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (GameObject g in Engine.objects.ToArray())
                if (g.transform.parent == null && g._scene.handle != Engine.ddol.handle) Engine.DestroyNow(g);
            var scene = new Scene(++_handles, name);
            Engine.active = scene;
            Engine.Build(build);
            Engine.Hook(sceneLoaded, scene, LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            sceneLoaded = null;
            _loads.Clear();
            _pending.Clear();
            _busy = false;
            Engine.active = new Scene(++_handles, "");
        }
    }
}
