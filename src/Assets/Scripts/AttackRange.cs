/*
 * Static checks for whether a target lies within an attacker's sphere or frontal cone.
 */
using UnityEngine;

// 服务器端重做本机端的命中判定，目标不在范围内时命令什么都不做
public static class AttackRange
{
    // 目标存在、不是攻击者自己，且在攻击者的半径内
    public static bool InRadius(Transform attacker, GameObject target, float radius)
    {
        if (target == null || target == attacker.gameObject)
        {
            return false;
        }

        // Matching uses colliders on the target object itself, so a target whose collider touches
        // the sphere counts even if its center lies outside.
        Collider[] colliders = Physics.OverlapSphere(attacker.position, radius);
        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i].gameObject == target)
            {
                return true;
            }
        }
        return false;
    }

    // 目标在攻击者的半径内，且在攻击者前方的攻击角度内
    public static bool InCone(Transform attacker, GameObject target, float radius, float angle)
    {
        // angle is the full cone width: 90 accepts targets within 45 degrees of forward, measured
        // on the unflattened vector.
        return InRadius(attacker, target, radius) && Vector3.Angle(attacker.forward, target.transform.position - attacker.position) < angle / 2.0f;
    }
}
