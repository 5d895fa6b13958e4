// Stand-ins (not the real code) for the engine's SceneManager, TextMeshPro's TMP_Text, which only holds its
// text, and the pathfinding package's AIPath, which walks straight to its target with no graph.
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // At the end of the frame.
        public static void LoadScene(int sceneBuildIndex) => Host.pending = sceneBuildIndex;
    }
}

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text;
    }
}

namespace Pathfinding
{
    public class AIPath : MonoBehaviour
    {
        public Transform target;
        public float maxSpeed = 1f;

        // While enabled with a target, walks on the ground toward it at maxSpeed, facing it.
        void Update()
        {
            var d = target == null ? Vector3.zero : target.position - transform.position;
            d.y = 0f;
            if (d.magnitude > .001f) {
                transform.position += d.normalized * System.MathF.Min(maxSpeed * Time.deltaTime, d.magnitude);
                transform.rotation = Quaternion.Euler(0f, System.MathF.Atan2(d.x, d.z) * Mathf.Rad2Deg, 0f);
            }
        }
    }
}
