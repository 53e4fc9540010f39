// Stand-in for UnityEngine.Playables.PlayableDirector, PlayableAsset and UnityEngine.Timeline: a director holds its asset,
// time and play state; nothing is evaluated.
using UnityEngine.Playables;

namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject
    {
        public virtual double duration => 0;
    }

    public class PlayableDirector : Behaviour
    {
        public PlayableAsset playableAsset { get; set; }
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public double time { get; set; }
        public double duration => playableAsset != null ? playableAsset.duration : 0;
        [field: System.NonSerialized] public PlayState state { get; private set; }

        /// <summary>
        /// Only the state changes: time never advances here, unlike Unity, where a playing director
        /// moves its time forward each frame.
        /// </summary>
        public void Play() => state = PlayState.Playing;

        public void Stop()
        {
            state = PlayState.Paused;
            time = 0;
        }

        public void Evaluate() { }
        public void RebuildGraph() { }
        public void RebindPlayableGraphOutputs() { }
    }
}

namespace UnityEngine.Timeline
{
    public class TimelineAsset : PlayableAsset
    {
        public class EditorSettings
        {
            public double frameRate { get; set; } = 60.0;
        }

        public EditorSettings editorSettings { get; } = new EditorSettings();
    }

    public class AnimationPlayableAsset : PlayableAsset
    {
        public AnimationClip clip { get; set; }
        public override double duration => clip != null ? clip.length : 0;
    }
}
