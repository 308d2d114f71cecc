// Plain stand-in for Unity's particle systems: a playing system emits rateOverTime particles a second along its
// forward; each particle raycasts its step against colliders outside its own root and reports what it hits.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public sealed class ParticleSystem : Component
    {
        /// <summary>Speed (units a second) and lifetime (seconds) of every particle.</summary>
        public const float ParticleSpeed = 50f, ParticleLifetime = 1f;

        [SerializeField] private float m_RateOverTime;
        [SerializeField] private bool m_PlayOnAwake = true;
        private bool? _playing;
        private float _toEmit;
        private readonly List<(Vector3 position, Vector3 direction, float age)> _particles = new List<(Vector3, Vector3, float)>();
        internal readonly Dictionary<GameObject, List<ParticleCollisionEvent>> collisions = new Dictionary<GameObject, List<ParticleCollisionEvent>>();

        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public bool isPlaying => _playing ?? m_PlayOnAwake;
        public EmissionModule emission => new EmissionModule(this);

        public void Play() => _playing = true;
        public void Stop(bool withChildren = true) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            _playing = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) _particles.Clear();
            if (withChildren)
                foreach (var child in gameObject.GetComponentsInChildren<ParticleSystem>())
                    if (child != this) child.Stop(false, stopBehavior);
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _system;
            internal EmissionModule(ParticleSystem system) { _system = system; }
            public MinMaxCurve rateOverTime
            {
                get => _system.m_RateOverTime;
                // Only the constant is kept, unlike Unity's MinMaxCurve, which can also hold
                // curves and random ranges.
                set => _system.m_RateOverTime = value.constant;
            }
        }

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        internal static void StepAll()
        {
            foreach (var ps in FindObjectsOfType<ParticleSystem>())
                if (!ps.isDestroyed) ps.Step();
        }

        private void Step()
        {
            collisions.Clear();
            float dt = Engine.FrameTime;
            if (isPlaying)
            {
                _toEmit += m_RateOverTime * dt;
                // Every particle starts at the object's position heading along its forward, with
                // none of the spread that Unity's shape module gives.
                for (; _toEmit >= 1; _toEmit--) _particles.Add((transform.position, transform.forward, 0));
            }
            var root = Physics.Root(this);
            var hitObjects = new List<GameObject>();
            for (int i = _particles.Count - 1; i >= 0; i--)
            {
                var (position, direction, age) = _particles[i];
                float step = ParticleSpeed * dt;
                if (Physics.Cast(position, direction, out var hit, step, c => !c.isTrigger && Physics.Root(c) != root))
                {
                    _particles.RemoveAt(i);
                    var other = hit.transform.gameObject;
                    if (!collisions.ContainsKey(other)) { collisions[other] = new List<ParticleCollisionEvent>(); hitObjects.Add(other); }
                    collisions[other].Add(new ParticleCollisionEvent { intersection = hit.point, normal = hit.normal });
                }
                else if (age + dt >= ParticleLifetime) _particles.RemoveAt(i);
                else _particles[i] = (position + direction * step, direction, age + dt);
            }
            // Sent only to the system's own object, while Unity also sends OnParticleCollision to
            // the object that was hit.
            foreach (var other in hitObjects) Engine.SendToObject(gameObject, "OnParticleCollision", other);
        }
    }

    public static class ParticlePhysicsExtensions
    {
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            if (ps.collisions.TryGetValue(go, out var events)) collisionEvents.AddRange(events);
            return collisionEvents.Count;
        }
    }
}
