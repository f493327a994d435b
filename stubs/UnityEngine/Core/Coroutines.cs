// Stand-in for Unity's coroutine types and AsyncOperation (UnityEngine), for the game's code only.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double at;
        internal long last;
        internal bool done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // Runs as a nested enumerator: the coroutine goes on as soon as the predicate is true.
    public sealed class WaitUntil : IEnumerator
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public object Current => null;
        public bool MoveNext() => !_predicate();
        public void Reset() { }
    }

    // A scene load: progress goes 0.3, 0.6 over two frames and the load happens at the end of the third.
    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        internal string scene;
        internal int frames;
    }
}
