// A plain stand-in for TextMeshPro, not the real one.
using UnityEngine;

namespace TMPro;

public class TMP_Text : MonoBehaviour
{
    public string text;
}
