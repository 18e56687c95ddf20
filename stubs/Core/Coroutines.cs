// Stand-in for the Unity engine (not the engine): Coroutine, the yield instructions and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double waitUntil;
        internal int yieldFrame, yieldFixedStep;
        internal bool done;
        internal List<Coroutine> waiters;
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed partial class WaitForFixedUpdate : YieldInstruction { }
    public sealed partial class WaitForEndOfFrame : YieldInstruction { }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                // Real time here is Time.realtime_, which Engine.Step advances by each frame's
                // deltaTime, so the wait follows the stepped frames; Unity's realtimeSinceStartup
                // follows the wall clock.
                if (until < 0) until = Time.realtime_ + waitTime;
                bool wait = Time.realtime_ < until;
                if (!wait) Reset();
                return wait;
            }
        }
        public override void Reset() { until = -1; }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        internal bool isDone_;
        public bool isDone => isDone_;
        public bool allowSceneActivation { get; set; } = true;
        internal void Complete() { isDone_ = true; }
    }
}
