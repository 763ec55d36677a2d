/*
 * Exposes the skin catalog through a static Instance, which each Awake overwrites with that
 * component.
 */
using UnityEngine;

public class Skins : MonoBehaviour
{
    public static Skins Instance { get; private set; }

    public SkinCatalog AllSkins => _allSkins;

    [SerializeField] private SkinCatalog _allSkins;

    private void Awake()
    {
        Instance = this;
    }
}
