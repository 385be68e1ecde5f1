/*
 * Each frame scales a light's intensity, and either its spot angle or its point range, by the
 * parent Energy total divided by decayRate, then adds fixed offsets.
 */
using UnityEngine;

public class LightController : MonoBehaviour
{
    public float decayRate = 2;
    public float rangeOffset = 0;
    public float intensityOffset = 0;

    Energy energy;
    Light thisLight;

    float originalAngle;
    float originalIntensity;
    float originalRange;

    // Start is called before the first frame update
    void Start()
    {
        thisLight = GetComponent<Light>();
        energy = GetComponentInParent<Energy>();
        originalIntensity = thisLight.intensity;

        if (thisLight.type == LightType.Spot)
        {
            // Only the value matching the light's type is captured; other types get only intensity
            // scaling.
            originalAngle = thisLight.spotAngle;
        }
        else if (thisLight.type == LightType.Point)
        {
            originalRange = thisLight.range;
        }
    }

    void LightDecay(float decay)
    {
            // With originalIntensity 2, energy total 4, decayRate 2 and no offset, intensity
            // becomes 2 × 2 + 0 = 4.
            thisLight.intensity = (originalIntensity * (energy.GetEnergyTotal() / decayRate) + intensityOffset);
        if (thisLight.type == LightType.Spot)
        {
            // The spot angle reuses rangeOffset, not a separate angle offset.
            thisLight.spotAngle = (originalAngle * (energy.GetEnergyTotal() / decayRate) + rangeOffset);
        }
        if (thisLight.type == LightType.Point)
        {
            thisLight.range = (originalRange * (energy.GetEnergyTotal() / decayRate) + rangeOffset);
        }
    }

    // Update is called once per frame
    void Update()
    {
        LightDecay(decayRate);
    }
}
