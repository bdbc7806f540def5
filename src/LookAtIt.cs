/*
 * Each frame, turns this object to face the object carrying PlayerControl, found once in Start.
 */
using UnityEngine;

public class LookAtIt : MonoBehaviour
{
    private Transform Player;

    void Start()
    {
        Player = FindAnyObjectByType<PlayerControl>().transform;
    }

    void Update()
    {
        transform.LookAt(Player.position);
    }
}
