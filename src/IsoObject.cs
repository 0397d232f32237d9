/*
 * Every LateUpdate, also in edit mode, sets z to (y + OffsetY) * 20, so y = 1.5 with OffsetY 0
 * gives z = 30; newZ and currentZ expose the result.
 */
using UnityEngine;

[ExecuteInEditMode]
public class IsoObject : MonoBehaviour
{
    [Range(-40,40)]
    public float OffsetY;
    private const int IsometricRangePerYUnit = 20;
    public float newZ;
    public float currentZ;

    void LateUpdate() {
        var position = transform.position;
        newZ = (position.y + OffsetY) * IsometricRangePerYUnit;
        transform.position = new Vector3(position.x, position.y, newZ);

        currentZ = transform.position.z;
    }
}
