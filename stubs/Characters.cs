// Stand-in of the Unity engine's NavMeshAgent (Unity 5's UnityEngine.NavMeshAgent), plus small working
// replacements of outside code the Welnerix scripts use: the standard assets' ThirdPersonCharacter and
// PlatformerCharacter2D (global namespace, where the scripts find them). Written from their callers;
// there is no navigation mesh (agents go straight) and no animation (characters move at set speeds).
using System;
using UnityEngine;

namespace UnityEngine
{
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float angularSpeed = 120f;
        public float stoppingDistance;
        [NonSerialized] Vector3 m_destination;
        [NonSerialized] bool hasPath;

        public Vector3 destination { get { return hasPath ? m_destination : transform.position; } set { SetDestination(value); } }

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            m_destination = target;
            hasPath = true;
            return true;
        }

        Vector3 ToGo { get { Vector3 d = m_destination - transform.position; return hasPath ? new Vector3(d.x, 0f, d.z) : Vector3.zero; } }
        /// <summary>Distance left on the ground plane (the path is a straight line here).</summary>
        public float remainingDistance { get { return ToGo.magnitude; } }
        /// <summary>Straight toward the destination at speed, zero once within stoppingDistance.</summary>
        public Vector3 desiredVelocity
        {
            get
            {
                Vector3 d = ToGo;
                return !isActiveAndEnabled || d.magnitude <= Math.Max(stoppingDistance, 1e-3f) ? Vector3.zero : d.normalized * speed;
            }
        }

        /// <summary>Moves each agent's transform toward its destination, except where a ThirdPersonCharacter
        /// (on the agent's object or a parent) does the moving from desiredVelocity.</summary>
        internal static void StepAll(float dt)
        {
            foreach (NavMeshAgent a in Physics.Live<NavMeshAgent>())
            {
                if (!a.isActiveAndEnabled || a.GetComponentInParent<ThirdPersonCharacter>() != null) continue;
                Vector3 d = a.ToGo;
                float left = d.magnitude - a.stoppingDistance;
                if (left <= 1e-3f) continue;
                a.transform.position += d.normalized * Math.Min(a.speed * dt, left);
                a.transform.rotation = Turn.Toward(a.transform.rotation, d, a.angularSpeed * dt);
            }
        }
    }

    internal static class Turn
    {
        /// <summary>Turns at most maxDegrees toward facing dir.</summary>
        internal static Quaternion Toward(Quaternion from, Vector3 dir, float maxDegrees)
        {
            Quaternion to = Quaternion.LookRotation(dir);
            float angle = Vector3.Angle(from * Vector3.forward, dir);
            return angle <= maxDegrees ? to : Quaternion.Slerp(from, to, maxDegrees / angle);
        }
    }
}

/// <summary>Walks the body by a world-space move (magnitude up to 1) at moveSpeed, turns it toward the
/// move, crouches and jumps. Moves the Rigidbody when it has a dynamic one, else the transform.</summary>
public class ThirdPersonCharacter : MonoBehaviour
{
    public float moveSpeed = 4f;
    public float crouchSpeedMultiplier = 0.5f;
    public float movingTurnSpeed = 360f;
    public float stationaryTurnSpeed = 180f;
    public float jumpPower = 12f;
    public float gravityMultiplier = 2f;
    public float groundCheckDistance = 0.1f;

    [NonSerialized] bool m_IsGrounded = true;
    [NonSerialized] bool m_Crouching;

    /// <summary>lookPos is where the head would look; there is no head look here.</summary>
    public void Move(Vector3 move, bool crouch, bool jump, Vector3 lookPos)
    {
        if (move.magnitude > 1f) move.Normalize();
        Rigidbody rb = GetComponent<Rigidbody>();
        bool dynamic = rb != null && !rb.isKinematic;
        CheckGroundStatus(dynamic);

        Vector3 flat = new Vector3(move.x, 0f, move.z);
        m_Crouching = crouch && m_IsGrounded;
        Vector3 step = flat * (moveSpeed * (m_Crouching ? crouchSpeedMultiplier : 1f) * Time.deltaTime);
        if (dynamic) rb.MovePosition(rb.position + step); else transform.position += step;
        if (flat.sqrMagnitude > 1e-8f)
        {
            float turnSpeed = Mathf.Lerp(stationaryTurnSpeed, movingTurnSpeed, flat.magnitude);
            transform.rotation = Turn.Toward(transform.rotation, flat, turnSpeed * Time.deltaTime);
        }

        if (!dynamic) return;
        if (m_IsGrounded && jump && !crouch)
        {
            rb.velocity = new Vector3(rb.velocity.x, jumpPower, rb.velocity.z);
            m_IsGrounded = false;
        }
        else if (!m_IsGrounded)
            rb.AddForce(Physics.gravity * (gravityMultiplier - 1f), ForceMode.Acceleration);
    }

    /// <summary>Grounded when a ray down from inside the body finds ground within groundCheckDistance of the feet; without a dynamic body nothing falls, so always.</summary>
    void CheckGroundStatus(bool dynamic)
    {
        RaycastHit hit;
        const float up = 0.5f;
        m_IsGrounded = !dynamic || Physics.Raycast(transform.position + Vector3.up * up, Vector3.down, out hit, up + groundCheckDistance);
    }
}

/// <summary>Runs the body along x at maxSpeed (slower when crouching) and flips it to face the way it
/// runs. There is no 2D gravity here, so jump does nothing.</summary>
public class PlatformerCharacter2D : MonoBehaviour
{
    public float maxSpeed = 10f;
    public float crouchSpeed = 0.36f;
    [NonSerialized] bool m_FacingRight = true;

    public void Move(float move, bool crouch, bool jump)
    {
        move = Mathf.Clamp(move, -1f, 1f) * (crouch ? crouchSpeed : 1f);
        transform.position += new Vector3(move * maxSpeed * Time.deltaTime, 0f, 0f);
        if ((move > 0f && !m_FacingRight) || (move < 0f && m_FacingRight)) Flip();
    }

    /// <summary>Move toward a target by a signed distance along x (negative: to the left), at full speed.</summary>
    public void Move2(float move, bool crouch, bool jump) { Move(Mathf.Clamp(move, -1f, 1f), crouch, jump); }

    void Flip()
    {
        m_FacingRight = !m_FacingRight;
        Vector3 s = transform.localScale;
        transform.localScale = new Vector3(-s.x, s.y, s.z);
    }
}
