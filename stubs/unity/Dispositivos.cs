// Stand-in for Unity's physics, sound, animation and rendering components (UnityEngine).
// Nothing is drawn or played; the Rigidbody turns its transform as the engine's physics would.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 angularVelocity;
        public float angularDrag = 0.05f;
        public float maxAngularVelocity = 7;

        // Unit inertia: the torque goes straight into the angular velocity.
        public void AddTorque(Vector3 torque)
        {
            angularVelocity = angularVelocity + torque;
            if (angularVelocity.magnitude > maxAngularVelocity)
            {
                angularVelocity = angularVelocity * (maxAngularVelocity / angularVelocity.magnitude);
            }
        }

        internal void integrar(float dt)
        {
            angularVelocity = angularVelocity * System.Math.Max(0, 1 - dt * angularDrag);
            // Sleeps below the engine's default threshold of kinetic energy.
            if (angularVelocity.magnitude * angularVelocity.magnitude / 2 < 0.005f) { angularVelocity = Vector3.zero; }
            transform.eulerAngles = transform.eulerAngles + angularVelocity * (dt * Mathf.Rad2Deg);
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class CapsuleCollider : Collider { }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Component
    {
        public float volume = 1;
        public AudioClip clip;
        public void Play() { }
    }

    public class Animator : Component
    {
        public void SetBool(string nombre, bool valor) { }
    }

    public class Material : Object { }

    public class Sprite : Object { }

    public class MeshRenderer : Component
    {
        public Material material;
    }
}
