// Plain stand-in for Unity's engine, not Unity itself: scene objects, components, the player loop
// and coroutines, with only the members that src/ and example/ call. No rendering, no physics
// engine: bodies just move, and the host makes objects collide.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Takes effect at the end of the step; a destroyed object's coroutines stop.
        public static void Destroy(Object obj) => Engine.pending.Add(obj);

        public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).kept = true;

        /// <summary>
        /// The rotation argument is ignored in this stub, whereas Unity applies it to the copy;
        /// here the whole copied tree is only shifted so that its root lands at position.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = original.Copy();
            foreach (GameObject g in copy.Tree())
            {
                g.transform.position += position - original.transform.position;
            }
            return copy;
        }

        public static T[] FindObjectsOfType<T>() => Engine.scene.SelectMany(g => g.components.OfType<T>()).ToArray();

        internal Object Clone() => (Object)MemberwiseClone();
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        internal bool kept;
        internal List<Component> components = new List<Component>();
        // Stand-in only: the children, in order, that Unity keeps in the Transform hierarchy.
        public List<GameObject> children = new List<GameObject>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.scene.Add(this);
            AddComponent(typeof(Transform));
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        public Transform transform => GetComponent<Transform>();

        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => Tree().SelectMany(g => g.components.OfType<T>()).ToArray();

        public static GameObject Find(string name) => Engine.scene.FirstOrDefault(g => g.name == name);

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws for a tag
        /// missing from the tag list.
        /// </summary>
        public static GameObject FindWithTag(string tag) => Engine.scene.FirstOrDefault(g => g.tag == tag);

        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.scene.Where(g => g.tag == tag).ToArray();

        // Stand-in only: takes this object and its children out of the scene to serve as a prefab.
        public GameObject AsPrefab()
        {
            Engine.scene.RemoveAll(Tree().Contains);
            return this;
        }

        internal IEnumerable<GameObject> Tree() => children.SelectMany(c => c.Tree()).Prepend(this);

        internal GameObject Copy()
        {
            var copy = (GameObject)Clone();
            Engine.scene.Add(copy);
            copy.components = components.Select(c => c.CopyTo(copy)).ToList();
            copy.children = children.Select(c => c.Copy()).ToList();
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        internal Component CopyTo(GameObject owner)
        {
            var c = (Component)Clone();
            c.gameObject = owner;
            return c;
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Vector3 localEulerAngles;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine) => Engine.Advance(this, routine);

        // Unity's messages (Start, FixedUpdate, OnCollisionEnter2D) are called by name, public or
        // private; an exception is logged and the loop goes on, as in Unity.
        internal void Send(string message, params object[] args)
        {
            try
            {
                GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }
    }

    public class Rigidbody2D : Component
    {
        public float mass = 1;
        public Vector2 velocity;
        Vector2 force;

        public Vector2 position => transform.position;

        public void AddForce(Vector2 f) => force += f;

        /// <summary>
        /// No gravity is applied here, unlike Unity's Rigidbody2D, whose default gravity scale of 1
        /// pulls bodies down; velocity changes only through AddForce or direct setting.
        /// </summary>
        internal void Move()
        {
            velocity += force / mass * Engine.dt;
            force = new Vector2(0, 0);
            transform.position += (Vector3)(velocity * Engine.dt);
        }
    }

    public class Collision2D
    {
        public GameObject gameObject;
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>
    /// Stand-in only: the player loop that the host runs, in fixed steps of dt, in real time.
    /// </summary>
    public static class Engine
    {
        public const float dt = 0.02f;
        internal static double time;
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Object> pending = new List<Object>();
        static readonly List<(MonoBehaviour owner, IEnumerator routine, double at)> routines = new List<(MonoBehaviour, IEnumerator, double)>();

        /// <summary>Runs the loop for the given seconds of real time, one step at least.</summary>
        public static void Run(float seconds)
        {
            var clock = Stopwatch.StartNew();
            for (int i = 1; i == 1 || i * dt <= seconds + dt / 2; i++)
            {
                Step();
                Thread.Sleep(Math.Max(0, (int)(i * dt * 1000 - clock.ElapsedMilliseconds)));
            }
        }

        /// <summary>The host's collision: both objects' behaviours get OnCollisionEnter2D naming the other.</summary>
        public static void Collide(GameObject a, GameObject b)
        {
            foreach (var (self, other) in new[] { (a, b), (b, a) })
            {
                foreach (MonoBehaviour m in self.components.OfType<MonoBehaviour>().ToList())
                {
                    m.Send("OnCollisionEnter2D", new Collision2D { gameObject = other });
                }
            }
        }

        /// <summary>
        /// Disabled behaviours are included, so Start and FixedUpdate reach them in this stub,
        /// whereas Unity calls these only on enabled scripts.
        /// </summary>
        static List<MonoBehaviour> Behaviours() => scene.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        static void Step()
        {
            List<MonoBehaviour> fresh;
            while ((fresh = Behaviours().FindAll(b => !b.started)).Count > 0)
            {
                foreach (MonoBehaviour b in fresh)
                {
                    b.started = true;
                    b.Send("Start");
                }
            }
            Behaviours().ForEach(b => b.Send("FixedUpdate"));
            scene.SelectMany(g => g.components.OfType<Rigidbody2D>()).ToList().ForEach(rb => rb.Move());
            time += dt;
            var due = routines.Where(r => r.at <= time + 1e-6).ToList();
            routines.RemoveAll(due.Contains);
            foreach (var r in due.Where(r => Behaviours().Contains(r.owner)))
            {
                Advance(r.owner, r.routine);
            }
            foreach (Object o in pending)
            {
                if (o is Component c)
                {
                    c.gameObject.components.Remove(c);
                }
                else
                {
                    scene.RemoveAll(((GameObject)o).Tree().Contains);
                }
            }
            pending.Clear();
        }

        internal static void Advance(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                routines.Add((owner, routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
            }
        }
    }
}
