/*
 * An empty component type; BuildRace puts one on each block's parked car.
 */
using UnityEngine;

public class NPC : MonoBehaviour
{
}
