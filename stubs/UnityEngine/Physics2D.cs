// Stand-in for the engine's 2D physics: Rigidbody2D (mass, linear drag, velocity, forces; no gravity) moved in the
// fixed step, CircleCollider2D overlaps sending OnTriggerEnter2D to both sides when they begin. A stand-in.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    public class Rigidbody2D : Component
    {
        public float mass = 1f;
        public float drag;
        public Vector2 velocity;
        internal Vector2 force;

        // The body lies where its Transform is.
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Force)
            {
                this.force += force;
            }
            else
            {
                velocity += force / mass;
            }
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        public bool isTrigger;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    internal static class Physics2DWorld
    {
        // Pairs of collider ids overlapping after the last step.
        static HashSet<(int, int)> contacts = new HashSet<(int, int)>();

        // velocity += F/m*dt, then drag: v *= 1/(1+drag*dt), then position += v*dt; then new overlaps are reported.
        internal static void Step(float dt)
        {
            var circles = new List<(CircleCollider2D c, Rigidbody2D body, Vector2 centre, float radius)>();
            foreach (Component comp in Component.all.ToArray())
            {
                if (comp.destroyed || !comp.go.activeInHierarchy)
                {
                    continue;
                }
                if (comp is Rigidbody2D rb)
                {
                    Vector2 v = (rb.velocity + rb.force * (dt / rb.mass)) * (1f / (1f + rb.drag * dt));
                    rb.force = Vector2.zero;
                    rb.velocity = v;
                    rb.position += v * dt;
                }
            }
            foreach (Component comp in Component.all.ToArray())
            {
                if (comp is CircleCollider2D cc && !cc.destroyed && cc.enabledSelf && cc.go.activeInHierarchy)
                {
                    Transform t = cc.transform;
                    Vector3 s = t.LossyScale;
                    circles.Add((cc, cc.go.GetComponentInParent<Rigidbody2D>(), t.TransformPoint(cc.offset),
                                 cc.radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y))));
                }
            }

            var now = new HashSet<(int, int)>();
            var begun = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < circles.Count; i++)
            {
                for (int j = i + 1; j < circles.Count; j++)
                {
                    var a = circles[i];
                    var b = circles[j];
                    // isTrigger is not read: any overlapping pair with a body on at least one side
                    // counts as a trigger contact and nothing is pushed apart. Unity reports
                    // OnTriggerEnter2D only when one of the two colliders is a trigger and makes
                    // other pairs collide.
                    if ((a.body == null && b.body == null) || ReferenceEquals(a.body, b.body))
                    {
                        continue;
                    }
                    float reach = a.radius + b.radius;
                    if ((a.centre - b.centre).sqrMagnitude > reach * reach)
                    {
                        continue;
                    }
                    var key = (Math.Min(a.c.id, b.c.id), Math.Max(a.c.id, b.c.id));
                    now.Add(key);
                    if (!contacts.Contains(key))
                    {
                        begun.Add((a.c, b.c));
                    }
                }
            }
            contacts = now;
            foreach (var (a, b) in begun)
            {
                SendTrigger(a, b);
                SendTrigger(b, a);
            }
        }

        // To the scripts on the collider's object and on its body's object, disabled ones too, as in the engine.
        static void SendTrigger(Collider2D self, Collider2D other)
        {
            if (self.destroyed)
            {
                return;
            }
            Rigidbody2D body = self.go.GetComponentInParent<Rigidbody2D>();
            Send(self.go, other);
            if (body != null && body.go != self.go)
            {
                Send(body.go, other);
            }
        }

        static void Send(GameObject go, Collider2D other)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour && !c.destroyed && c.messages.onTriggerEnter2D != null)
                {
                    c.messages.onTriggerEnter2D.Call(c, other);
                }
            }
        }

        internal static void Reset() => contacts.Clear();
    }
}
