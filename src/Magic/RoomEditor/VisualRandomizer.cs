/*
 * Holds ranges for randomizing position, rotation, scale, flips and presence; PreBuildCleanup
 * destroys this component at once when called.
 */
using Magic.Visual;
using UnityEngine;
namespace Magic.RoomEditor
{
    public class VisualRandomizer : MonoBehaviour, IPreBuildCleanup
    {
        public Vector3 positionRange;
        public float rotationRange;
        [Range(0, 1)] public float scaleRange;
        public bool flipX;
        public bool flipY;
        [Range(0.01f,1)]public float probabilitOfPresence = 1;

        public void PreBuildCleanup()
        {
            DestroyImmediate(this);
        }
    }
}
