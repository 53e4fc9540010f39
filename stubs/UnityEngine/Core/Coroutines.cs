// Stand-in for the Unity engine (YieldInstruction, Coroutine, WaitForSeconds, WaitForSecondsRealtime, WaitForEndOfFrame,
// WaitForFixedUpdate, CustomYieldInstruction, AsyncOperation, AssetBundle and its requests): what a coroutine can wait
// on; the frame loop (PlayerLoopRunner) resumes them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal double m_ResumeAt;
        internal int m_Frame;
        internal bool m_Done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private double m_WaitUntil = -1;
        private readonly float m_WaitTime;
        public WaitForSecondsRealtime(float time) { m_WaitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0) m_WaitUntil = Time.realtimeSinceStartupAsDouble + m_WaitTime;
                bool wait = Time.realtimeSinceStartupAsDouble < m_WaitUntil;
                if (!wait) m_WaitUntil = -1;
                return wait;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> m_Completed;
        internal Action m_OnComplete;
        public bool isDone { get; private set; }
        /// <summary>
        /// Progress jumps from 0 straight to 1 when the operation completes, unlike Unity, which
        /// reports fractions in between while loading.
        /// </summary>
        public float progress => isDone ? 1f : 0f;

        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else m_Completed += value; }
            remove => m_Completed -= value;
        }

        internal AsyncOperation(Action onComplete)
        {
            m_OnComplete = onComplete;
            PlayerLoopRunner.QueueOperation(this);
        }

        internal bool TryComplete()
        {
            if (isDone) return true;
            m_OnComplete?.Invoke();
            isDone = true;
            var c = m_Completed; m_Completed = null;
            try { c?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
            return true;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle) : base(null) { assetBundle = bundle; }
        public AssetBundle assetBundle { get; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object[] assets) : base(null) { allAssets = assets; }
        public Object[] allAssets { get; }
    }

    // Asset bundles are Unity's own archive format, which the stand-in cannot read: opening one logs an error and returns null.
    public class AssetBundle : Object
    {
        private AssetBundle() { }
        public bool isStreamedSceneAssetBundle => false;

        public static AssetBundle LoadFromFile(string path)
        {
            Debug.LogError(File.Exists(path) ? $"Unable to read the asset bundle '{path}' (Unity archives are not readable by the stand-in)" : $"Unable to open archive file: {path}");
            return null;
        }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => new AssetBundleCreateRequest(LoadFromFile(path));
        /// <summary>
        /// Always an empty array in this stub, unlike Unity, which returns every asset the bundle
        /// holds.
        /// </summary>
        public Object[] LoadAllAssets() => new Object[0];
        public AssetBundleRequest LoadAllAssetsAsync() => new AssetBundleRequest(LoadAllAssets());
    }
}
