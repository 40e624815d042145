// Stand-in for Unity's navigation (namespace UnityEngine.AI), so that the scripts in src/ run
// outside the engine. No navigation mesh: the agent goes in a straight line.
using System;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public bool isStopped;
        public Vector3 velocity { get; private set; }
        Vector3? destination;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        // Each frame it moves toward the destination at speed, unless stopped or arrived. The
        // navigation mesh is the flat ground, so its height stays.
        void Update()
        {
            Vector3 way = (destination ?? transform.position) - transform.position;
            way.y = 0f;
            float step = isStopped ? 0f : Math.Min(speed * Time.deltaTime, way.magnitude);
            velocity = way.normalized * (step / Time.deltaTime);
            transform.position += way.normalized * step;
        }
    }
}
