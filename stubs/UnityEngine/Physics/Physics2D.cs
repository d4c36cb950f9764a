// Stand-in for UnityEngine's 2D physics components (colliders, Rigidbody2D, FixedJoint2D): holders of their settings; nothing is simulated.
namespace UnityEngine
{
	public enum RigidbodyType2D { Dynamic, Kinematic, Static }

	public class Collider2D : Behaviour { }

	public class BoxCollider2D : Collider2D { }

	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;
	}

	public class Rigidbody2D : Component
	{
		public RigidbodyType2D bodyType { get; set; }
	}

	public class FixedJoint2D : Behaviour { }
}
