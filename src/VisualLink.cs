/*
 * Spawns a stretched link prefab between two visual anchors when they meet this link's size,
 * distance, angle and occupancy rules. TryToInstantiateLink compares against squared lengths and a
 * cosine that UpdateOptime caches, so UpdateOptime must run after any range field changes.
 * IsValidStartAnchor checks only the start side, while TryToInstantiateLink checks the end side
 * and the room left on both. The prefab is a random child of this object, and the editor gizmo
 * keeps those children reset to their local identity.
 */
using Magic.Generator;
using UnityEngine;

public class VisualLink : MonoBehaviour
{
    /// <summary>
    /// Distance bounds in world units, compared squared after UpdateOptime.
    /// </summary>
    public float minDistanceRange = 3;
    public float maxDistanceRange = 10;
    /// <summary>
    /// Full width of the allowed cone in degrees, with half of it on each side of orientation.
    /// </summary>
    [Range(0, 360)]
    public float angleRange = 50;
    /// <summary>
    /// Cone axis in degrees about z from world up; 0 points up and 90 points left.
    /// </summary>
    [Header("Constraints")] [Range(0, 360)]
    public float orientation = 0;
    /// <summary>
    /// When set, both ends share one z, and the rotation keeps only its z angle.
    /// </summary>
    public bool is2D;
    public float zPosIn2D = 0;
    public float minAirRatio = 1f;

    /// <summary>
    /// Length of the prefab at scale 1 along its up axis; the spawned copy's y scale is distance
    /// divided by this, so 8 units with a length of 2 gives 4.
    /// </summary>
    [Header("Prefab")]
    [Range(1, 65)]
    public float prefabLenght = 2;
    [HideInInspector]
    public GameObject[] prefabs;
    [Header("Size")]
    [Range(0, 10)]
    public float startSize = 0.5f;
    [Range(0, 10)]
    public float endSize = 0.5f;
    /// <summary>
    /// Share of each anchor a link uses; an anchor takes links while its total would stay at or
    /// below 1.
    /// </summary>
    [Header("Occupencie")]
    [Range(0, 1)]
    public float startOccupencie = 0.5f;
    [Range(0, 1)]
    public float endOccupencie = 0.5f;


    /// <summary>
    /// Set by UpdateOptime and zero until it runs; until then no link passes.
    /// </summary>
    public float prefabLenght_magnitude = 0;
    public float minLenght_magnitude = 0;
    public float maxLenght_magnitude = 0;
    public float cosAngleRange = 0;
    public float cosOrientation = 0;

    /// <summary>
    /// Scratch values from the latest attempt.
    /// </summary>
    Vector3 linkVector;
    float distance_Squared;

    /// <summary>
    /// startSize must lie within the anchor's [minSize, size] and its occupancy must be at most 1;
    /// for example, size 2 and minSize 0.3 accept the default 0.5.
    /// </summary>
    public bool IsValidStartAnchor(VisualAnchor anchor)
    {
        return (startSize <= anchor.size && startSize >= anchor.minSize)
               && anchor.occupencie <= 1f;
    }

    /// <summary>
    /// Returns the new instance under folder, or null when a check fails. The checks run in order:
    /// end anchor size band and occupancy, room for both shares, squared distance range, then
    /// angle.
    /// </summary>
    public GameObject TryToInstantiateLink(VisualAnchor startAnchor, VisualAnchor endAnchor, Transform folder)
    {
        GameObject instance = null;
        if (endSize <= endAnchor.size && endSize >= endAnchor.minSize   && endAnchor.occupencie <= 1f   )
        {
            // not enough occupencie left
            if (startAnchor.occupencie + startOccupencie > 1f || endAnchor.occupencie + endOccupencie > 1f)
                return default;


            var a = startAnchor.transform.position;
            var b = endAnchor.transform.position;

            // Both z values become a.z + b.z, so the link vector lies flat in the xy plane and the
            // distance ignores depth.
            if(is2D)
            {
                b = new Vector3(b.x, b.y, a.z + b.z);
                a = new Vector3(a.x, a.y, b.z);
            }


            linkVector = b - a;
            distance_Squared = Vector3.SqrMagnitude(linkVector);

            // Squared comparison skips a square root; a range of 3 to 10 accepts squared distances
            // from 9 to 100.
            if (distance_Squared <= maxLenght_magnitude && distance_Squared >= minLenght_magnitude)
            {
                // optim
                var alignment = Vector3.Dot(Quaternion.Euler(0, 0, orientation) * Vector3.up, linkVector.normalized);
                // alignment is the cosine between the link and the cone axis. A 50 degree range
                // gives cos 25° ≈ 0.906, so only links within 25 degrees of the axis pass.
                if (cosAngleRange < alignment)
                {
                    startAnchor.occupencie += startOccupencie;
                    endAnchor.occupencie += endOccupencie;
                    
                    
                    // Each end gets a random extra z within its anchor's depthRange.
                    var posStart = a + new Vector3(0, 0, Random.Range(startAnchor.depthRange.x, startAnchor.depthRange.y));
                    var posEnd = b+ new Vector3(0, 0, Random.Range(endAnchor.depthRange.x, endAnchor.depthRange.y));
                    // Picks a child at random as the prefab, so this object needs at least one
                    // child.
                    var prefab = transform.GetChild(Random.Range(0, transform.childCount));


                    // Turns the prefab's up axis onto the direction between the two depth-offset
                    // points.
                    var rotation = Quaternion.FromToRotation(Vector3.up, posEnd - posStart);

                    if (is2D)
                    {
                        // In 2D only the z angle is kept, so the prefab stays in the xy plane.
                        rotation = Quaternion.Euler(0, 0, rotation.eulerAngles.z);
                        // Set after the rotation is computed, so it moves the start without
                        // re-aiming the link.
                        if (zPosIn2D != 0)
                            posStart.z = zPosIn2D;
                    }
                    

                    instance = Instantiate(prefab.gameObject, posStart, rotation);
                    instance.SetActive(true);

                    var localScale = instance.transform.localScale;

                    // Stretches y so the prefab spans the two points; 6 units with a length of 2
                    // scales y by 3. It uses the depth-offset points, so the result can exceed the
                    // checked distance.
                    var yScale = Vector3.Distance(posStart, posEnd) / prefabLenght;

                    instance.transform.localScale = new Vector3(localScale.x, localScale.y * yScale, localScale.z);


                    // With worldPositionStays false the local values are kept, so the final world
                    // pose depends on folder's transform.
                    instance.transform.SetParent(folder, false);


                    // A full anchor loses its VisualAnchor component at once, while its GameObject
                    // stays.
                    if (startAnchor.occupencie >= 1)
                    {
                        DestroyImmediate(startAnchor);
                    }
                    if (endAnchor.occupencie >= 1)
                    {
                        DestroyImmediate(endAnchor);
                    }
                }
            }
        }

        return instance;
    }

    /// <summary>
    /// Caches the squared lengths and the cosine of half the angle range for TryToInstantiateLink;
    /// call it after editing those fields.
    /// </summary>
    public void UpdateOptime()
    {
        prefabLenght_magnitude = prefabLenght * prefabLenght;

        minLenght_magnitude = minDistanceRange * minDistanceRange;
        maxLenght_magnitude = maxDistanceRange * maxDistanceRange;

        cosAngleRange = Mathf.Cos((angleRange * 0.5f) * Mathf.Deg2Rad);
        cosOrientation = Mathf.Cos(orientation * Mathf.Deg2Rad);
    }

    /// <summary>
    /// Resets every child to local identity and renames it "link", so a spawned copy takes only the
    /// pose computed for it.
    /// </summary>
    void LockTransform()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            child.localPosition = Vector3.zero;
            child.localRotation = Quaternion.identity;
            child.localScale = Vector3.one;
            child.name = "link";
        }
    }

    public void OnDrawGizmosSelected()
    {
        
        // Runs on every gizmo draw, so selecting this object in the editor resets its children.
        LockTransform();
             
        var pos = this.transform.position;

        // Yellow lines mark the two cone edges from the minimum to the maximum distance, and
        // orange shows the prefab length upward with spheres for the start and end sizes.
        var startConstraintPos = pos + Quaternion.Euler(0, 0, orientation - angleRange*0.5f) * Vector3.up * minDistanceRange;
        var endConstraintPos = pos + Quaternion.Euler(0, 0, orientation - angleRange*0.5f) * Vector3.up * maxDistanceRange;

        var startSecondConstraintPos = pos + Quaternion.Euler(0, 0, orientation + angleRange*0.5f) * Vector3.up * minDistanceRange;
        var endSecondConstraintPos = pos + Quaternion.Euler(0, 0, orientation + angleRange*0.5f) * Vector3.up * maxDistanceRange;

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(startConstraintPos, endConstraintPos);
        Gizmos.color = new Color(1, 0.55f, 0);
        var endPrefabPos = pos + Vector3.up * prefabLenght;
        Gizmos.DrawLine(pos, endPrefabPos);
        

        Gizmos.DrawWireSphere(pos, startSize);

        Gizmos.DrawWireSphere(endPrefabPos, endSize);

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(startSecondConstraintPos, endSecondConstraintPos);
    }
}
