// Stand-in for PolyNav (2D polygon navigation): PolyNavAgent and PolyNavObstacle; only the component
// types are used.
using UnityEngine;

public class PolyNavAgent : MonoBehaviour
{
}

public class PolyNavObstacle : MonoBehaviour
{
}
