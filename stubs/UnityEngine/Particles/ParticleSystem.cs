// Stand-in for the Unity engine (ParticleSystem, ParticleSystemRenderer): a particle system holds its play state and
// settings; it spawns no particles, so nothing stays alive once emission stops.
namespace UnityEngine
{
    /// <summary>
    /// Emit(count) has an empty body here, whereas Unity spawns that many particles at once.
    /// </summary>
    public enum ParticleSystemStopBehavior { StopEmitting = 1 }

    public sealed class ParticleSystem : Component
    {
        public struct MainModule
        {
            private readonly ParticleSystem m_system;
            internal MainModule(ParticleSystem system) => m_system = system;
            public float simulationSpeed { get => m_system.m_simulationSpeed; set => m_system.m_simulationSpeed = value; }
        }

        private float m_simulationSpeed = 1f;
        public MainModule main => new MainModule(this);
        public bool isPlaying { get; private set; }
        public bool isEmitting { get; private set; }
        public float time { get; set; }

        public void Play(bool withChildren = true)
        {
            isPlaying = isEmitting = true;
            if (withChildren) foreach (var child in Children()) if (child != this) child.Play(false);
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            isPlaying = isEmitting = false;
            time = 0f;
            if (withChildren) foreach (var child in Children()) if (child != this) child.Stop(false, stopBehavior);
        }

        public void Emit(int count) { }
        public bool IsAlive(bool withChildren)
        {
            if (isEmitting) return true;
            if (withChildren) foreach (var child in Children()) if (child != this && child.isEmitting) return true;
            return false;
        }

        private ParticleSystem[] Children() => GetComponentsInChildren<ParticleSystem>();
    }

    public sealed class ParticleSystemRenderer : Renderer { }
}
