/*
 * Holds a refill's ball count and optional shell and paint skins, set in the inspector and
 * read-only.
 */
using UnityEngine;

public class FillBall : MonoBehaviour
{
    public int FillAmount => _fillAmount;
    public ColorSkinItem ShellSkin => _shellSkin;
    public ColorSkinItem PaintSkin => _paintSkin;

    [SerializeField] private int _fillAmount;
    [SerializeField] private ColorSkinItem _shellSkin;
    [SerializeField] private ColorSkinItem _paintSkin;
}
