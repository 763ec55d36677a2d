/*
 * Property attribute for fields, built from a minimum, maximum and step.
 */
using UnityEngine;

public class SnapRangeAttribute : PropertyAttribute
{
    public SnapRangeAttribute(float min, float max, float step)
    {
    }
}
