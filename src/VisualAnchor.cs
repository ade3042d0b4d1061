/*
 * Point that visual links attach to, with a size band, a depth range, and an occupancy share that
 * links use up.
 */
using UnityEngine;

public class VisualAnchor : MonoBehaviour
{
    public float size = 1;
    public float minSize;
    [System.NonSerialized]
    public  float       occupencie = 0;
    public Vector2 depthRange = new Vector2(1, 3);
    
    public void Initialize()
    {
        occupencie = 0;
    }
    public void OnDrawGizmosSelected()
    {
        var pos = this.transform.position;


        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(pos, size);
        
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(pos, minSize);


        Gizmos.color = Color.cyan;
        // Draws the depth range as a segment to the left of the anchor, since up rotated 90
        // degrees about z points along negative x.
        Gizmos.DrawLine(pos + Quaternion.Euler(0, 0,90) * Vector3.up * depthRange.x, pos + Quaternion.Euler(0, 0,90) * Vector3.up * depthRange.y);
    }
}
