/*
 * Holds a level's spawn point Transform, assigned in the Inspector.
 */
using UnityEngine;

public class Level : MonoBehaviour
{
    public Transform Spawnpoint;
}
