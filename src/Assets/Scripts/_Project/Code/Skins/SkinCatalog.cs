/*
 * Finds a skin by asset ID, giving the first match, or false and null when none matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkinCatalog : ScriptableObject
{
    [SerializeField] private List<SkinItem> _skins = new List<SkinItem>();

    public bool TryGetSkinByID(string id, out SkinItem skin)
    {
        skin = _skins.Find(item => item.AssetID == id);
        return skin != null;
    }
}
