/*
 * A subclass of EnemyCluster that adds no members of its own.
 */
using UnityEngine;

public class EnemyClusterAsteroid : EnemyCluster
{
}
