// Stand-in for UnityEngine.Video: a VideoPlayer holds its clip or url and its state (prepared, playing, time); no frame is decoded.
namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public double length { get; internal set; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public VideoClip clip { get; set; }
        public bool isLooping { get; set; }
        public RenderTexture targetTexture { get; set; }
        [field: System.NonSerialized] public double time { get; set; }
        [field: System.NonSerialized] public bool isPrepared { get; private set; }
        [field: System.NonSerialized] public bool isPlaying { get; private set; }

        public void Prepare() => isPrepared = true;
        public void Play() => isPrepared = isPlaying = true;

        public void Stop()
        {
            isPlaying = isPrepared = false;
            time = 0;
        }
    }
}
