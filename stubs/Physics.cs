// Stand-in of the Unity engine, not the engine: bodies, boxes, rays, the camera and renderers, with the
// members that the game's scripts and the console host call. There is no physics engine: a collider is
// a box of its object's localScale around its position, and nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;

        internal void Step()
        {
            if (useGravity) velocity.y -= 9.81f * Time.deltaTime;
            transform.position = transform.position + velocity * Time.deltaTime;
        }
    }

    public class Collider : Component
    {
        internal bool Overlaps(Vector3 center, Vector3 size)
        {
            for (int i = 0; i < 3; i++)
                if (Math.Abs(center[i] - transform.position[i]) >= (size[i] + transform.localScale[i]) / 2f) return false;
            return true;
        }

        /// <summary>How far along the ray the box begins; -1 when the ray misses it or starts inside.</summary>
        internal float Enter(Vector3 origin, Vector3 direction)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float low = transform.position[i] - transform.localScale[i] / 2f, high = low + transform.localScale[i];
                if (Math.Abs(direction[i]) < 1e-6f)
                {
                    if (origin[i] < low || origin[i] > high) return -1f;
                    continue;
                }
                float a = (low - origin[i]) / direction[i], b = (high - origin[i]) / direction[i];
                near = Math.Max(near, Math.Min(a, b));
                far = Math.Min(far, Math.Max(a, b));
            }
            return near <= far && near >= 0f ? near : -1f;
        }
    }

    public class Collision
    {
        public GameObject gameObject;
    }

    /// <summary>A mover 1 wide and 2 high, standing with a skin of 0.08 over the ground at y = 0.</summary>
    public class CharacterController : Component
    {
        static readonly Vector3 size = new Vector3(1f, 2f, 1f);
        List<Collider> touching = new List<Collider>();

        /// <summary>
        /// Moves unless the move would overlap another active box, which it then touches: a contact
        /// that begins sends OnCollisionEnter to that object's scripts. A box it already overlaps does
        /// not hold it.
        /// </summary>
        public void Move(Vector3 motion)
        {
            var from = transform.position;
            var to = from + motion;
            to.y = Math.Max(to.y, 1.08f);
            var hits = Engine.Components<Collider>().Where(c => c.gameObject != gameObject && c.Overlaps(to, size) && !c.Overlaps(from, size)).ToList();
            foreach (var c in hits.Except(touching)) c.gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = gameObject });
            touching = hits;
            if (hits.Count == 0) transform.position = to;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public static class Physics
    {
        /// <summary>The nearest active box on the mask's layers within maxDistance.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float nearest = maxDistance;
            var unit = direction * (1f / direction.magnitude);
            foreach (var c in Engine.Components<Collider>().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                float d = c.Enter(origin, unit);
                if (d >= 0f && d <= nearest) { nearest = d; hitInfo.collider = c; }
            }
            return hitInfo.collider != null;
        }
    }

    public struct LayerMask
    {
        /// <summary>The project's named layers, by number.</summary>
        static readonly string[] layers = { "Default", "Enemy", "Walls" };
        int mask;

        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { mask = mask };
        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);
        public static int GetMask(params string[] layerNames) => layerNames.Sum(n => 1 << NameToLayer(n));
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public Material material = new Material();

        /// <summary>True while its position is in front of an active camera and inside its view.</summary>
        public bool isVisible => Engine.Components<Camera>().Any(c => c.Sees(transform.position));
    }

    public class Camera : Component
    {
        public float fieldOfView = 60f;

        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        /// <summary>A perspective projection: pixels from the bottom left, and z the depth in front.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float f = 1f / MathF.Tan(fieldOfView * MathF.PI / 360f);
            return new Vector3((1f + v.x * f * pixelHeight / pixelWidth / v.z) * pixelWidth / 2f,
                (1f + v.y * f / v.z) * pixelHeight / 2f, v.z);
        }

        internal bool Sees(Vector3 position)
        {
            var p = WorldToScreenPoint(position);
            return p.z > 0.3f && p.x >= 0f && p.x <= pixelWidth && p.y >= 0f && p.y <= pixelHeight;
        }
    }
}
