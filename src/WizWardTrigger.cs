/*
 * Forwards each trigger contact on a ward child to the parent WizWard, with this child's position
 * and slot index.
 */
using UnityEngine;

public class WizWardTrigger : MonoBehaviour 
{
    private WizWard wizWard;
    public int order;

    private void Start ()
    {
        wizWard = GetComponentInParent<WizWard>();
    }

    private void OnTriggerEnter(Collider other)
    {
        wizWard.SetTriggerEnter(other, transform.position, order);
    }
}
