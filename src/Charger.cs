/*
 * Holds editable charge settings, a capacity of 100 and a charge time of 5, plus a pick-up flag,
 * with no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class Charger : MonoBehaviour {
    public bool isPickUp;
    public float chargeCapacity = 100.0f;
    public float chargeTime = 5.0f;
}
