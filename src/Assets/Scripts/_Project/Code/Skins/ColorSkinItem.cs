/*
 * A skin item that also carries an inspector-set color.
 */
using UnityEngine;

public class ColorSkinItem : SkinItem
{
    public Color Color => _color;

    [SerializeField] private Color _color;
}
