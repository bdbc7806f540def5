/*
 * Enemy subclass that only finds and caches its TargetIndicator child on start.
 */
using UnityEngine;

public class EnemyEnd : Enemy
{
    void Start()
    {
        TargetIndicator = transform.Find("TargetIndicator").gameObject;
    }

    void Update()
    {

    }
    void FixedUpdate()
    {
        
    }
}
