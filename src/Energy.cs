using System.Collections;
using UnityEngine;

/// <summary>
/// Energy that drains at a steady rate; an unused Charger touched refills it by its capacity over
/// its charge time, never above the maximum.
/// </summary>
public class Energy : MonoBehaviour
{
    public float maxEnergy = 100.0f;
    public float drainRate = 1.0f;
    public float energy;

    void Start()
    {
        energy = maxEnergy;
    }

    void Update()
    {
        energy = Mathf.Max(energy - drainRate * Time.deltaTime, 0.0f);
    }

    /// <summary>
    /// The energy left as a fraction of the maximum, 0 to 1.
    /// </summary>
    public float GetEnergyTotal()
    {
        return energy / maxEnergy;
    }

    void OnTriggerEnter(Collider other)
    {
        Charger charger = other.GetComponent<Charger>();
        if (charger != null && !charger.isPickUp)
        {
            charger.isPickUp = true;
            StartCoroutine(Charge(charger.chargeCapacity, charger.chargeTime));
        }
    }

    IEnumerator Charge(float capacity, float time)
    {
        for (float elapsed = 0.0f; elapsed < time; elapsed += Time.deltaTime)
        {
            energy = Mathf.Min(energy + capacity / time * Time.deltaTime, maxEnergy);
            yield return null;
        }
    }
}
