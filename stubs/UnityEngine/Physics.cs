// Stand-in for the Unity engine (UnityEngine): meshes, cameras, rays, colliders and the rigidbody step.
// Not Unity's code; written from what the game's scripts call. Hits, normals and rays are computed for real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private Vector3[] normalArray = new Vector3[0];
        internal int[] triangleArray = new int[0];
        internal int version;

        public Vector3[] vertices { get { return (Vector3[])vertexArray.Clone(); } set { vertexArray = (Vector3[])value.Clone(); version++; } }
        public int[] triangles { get { return (int[])triangleArray.Clone(); } set { triangleArray = (int[])value.Clone(); version++; } }
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector3[] normals { get { return (Vector3[])normalArray.Clone(); } set { normalArray = (Vector3[])value.Clone(); } }
        internal Vector3[] vertexData => vertexArray;

        // Each vertex gets the normalised sum of the face normals of the triangles it belongs to.
        public void RecalculateNormals()
        {
            Vector3[] sums = new Vector3[vertexArray.Length];
            for (int i = 0; i + 2 < triangleArray.Length; i += 3)
            {
                int a = triangleArray[i], b = triangleArray[i + 1], c = triangleArray[i + 2];
                Vector3 face = Vector3.Cross(vertexArray[b] - vertexArray[a], vertexArray[c] - vertexArray[a]);
                sums[a] += face; sums[b] += face; sums[c] += face;
            }
            for (int i = 0; i < sums.Length; i++) sums[i] = sums[i].normalized;
            normalArray = sums;
        }

        public void SetNormals(List<Vector3> inNormals) => normalArray = inNormals.ToArray();
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float orthographicSize = 5;
        public RenderTexture targetTexture;

        public static Camera main
        {
            get
            {
                foreach (Camera camera in Host.cameras)
                {
                    if (camera && camera.enabled && camera.gameObject.activeInHierarchy && camera.gameObject.tag == "MainCamera") return camera;
                }
                return null;
            }
        }

        // A perspective projection over Screen.width x Screen.height, origin at the bottom left.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = (2f * pos.x / Screen.width - 1f) * tan * Screen.width / Screen.height;
            float y = (2f * pos.y / Screen.height - 1f) * tan;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public abstract class Collider : Behaviour
    {
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!enabled || !Intersect(ray, maxDistance, out float distance, out Vector3 normal)) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(distance), normal = normal, distance = distance, collider = this };
            return true;
        }

        internal abstract bool Intersect(Ray ray, float maxDistance, out float distance, out Vector3 normal);

        // Slab test of a ray against an axis-aligned box; false when the box is behind or too far.
        internal static bool IntersectBox(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, float maxDistance, out float near, out int axis)
        {
            near = 0f; axis = -1;
            float far = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                float o = i == 0 ? origin.x : i == 1 ? origin.y : origin.z;
                float d = i == 0 ? direction.x : i == 1 ? direction.y : direction.z;
                float lo = i == 0 ? min.x : i == 1 ? min.y : min.z;
                float hi = i == 0 ? max.x : i == 1 ? max.y : max.z;
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2) { float swap = t1; t1 = t2; t2 = swap; }
                if (t1 > near) { near = t1; axis = i; }
                if (t2 < far) far = t2;
                if (near > far) return false;
            }
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override bool Intersect(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            Quaternion inverse = Quaternion.Inverse(transform.rotation);
            Vector3 origin = inverse * (ray.origin - transform.position) - center;
            Vector3 direction = inverse * ray.direction;
            normal = Vector3.zero;
            // A ray that starts inside the box does not hit it.
            if (!IntersectBox(origin, direction, size * -0.5f, size * 0.5f, maxDistance, out distance, out int axis) || axis < 0) return false;
            // This stub takes the normal from the slab axis that entered last, so a ray that hits
            // exactly on an edge or corner reports one face normal.
            Vector3 local = axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;
            float along = axis == 0 ? direction.x : axis == 1 ? direction.y : direction.z;
            normal = transform.rotation * (along > 0 ? -local : local);
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        private Vector3[] placed;
        private Vector3 placedMin, placedMax, placedPosition;
        private Quaternion placedRotation;
        private Mesh placedMesh;
        private int placedVersion = -1;

        // The mesh's triangles placed by the transform (position and rotation), both sides hit.
        internal override bool Intersect(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f; normal = Vector3.zero;
            if (sharedMesh == null) return false;
            Place();
            if (!IntersectBox(ray.origin, ray.direction, placedMin, placedMax, maxDistance, out _, out _)) return false;
            int[] tris = sharedMesh.triangleArray;
            bool found = false;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = placed[tris[i]], b = placed[tris[i + 1]], c = placed[tris[i + 2]];
                Vector3 ab = b - a, ac = c - a;
                Vector3 p = Vector3.Cross(ray.direction, ac);
                float det = Vector3.Dot(ab, p);
                if (Mathf.Abs(det) < 1e-9f) continue;
                Vector3 s = ray.origin - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0f || u > 1f) continue;
                Vector3 q = Vector3.Cross(s, ab);
                float v = Vector3.Dot(ray.direction, q) / det;
                if (v < 0f || u + v > 1f) continue;
                float t = Vector3.Dot(ac, q) / det;
                if (t < -1e-4f || t > maxDistance || (found && t >= distance)) continue;
                found = true;
                distance = Mathf.Max(t, 0f);
                // This gives the winding normal even when the ray hits the back face, so it may
                // point away from the ray.
                normal = Vector3.Cross(ab, ac).normalized;
            }
            return found;
        }

        private void Place()
        {
            Vector3 position = transform.position;
            Quaternion rotation = transform.rotation;
            if (placedMesh == sharedMesh && placedVersion == sharedMesh.version && placedPosition == position && placedRotation.Equals(rotation)) return;
            Vector3[] local = sharedMesh.vertexData;
            placed = new Vector3[local.Length];
            placedMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            placedMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            for (int i = 0; i < local.Length; i++)
            {
                Vector3 p = rotation * local[i] + position;
                placed[i] = p;
                placedMin = new Vector3(Mathf.Min(placedMin.x, p.x), Mathf.Min(placedMin.y, p.y), Mathf.Min(placedMin.z, p.z));
                placedMax = new Vector3(Mathf.Max(placedMax.x, p.x), Mathf.Max(placedMax.y, p.y), Mathf.Max(placedMax.z, p.z));
            }
            placedMesh = sharedMesh; placedVersion = sharedMesh.version; placedPosition = position; placedRotation = rotation;
        }
    }

    public struct LayerMask
    {
        /// <summary>
        /// Unity also resolves layer names that are defined in the project settings; this stub
        /// knows only these built-in names, so any other name adds nothing to the mask.
        /// </summary>
        private static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = Array.IndexOf(builtIn, layerName);
                if (layer >= 0 && layerName != "") mask |= 1 << layer;
            }
            return mask;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray, out hitInfo, maxDistance, layerMask, null);
        }

        // The nearest hit among enabled colliders of active objects whose layer is in the mask.
        internal static bool Cast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, GameObject ignored)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (Collider collider in Host.colliders)
            {
                if (collider.destroyed || !collider.gameObject.activeInHierarchy || (layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                if (ignored != null && IsPartOf(collider.transform, ignored.transform)) continue;
                if (collider.Raycast(ray, out RaycastHit hit, maxDistance) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        private static bool IsPartOf(Transform transform, Transform root)
        {
            for (; transform != null; transform = transform.parent) if (transform == root) return true;
            return false;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        public bool useGravity = true;

        // One fixed step: gravity, then the move; the body rests on the collider below it, and is lifted
        // onto it where the ground rises under it by up to one unit. Its own colliders are not ground.
        internal void Step(float deltaTime)
        {
            if (isKinematic) return;
            if (useGravity) velocity += Physics.gravity * deltaTime;
            Vector3 next = transform.position + velocity * deltaTime;
            Ray down = new Ray(next + Vector3.up, Vector3.down);
            if (Physics.Cast(down, out RaycastHit ground, 1.01f, Physics.DefaultRaycastLayers, gameObject))
            {
                next.y = ground.point.y;
                if (velocity.y < 0f) velocity.y = 0f;
            }
            transform.position = next;
        }
    }
}
