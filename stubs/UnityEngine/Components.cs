// Stand-in for Unity's engine (UnityEngine): camera, physics, rendering assets, animator and navigation agent.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the Unity components used in play: camera projection, box-only raycasts, material
    /// properties, an Animator driven by its parameters and a NavMeshAgent that walks straight
    /// lines, with Engine.Frame stepping the agents and animators.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public static Camera main { get { foreach (var c in Engine.Active<Camera>()) if (c.enabled && c.tag == "MainCamera") return c; return null; } }
        public float aspect => (float)Screen.width / Screen.height;
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), z = v.z == 0 ? 1e-6f : v.z;
            return new Vector3((1 + v.x / (z * t * aspect)) * 0.5f * Screen.width, (1 + v.y / (z * t)) * 0.5f * Screen.height, v.z);
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    // An axis-aligned box: world centre = position + lossyScale * center, world size = lossyScale * size (rotation ignored).
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public enum ForceMode { Force = 0, Impulse = 1 }

    public sealed class Rigidbody : Component
    {
        public bool isKinematic, freezeRotation;
        /// <summary>
        /// Empty body: nothing moves or spins here, whereas Unity applies the force and torque to
        /// the body.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) { }
    }

    public class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => Cast(ray.origin, ray.direction, maxDistance, layerMask, out hitInfo);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers) => Cast(start, end - start, (end - start).magnitude, layerMask, out hitInfo);

        static bool Cast(Vector3 o, Vector3 d, float max, int mask, out RaycastHit hit)
        {
            hit = default;
            if (d.sqrMagnitude < 1e-12f) return false;
            d = d.normalized;
            bool any = false;
            foreach (var c in Engine.Active<BoxCollider>())
            {
                if (!c.enabled || (mask & (1 << c.gameObject.layer)) == 0) continue;
                Vector3 s = c.transform.lossyScale, ctr = c.transform.position + Vector3.Scale(s, c.center), h = Vector3.Scale(s, c.size) * 0.5f;
                float tin = float.NegativeInfinity, tout = float.PositiveInfinity; int axis = 0; float sign = 0; bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                    float ci = i == 0 ? ctr.x : i == 1 ? ctr.y : ctr.z, hi = Math.Abs(i == 0 ? h.x : i == 1 ? h.y : h.z);
                    if (Math.Abs(di) < 1e-9f) { miss = oi < ci - hi || oi > ci + hi; continue; }
                    float t1 = (ci - hi - oi) / di, t2 = (ci + hi - oi) / di, n = -1;
                    if (t1 > t2) { (t1, t2) = (t2, t1); n = 1; }
                    if (t1 > tin) { tin = t1; axis = i; sign = n; }
                    tout = Math.Min(tout, t2);
                }
                if (miss || tin > tout || tin < 0 || tin > max) continue;
                max = tin; any = true;
                hit = new RaycastHit { point = o + d * tin, normal = new Vector3(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0), distance = tin, collider = c };
            }
            return any;
        }
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, objName = texture is null ? "" : texture.name };
    }

    public class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        public Material() { }
        public Material(Material source) { objName = source.objName; colors = new Dictionary<string, Color>(source.colors); floats = new Dictionary<string, float>(source.floats); }
        public void SetColor(string propertyName, Color color) => colors[propertyName] = color;
        public Color GetColor(string propertyName) => colors.TryGetValue(propertyName, out var c) ? c : Color.white;
        public void SetFloat(string propertyName, float value) => floats[propertyName] = value;
        public float GetFloat(string propertyName) => floats.TryGetValue(propertyName, out var f) ? f : 0;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        [NonSerialized] Material own;
        // As in Unity, reading material gives this renderer its own copy.
        public Material material
        {
            get { if (own is null) own = sharedMaterial = sharedMaterial is null ? new Material() : new Material(sharedMaterial); return own; }
            set => own = sharedMaterial = value;
        }
    }
    public class SkinnedMeshRenderer : Renderer { }
    public sealed class TrailRenderer : Renderer
    {
        /// <summary>
        /// Empty body: this stub keeps no trail points, whereas Unity's Clear removes the trail
        /// drawn so far.
        /// </summary>
        public void Clear() { }
    }

    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }
    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash;
    }

    public abstract class StateMachineBehaviour
    {
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    // No clips: parameters and IK goals are kept; root motion is the controller's speed for the Forward and
    // Strafe parameters, in the body's axes. The current state is set with SetState.
    public class Animator : Behaviour
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        Vector3[] ikPos = new Vector3[4];
        Quaternion[] ikRot = new Quaternion[4];
        float[] ikPosWeight = new float[4], ikRotWeight = new float[4];
        public bool ikPass = true;
        public int stateHash;
        public List<StateMachineBehaviour> stateBehaviours = new List<StateMachineBehaviour>();
        public float forwardSpeed, strafeSpeed;

        public Vector3 deltaPosition { get; private set; }
        /// <summary>
        /// Root rotation and both foot bottom heights are fixed at identity and 0, unlike Unity,
        /// which takes them from the clips and avatar.
        /// </summary>
        public Quaternion deltaRotation => Quaternion.identity;
        public float leftFeetBottomHeight => 0;
        public float rightFeetBottomHeight => 0;
        /// <summary>
        /// An unknown parameter gives 0 silently here, whereas Unity also logs a warning that the
        /// parameter does not exist.
        /// </summary>
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0;
        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetBool(string name, bool value) => bools[name] = value;
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => ikPos[(int)goal] = goalPosition;
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) => ikRot[(int)goal] = goalRotation;
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => ikPosWeight[(int)goal] = value;
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => ikRotWeight[(int)goal] = value;
        public Vector3 GetIKPosition(AvatarIKGoal goal) => ikPos[(int)goal];
        public Quaternion GetIKRotation(AvatarIKGoal goal) => ikRot[(int)goal];
        public float GetIKPositionWeight(AvatarIKGoal goal) => ikPosWeight[(int)goal];
        /// <summary>
        /// Searches the child tree for an object named like the enum value, such as "Head", instead
        /// of using the avatar's bone mapping as Unity does.
        /// </summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => Find(transform, humanBoneId.ToString());
        static Transform Find(Transform t, string n)
        {
            foreach (var c in t.children) { if (c.go.objName == n) return c; var r = Find(c, n); if (!(r is null)) return r; }
            return null;
        }
        AnimatorStateInfo Info => new AnimatorStateInfo { shortNameHash = stateHash };
        public void SetState(int hash, params StateMachineBehaviour[] behaviours)
        {
            foreach (var b in stateBehaviours.ToArray()) b.OnStateExit(this, Info, 0);
            stateHash = hash;
            stateBehaviours = new List<StateMachineBehaviour>(behaviours);
        }
        internal void Step()
        {
            deltaPosition = transform.rotation * new Vector3(GetFloat("Strafe") * strafeSpeed, 0, GetFloat("Forward") * forwardSpeed) * Time.deltaTime;
            bool moved = false;
            foreach (var mb in GetComponents<MonoBehaviour>())
                if (mb.started && mb.enabled && !mb.destroyed)
                {
                    moved |= Engine.Method(mb.GetType(), "OnAnimatorMove", false) != null;
                    Engine.Message(mb, "OnAnimatorMove");
                    if (ikPass) Engine.Message(mb, "OnAnimatorIK", 0);
                }
            if (!moved) transform.position += deltaPosition;
            foreach (var b in stateBehaviours.ToArray())
                try { b.OnStateUpdate(this, Info, 0); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    // Moves straight toward the destination in the horizontal plane (no navmesh), turning to face the way it goes.
    public sealed class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, stoppingDistance;
        [NonSerialized] bool hasPath;
        [NonSerialized] Vector3 dest;
        /// <summary>
        /// A velocity set from outside moves nothing, because Step overwrites it each frame, unlike
        /// Unity, where setting velocity steers the agent.
        /// </summary>
        public Vector3 velocity { get; set; }
        public Vector3 desiredVelocity { get; private set; }
        public Vector3 destination { get => hasPath ? dest : transform.position; set { dest = value; hasPath = true; } }
        internal void Step()
        {
            Vector3 p = transform.position, to = new Vector3(dest.x - p.x, 0, dest.z - p.z);
            float dist = to.magnitude;
            if (!hasPath || dist <= Math.Max(stoppingDistance, 1e-3f)) { desiredVelocity = velocity = Vector3.zero; return; }
            Vector3 dir = to / dist;
            desiredVelocity = velocity = dir * speed;
            transform.position = p + dir * Math.Min(speed * Time.deltaTime, dist);
            transform.rotation = Quaternion.LookRotation(dir);
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1;
    }
}
