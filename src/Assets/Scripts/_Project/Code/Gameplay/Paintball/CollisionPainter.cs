/*
 * Leaves a paint mark at a ball's first contact point, facing along the normal, parented to the
 * struck object and tinted with the Paintball's paint color on the same object.
 */
using UnityEngine;

public class CollisionPainter : MonoBehaviour
{
    [SerializeField] private Renderer _markPrefab;

    public void Paint(Collision collision)
    {
        var contact = collision.GetContact(0);
        var mark = Instantiate(_markPrefab);
        mark.transform.SetParent(collision.transform);
        mark.transform.position = contact.point;
        mark.transform.forward = contact.normal;

        var mpb = new MaterialPropertyBlock();
        mpb.SetColor(Shader.PropertyToID("_BaseColor"), GetComponent<Paintball>().PaintColor);
        mark.SetPropertyBlock(mpb);
    }
}
