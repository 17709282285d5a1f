/*
 * An empty component type: it declares no fields and runs no code.
 */
using UnityEngine;

public class MinimapCamera : MonoBehaviour
{
}
