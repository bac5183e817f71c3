// Stand-in for Unity's NavMeshAgent, audio, particles, renderers, camera and input. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class NavMeshAgent : Behaviour
    {
        Vector3 target;
        bool hasPath;
        bool stopped;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 360;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public bool updateRotation { get; set; } = true;

        public Vector3 destination { get { return target; } set { SetDestination(value); } }

        public float remainingDistance
        {
            get
            {
                if (!hasPath)
                {
                    return 0;
                }
                Vector3 d = target - transform.position;
                d.y = 0;
                return d.magnitude;
            }
        }

        /// <summary>
        /// Always reports success and never plans a path around obstacles, unlike Unity, whose
        /// SetDestination returns false when the destination cannot be requested.
        /// </summary>
        public bool SetDestination(Vector3 target)
        {
            this.target = Physics.OnGround(target, radius);
            hasPath = true;
            return true;
        }

        public void Stop() { stopped = true; }
        public void Resume() { stopped = false; }

        // walks straight to the destination, turning toward it
        internal void Move()
        {
            if (!enabled || stopped || !hasPath)
            {
                return;
            }
            Vector3 d = target - transform.position;
            d.y = 0;
            if (d.magnitude <= stoppingDistance || d.magnitude < 1e-4f)
            {
                return;
            }
            // it arrives just inside the stopping distance, so that remainingDistance <= stoppingDistance holds there
            float step = Math.Min(speed * Time.deltaTime, d.magnitude - stoppingDistance + 1e-3f);
            transform.position += d.normalized * step;
            if (updateRotation)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(d), angularSpeed * Time.deltaTime);
            }
        }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
        public float length { get; set; } = 1;
    }

    public class AudioSource : Behaviour
    {
        float stopAt = -1;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get { return stopAt >= 0 && (loop || Time.time < stopAt); } }

        // notifies the host of each sound (for the match's log)
        public static Action<AudioSource, AudioClip> played;

        public void Play()
        {
            stopAt = Time.time + (clip != null ? clip.length : 0);
            if (played != null)
            {
                played(this, clip);
            }
        }

        public void Stop() { stopAt = -1; }
    }

    // particles move in the system's local space along its forward at startSpeed (and fall by gravityModifier),
    // one burst per play
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float lifetime { get; set; }
        }

        // the collision module: with both flags on, a particle that reaches the ground or a solid collider ends
        // there and sends OnParticleCollision(the collider's GameObject) to the system's GameObject scripts
        public struct CollisionModule
        {
            readonly ParticleSystem system;
            internal CollisionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get { return system.collides; } set { system.collides = value; } }
            public bool sendCollisionMessages { get { return system.sendsCollisions; } set { system.sendsCollisions = value; } }
        }

        float startedAt = -1;
        bool stopped = true;
        bool emitted;
        bool collides;
        bool sendsCollisions;
        readonly List<Particle> alive = new List<Particle>();

        public float duration { get; set; } = 1;
        public bool loop { get; set; }
        public float startDelay { get; set; }
        public float startLifetime { get; set; } = 1;
        public float startSize { get; set; } = 1;
        public float startSpeed { get; set; } = 5;
        public int burst { get; set; } = 1;
        public bool playOnAwake { get; set; }
        public float gravityModifier { get; set; }
        public CollisionModule collision { get { return new CollisionModule(this); } }

        public bool isPlaying { get { return !stopped && (loop || Time.time < startedAt + startDelay + duration + startLifetime); } }
        public bool isStopped { get { return !isPlaying && alive.Count == 0; } }
        public int particleCount { get { return alive.Count; } }

        void Awake()
        {
            if (playOnAwake)
            {
                Play();
            }
        }

        internal void Activate(bool active)
        {
            if (!active)
            {
                Stop();
                Clear();
            }
            else if (playOnAwake)
            {
                Play();
            }
        }

        public void Play() { Play(true); }

        /// <summary>
        /// The withChildren argument is ignored, so child particle systems are not started, unlike
        /// Unity, which plays them as well when it is true.
        /// </summary>
        public void Play(bool withChildren)
        {
            startedAt = Time.time;
            stopped = false;
            emitted = false;
        }

        public void Stop() { Stop(true); }
        /// <summary>
        /// withChildren is ignored here too, so child systems keep emitting, unlike Unity, which
        /// stops them when it is true.
        /// </summary>
        public void Stop(bool withChildren) { stopped = true; }
        public void Clear() { Clear(true); }
        /// <summary>
        /// Only this system's particles are removed whatever withChildren says, unlike Unity, which
        /// also clears child systems when it is true.
        /// </summary>
        public void Clear(bool withChildren) { alive.Clear(); }

        // one frame: the burst once the delay is over, then the particles move and age
        internal void Advance(float dt)
        {
            if (!stopped && !emitted && Time.time >= startedAt + startDelay)
            {
                emitted = true;
                for (int i = 0; i < burst; ++i)
                {
                    alive.Add(new Particle { position = Vector3.zero, velocity = Vector3.forward * startSpeed, lifetime = startLifetime });
                }
            }
            for (int i = alive.Count - 1; i >= 0; --i)
            {
                Particle p = alive[i];
                p.velocity += Physics.gravity * gravityModifier * dt;
                p.position += p.velocity * dt;
                p.lifetime -= dt;
                Collider hit = collides && sendsCollisions ? Physics.SolidAt(transform.TransformPoint(p.position)) : null;
                if (p.lifetime <= 0 || hit != null)
                {
                    alive.RemoveAt(i);
                    if (hit != null)
                    {
                        Engine.Send(gameObject, "OnParticleCollision", hit.gameObject);
                    }
                }
                else
                {
                    alive[i] = p;
                }
            }
            if (loop && !stopped && alive.Count == 0 && Time.time >= startedAt + startDelay + duration)
            {
                Play();
            }
        }

        public int GetParticles(Particle[] buffer)
        {
            int n = Math.Min(buffer.Length, alive.Count);
            alive.CopyTo(0, buffer, 0, n);
            return n;
        }

        public void SetParticles(Particle[] buffer, int size)
        {
            alive.Clear();
            alive.AddRange(buffer.Take(size));
        }
    }

    public class Material : Object
    {
        public Material(string name) { this.name = name; }
        public Material(Material source) { name = source.name; color = source.color; }
        public Color color { get; set; } = Color.white;
        public void Lerp(Material start, Material end, float t) { color = Color.Lerp(start.color, end.color, t); }
    }

    public class Renderer : Component
    {
        Material shared = new Material("Default");
        // the renderer's own copy, made at the first use of `material` (it never changes a shared material)
        [NonSerialized] Material instance;
        public bool enabled { get; set; } = true;
        public Material material { get { if (instance != shared) { instance = shared = new Material(shared); } return shared; } set { shared = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        // the camera looks straight down onto the ground: screen point (x, y) is ground point (x, 0, y)
        public static Camera main { get { return Object.FindObjectOfType<Camera>(); } }
        public float height { get; set; } = 50;
        public Ray ScreenPointToRay(Vector3 position) { return new Ray(new Vector3(position.x, height, position.y), Vector3.down); }
    }

    public static class Input
    {
        static bool held, down, up;

        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Only button 0 is ever reported, so the right and middle buttons always read as up,
        /// unlike Unity, which reports each button.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && held; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }

        // what the host feeds: the pointer at a screen point, pressed or not
        public static void Press(Vector3 screenPoint)
        {
            mousePosition = screenPoint;
            down = !held;
            held = true;
        }

        public static void Move(Vector3 screenPoint) { mousePosition = screenPoint; }

        public static void Release(Vector3 screenPoint)
        {
            mousePosition = screenPoint;
            up = held;
            held = false;
        }

        internal static void EndFrame() { down = up = false; }
        internal static void Reset() { held = down = up = false; mousePosition = Vector3.zero; }
    }
}
