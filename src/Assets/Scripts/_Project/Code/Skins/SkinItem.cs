/*
 * Base skin asset identified by an inspector-set asset ID string.
 */
using UnityEngine;

public class SkinItem : ScriptableObject
{
    public string AssetID => _assetID;

    [SerializeField] private string _assetID;
}
