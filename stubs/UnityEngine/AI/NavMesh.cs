// Stand-in for UnityEngine.AI: there is no baked mesh, so every point is walkable, paths are straight lines,
// and agents walk them on the engine's frames.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.AI
{
    public partial class NavMeshAgent : Behaviour
    {
        static readonly List<NavMeshAgent> moving = new List<NavMeshAgent>();

        static NavMeshAgent() => StandIn.Engine.OnFrame += StepAll;

        internal static void ResetState() => moving.Clear();

        NavMeshPath current;
        int corner;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        /// <summary>
        /// Walk moves at full speed from the first frame and never reads acceleration, autoBraking,
        /// avoidancePriority or obstacleAvoidanceType. Unity's agent speeds up by acceleration,
        /// slows near the end when autoBraking is set, and steers around other agents.
        /// </summary>
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public bool autoBraking { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get; set; }
        public int avoidancePriority { get; set; } = 50;
        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        public Vector3 velocity { get; set; }
        /// <summary>
        /// This is always false because SetDestination builds the path at once. Unity can take
        /// later frames to compute a path and reports true until it is ready.
        /// </summary>
        public bool pathPending => false;
        /// <summary>
        /// This is true whenever the agent is active and enabled. Unity requires the agent to be
        /// placed on a baked mesh.
        /// </summary>
        public bool isOnNavMesh => isActiveAndEnabled;
        public bool isOnOffMeshLink => false;
        public OffMeshLinkData currentOffMeshLinkData => default;
        public Object navMeshOwner => null;
        public bool hasPath => current != null && corner < current.cornerList.Count;
        Vector3 destination_;

        // Setting it asks for a path there, as SetDestination does.
        public Vector3 destination
        {
            get => destination_;
            set => SetDestination(value);
        }

        public NavMeshPath path
        {
            get
            {
                var p = new NavMeshPath();
                if (hasPath)
                {
                    p.cornerList.Add(transform.position);
                    p.cornerList.AddRange(current.cornerList.Skip(corner));
                    p.status = current.status;
                }
                return p;
            }
            set => SetPath(value);
        }

        public NavMeshPathStatus pathStatus => current != null ? current.status : NavMeshPathStatus.PathComplete;
        public Vector3 pathEndPosition => hasPath ? destination : transform.position;

        public Vector3 steeringTarget => hasPath ? current.cornerList[corner] : transform.position;

        public float remainingDistance
        {
            get
            {
                if (!hasPath) return 0f;
                var d = 0f;
                var from = transform.position;
                foreach (var c in current.cornerList.Skip(corner))
                {
                    d += Vector3.Distance(from, c);
                    from = c;
                }
                return d;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            var p = new NavMeshPath();
            NavMesh.CalculatePath(transform.position, target, NavMesh.AllAreas, p);
            return SetPath(p);
        }

        public bool SetPath(NavMeshPath path)
        {
            if (path == null || path.status == NavMeshPathStatus.PathInvalid || path.cornerList.Count == 0) return false;
            current = new NavMeshPath { status = path.status };
            current.cornerList.AddRange(path.cornerList);
            corner = current.cornerList.Count > 1 ? 1 : 0;
            destination_ = current.cornerList[current.cornerList.Count - 1];
            if (!moving.Contains(this)) moving.Add(this);
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
            => NavMesh.CalculatePath(transform.position, targetPosition, NavMesh.AllAreas, path);

        public void ResetPath()
        {
            current = null;
            velocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        public void Move(Vector3 offset) => transform.position += offset;

        // Nothing blocks a straight line here: the ray reaches its target.
        public bool Raycast(Vector3 targetPosition, out NavMeshHit hit)
        {
            hit = new NavMeshHit { position = targetPosition, distance = Vector3.Distance(transform.position, targetPosition), hit = false };
            return false;
        }

        public void CompleteOffMeshLink()
        {
        }

        static void StepAll()
        {
            foreach (var a in moving.ToArray())
            {
                if (a == null || !a.hasPath)
                {
                    moving.Remove(a);
                    if (a != null) a.velocity = Vector3.zero;
                    continue;
                }
                if (a.isActiveAndEnabled && !a.isStopped) a.Walk(Time.deltaTime);
                else a.velocity = Vector3.zero;
            }
        }

        // Walks toward the next corner at speed, turning toward the way it goes; stops stoppingDistance short of the end.
        void Walk(float dt)
        {
            var t = transform;
            var start = t.position;
            var budget = speed * dt;
            var pos = start;
            while (budget > 0f && hasPath)
            {
                var last = corner == current.cornerList.Count - 1;
                var target = current.cornerList[corner];
                var d = Vector3.Distance(pos, target);
                if (last && d <= stoppingDistance && stoppingDistance > 0f) break;
                if (d <= budget)
                {
                    pos = target;
                    budget -= d;
                    corner++;
                }
                else
                {
                    pos += (target - pos) / d * budget;
                    budget = 0f;
                }
            }
            t.position = pos;
            velocity = dt > 0f ? (pos - start) / dt : Vector3.zero;
            var flat = new Vector3(velocity.x, 0f, velocity.z);
            if (updateRotation && flat.sqrMagnitude > 1e-6f)
            {
                t.rotation = Quaternion.RotateTowards(t.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
            }
            if (!hasPath) current = null;
        }
    }

    public static partial class NavMesh
    {
        public const int AllAreas = -1;

        // Every point is on the mesh: the nearest mesh point is the point itself.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // maxDistance is not checked and areaMask is only copied into mask, so this never
            // fails. Unity returns false when no mesh point lies within maxDistance in the masked
            // areas.
            hit = new NavMeshHit { position = sourcePosition, distance = 0f, hit = true, mask = areaMask };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.ClearCorners();
            path.cornerList.Add(sourcePosition);
            path.cornerList.Add(targetPosition);
            // areaMask is ignored and the status is always PathComplete. Unity's path follows the
            // baked mesh and may come back partial or invalid.
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }

    public partial class NavMeshPath
    {
        internal readonly List<Vector3> cornerList = new List<Vector3>();

        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
        public Vector3[] corners => cornerList.ToArray();

        public int GetCornersNonAlloc(Vector3[] results)
        {
            var n = Math.Min(results.Length, cornerList.Count);
            cornerList.CopyTo(0, results, 0, n);
            return n;
        }

        public void ClearCorners()
        {
            cornerList.Clear();
            status = NavMeshPathStatus.PathInvalid;
        }
    }

    public enum NavMeshPathStatus
    {
        PathComplete,
        PathPartial,
        PathInvalid
    }

    public partial struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    public partial class NavMeshObstacle : Behaviour
    {
    }

    public partial class NavMeshLink : Behaviour
    {
    }

    public enum ObstacleAvoidanceType
    {
        NoObstacleAvoidance,
        LowQualityObstacleAvoidance,
        MedQualityObstacleAvoidance,
        GoodQualityObstacleAvoidance,
        HighQualityObstacleAvoidance
    }

    public partial struct OffMeshLinkData
    {
        public Vector3 startPos { get; internal set; }
        public Vector3 endPos { get; internal set; }
    }
}
