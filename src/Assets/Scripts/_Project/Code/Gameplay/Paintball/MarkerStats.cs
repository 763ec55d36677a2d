/*
 * Holds a marker's loader capacity and shot speed as read-only, inspector-set asset values.
 */
using UnityEngine;

public class MarkerStats : ScriptableObject
{
    public int LoaderCapacity => _loaderCapacity;
    public float ShotSpeed => _shotSpeed;

    [SerializeField] private int _loaderCapacity;
    [SerializeField] private float _shotSpeed;
}
