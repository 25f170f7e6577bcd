// Stand-in for the Unity engine (UnityEngine): plain physics with box colliders, raycasts, rigidbodies stepped each
// fixed step, trigger and collision messages. It is not PhysX: contacts are the corners of a body's boxes inside
// another box, answered by impulses.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	public class Collider : Component
	{
		public bool isTrigger;
		public bool enabled = true;
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body) return body;
				}
				return null;
			}
		}
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		internal bool Live { get { return enabled && !destroyed && gameObject.activeInHierarchy; } }
		internal virtual bool Raycast(Ray ray, float maxDistance, out RaycastHit hit) { hit = new RaycastHit(); return false; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal Vector3[] Corners()
		{
			Vector3[] corners = new Vector3[8];
			for (int i = 0; i < 8; i++)
				corners[i] = transform.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
			return corners;
		}

		public override Bounds bounds
		{
			get
			{
				Vector3[] corners = Corners();
				Bounds b = new Bounds(corners[0], Vector3.zero);
				foreach (Vector3 c in corners) b.Encapsulate(c);
				return b;
			}
		}

		/// <summary>How deep a world point lies inside the box, and the world normal of the nearest face.</summary>
		internal bool Inside(Vector3 point, out float depth, out Vector3 normal)
		{
			Vector3 local = transform.InverseTransformPoint(point) - center;
			Vector3 scale = transform.lossyScale;
			depth = float.MaxValue;
			normal = Vector3.up;
			for (int axis = 0; axis < 3; axis++)
			{
				float half = size[axis] * 0.5f, d = half - Mathf.Abs(local[axis]);
				if (d < 0) return false;
				float worldDepth = d * Mathf.Abs(scale[axis]);
				if (worldDepth < depth)
				{
					depth = worldDepth;
					Vector3 n = Vector3.zero;
					n[axis] = local[axis] >= 0 ? 1 : -1;
					normal = transform.rotation * n;
				}
			}
			return true;
		}

		internal override bool Raycast(Ray ray, float maxDistance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
			Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			int nearAxis = 0;
			for (int axis = 0; axis < 3; axis++)
			{
				float half = size[axis] * 0.5f;
				if (Mathf.Abs(d[axis]) < 1e-9f)
				{
					if (Mathf.Abs(o[axis]) > half) return false;
					continue;
				}
				float t1 = (-half - o[axis]) / d[axis], t2 = (half - o[axis]) / d[axis];
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 > near) { near = t1; nearAxis = axis; }
				far = Mathf.Min(far, t2);
			}
			// A ray that starts inside the box does not hit it.
			if (near > far || near < 0 || near > maxDistance) return false;
			Vector3 normal = Vector3.zero;
			normal[nearAxis] = d[nearAxis] > 0 ? -1 : 1;
			hit.point = ray.GetPoint(near);
			hit.normal = (transform.rotation * normal).normalized;
			hit.distance = near;
			hit.collider = this;
			return true;
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1;
		public float drag;
		public float angularDrag = 0.05f;
		public float maxAngularVelocity = 7;
		public bool isKinematic;
		public bool useGravity = true;
		Vector3 com;
		bool comSet;
		internal Vector3 force, torque;

		public Vector3 centerOfMass
		{
			get { return comSet ? com : DefaultCenter(); }
			set { com = value; comSet = true; }
		}
		public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }
		public void ResetCenterOfMass() { comSet = false; }

		Vector3 DefaultCenter()
		{
			// The default center is the center of the first live solid box in this stub, unlike
			// Unity, which derives it from all the body's colliders.
			BoxCollider box = Boxes().FirstOrDefault();
			return box == null ? Vector3.zero : transform.InverseTransformPoint(box.transform.TransformPoint(box.center));
		}

		/// <summary>The solid boxes attached to this body: they sit in its own hierarchy.</summary>
		internal IEnumerable<BoxCollider> Boxes() { return Boxes(transform); }

		IEnumerable<BoxCollider> Boxes(Transform t)
		{
			foreach (BoxCollider c in t.GetComponents<BoxCollider>())
				if (c.Live && !c.isTrigger && c.attachedRigidbody == this) yield return c;
			foreach (Transform child in t)
				foreach (BoxCollider c in Boxes(child)) yield return c;
		}

		public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
		{
			if (mode == ForceMode.Force) force += f;
			else if (mode == ForceMode.Acceleration) force += f * mass;
			else if (mode == ForceMode.Impulse) velocity += f / mass;
			else velocity += f;
		}
		public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force)
		{
			// Only Force waits for the step here; Acceleration torque is applied at once in this
			// stub, unlike Unity, which spreads it over the fixed step.
			if (mode == ForceMode.Force) torque += t;
			else angularVelocity += InverseInertia(mode == ForceMode.Impulse ? t : t * mass);
		}
		public void AddForceAtPosition(Vector3 f, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(f, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, f), mode);
		}

		/// <summary>Inverse inertia applied to a world vector, from the first box's size as a solid box.</summary>
		internal Vector3 InverseInertia(Vector3 world)
		{
			// Only the first box sets the inertia in this stub, unlike Unity, which builds the
			// inertia tensor from all the body's colliders.
			BoxCollider box = Boxes().FirstOrDefault();
			Vector3 s = box == null ? Vector3.one : Vector3.Scale(box.size, box.transform.lossyScale);
			Vector3 inertia = new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (mass / 12f);
			Vector3 local = Quaternion.Inverse(transform.rotation) * world;
			return transform.rotation * new Vector3(local.x / inertia.x, local.y / inertia.y, local.z / inertia.z);
		}
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
		public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
		/// <summary>The attached rigidbody's transform where there is one, else the collider's.</summary>
		public Transform transform { get { return rigidbody ? rigidbody.transform : collider == null ? null : collider.transform; } }
	}

	public struct ContactPoint
	{
		public Vector3 point;
		public Vector3 normal;
		public Collider thisCollider;
		public Collider otherCollider;
	}

	public class Collision
	{
		public Collider collider;
		public Vector3 impulse;
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts;
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
		public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		const float Bounce = 0f, Friction = 0.4f;
		static HashSet<(Collider, Collider)> triggersBefore = new HashSet<(Collider, Collider)>();
		static HashSet<(Rigidbody, Collider)> touchingBefore = new HashSet<(Rigidbody, Collider)>();

		internal static List<Collider> Colliders()
		{
			return Engine.Live().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Collider>().Where(c => c.Live).ToList();
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
		}
		/// <summary>The nearest hit among the colliders on the mask's layers; triggers are hit too.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			bool any = false;
			foreach (Collider c in Colliders())
			{
				RaycastHit hit;
				if ((layerMask & (1 << c.gameObject.layer)) == 0 || !c.Raycast(ray, maxDistance, out hit)) continue;
				if (!any || hit.distance < hitInfo.distance) hitInfo = hit;
				any = true;
			}
			return any;
		}

		internal static void Simulate(float dt)
		{
			List<Collider> colliders = Colliders();
			List<Rigidbody> bodies = Engine.Live().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Rigidbody>()).Where(b => b).ToList();
			foreach (Rigidbody body in bodies.Where(b => !b.isKinematic)) Integrate(body, dt);
			foreach (Rigidbody body in bodies) { body.force = Vector3.zero; body.torque = Vector3.zero; }

			HashSet<(Rigidbody, Collider)> touching = new HashSet<(Rigidbody, Collider)>();
			foreach (Rigidbody body in bodies.Where(b => !b.isKinematic))
				foreach (BoxCollider other in colliders.OfType<BoxCollider>().Where(c => !c.isTrigger && c.attachedRigidbody != body))
				{
					Collision hit = Collide(body, other);
					if (hit == null) continue;
					touching.Add((body, other));
					string message = touchingBefore.Contains((body, other)) ? "OnCollisionStay" : "OnCollisionEnter";
					Engine.SendToObject(body.gameObject, message, hit);
					Engine.SendToObject(other.gameObject, message, new Collision { collider = hit.contacts[0].thisCollider, impulse = -hit.impulse, contacts = hit.contacts, relativeVelocity = -hit.relativeVelocity });
				}
			// Pairs that stop touching get no OnCollisionExit in this stub, unlike Unity, which
			// sends one.
			touchingBefore = touching;

			HashSet<(Collider, Collider)> overlaps = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < colliders.Count; i++)
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					if (!a.isTrigger && !b.isTrigger) continue;
					Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					// Overlap is judged from world-aligned bounds, so rotated boxes can trigger
					// without touching in this stub, unlike Unity, which tests the shapes
					// themselves.
					if ((!ra && !rb) || ra == rb || !a.bounds.Intersects(b.bounds)) continue;
					overlaps.Add((a, b));
					// Pairs still overlapping get no OnTriggerStay, and pairs that part get no
					// OnTriggerExit, in this stub, unlike Unity, which sends both.
					if (triggersBefore.Contains((a, b))) continue;
					SendTrigger(a, b);
					SendTrigger(b, a);
				}
			triggersBefore = overlaps;
		}

		static void SendTrigger(Collider to, Collider other)
		{
			Engine.SendToObject(to.gameObject, "OnTriggerEnter", other);
			Rigidbody body = to.attachedRigidbody;
			if (body && body.gameObject != to.gameObject) Engine.SendToObject(body.gameObject, "OnTriggerEnter", other);
		}

		static void Integrate(Rigidbody body, float dt)
		{
			Vector3 acceleration = body.force / body.mass + (body.useGravity ? gravity : Vector3.zero);
			body.velocity = (body.velocity + acceleration * dt) * Mathf.Clamp01(1 - body.drag * dt);
			body.angularVelocity = (body.angularVelocity + body.InverseInertia(body.torque) * dt) * Mathf.Clamp01(1 - body.angularDrag * dt);
			body.angularVelocity = Vector3.ClampMagnitude(body.angularVelocity, body.maxAngularVelocity);
			Vector3 center = body.worldCenterOfMass;
			float angle = body.angularVelocity.magnitude * dt * Mathf.Rad2Deg;
			Quaternion turn = angle > 1e-6f ? Quaternion.AngleAxis(angle, body.angularVelocity.normalized) : Quaternion.identity;
			body.transform.rotation = turn * body.transform.rotation;
			body.transform.position = center + body.velocity * dt + turn * (body.transform.position - center);
		}

		/// <summary>How fast a unit impulse along the direction at offset r changes the point's speed along it.</summary>
		static float EffectiveMassInverse(Rigidbody body, Vector3 r, Vector3 direction)
		{
			return 1 / body.mass + Vector3.Dot(direction, Vector3.Cross(body.InverseInertia(Vector3.Cross(r, direction)), r));
		}

		/// <summary>Pushes a body's box corners out of another box and answers with an impulse at each contact.</summary>
		static Collision Collide(Rigidbody body, BoxCollider other)
		{
			List<ContactPoint> contacts = new List<ContactPoint>();
			float deepest = 0;
			Vector3 push = Vector3.zero;
			foreach (BoxCollider own in body.Boxes())
				foreach (Vector3 corner in own.Corners())
				{
					float depth;
					Vector3 normal;
					if (!other.Inside(corner, out depth, out normal)) continue;
					contacts.Add(new ContactPoint { point = corner, normal = normal, thisCollider = own, otherCollider = other });
					if (depth > deepest) { deepest = depth; push = normal * depth; }
				}
			if (contacts.Count == 0) return null;
			// Only the moving body is pushed out and given impulses; the other box's rigidbody, if
			// it has one, gets no reaction in this stub, unlike Unity, which pushes both apart.
			body.transform.position += push;
			// Sequential impulses, a few passes, so that contacts on both sides of the body balance out.
			Vector3 total = Vector3.zero, relative = Vector3.zero;
			for (int pass = 0; pass < 4; pass++)
				foreach (ContactPoint contact in contacts)
				{
					Vector3 r = contact.point - body.worldCenterOfMass;
					Vector3 v = body.velocity + Vector3.Cross(body.angularVelocity, r);
					float closing = Vector3.Dot(v, contact.normal);
					if (closing >= 0) continue;
					if (pass == 0) relative = v;
					float j = -(1 + Bounce) * closing / EffectiveMassInverse(body, r, contact.normal);
					Vector3 slide = v - contact.normal * closing;
					float friction = slide.magnitude < 1e-6f ? 0 : Mathf.Min(slide.magnitude / EffectiveMassInverse(body, r, slide.normalized), Friction * j);
					Vector3 impulse = contact.normal * j - slide.normalized * friction;
					body.velocity += impulse / body.mass;
					body.angularVelocity += body.InverseInertia(Vector3.Cross(r, impulse));
					total += impulse;
				}
			return new Collision { collider = other, impulse = total, contacts = contacts.ToArray(), relativeVelocity = relative };
		}
	}
}
