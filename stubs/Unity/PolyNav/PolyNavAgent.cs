// Stand-in for PolyNav's PolyNavAgent (2D polygon navigation): only the component type is used.
using UnityEngine;

public class PolyNavAgent : MonoBehaviour
{
}
