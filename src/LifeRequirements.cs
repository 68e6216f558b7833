/*
 * Holds a life form's habitat limits. Validate clamps each one to a fixed range and keeps each
 * maximum at or above its minimum.
 */
using UnityEngine;

namespace DorteRel.Reborn
{
    [System.Serializable]
    public class LifeRequirements
    {
        public void Validate()
        {
            pressureMin = Mathf.Clamp(pressureMin, 0, 1000);
            // pressureMax is clamped after pressureMin, so min 300 with max 200 becomes max 300.
            pressureMax = Mathf.Clamp(pressureMax, pressureMin, 1000);
            oxygenMin = Mathf.Clamp(oxygenMin, 0, 100);
            carbonMax = Mathf.Clamp(carbonMax, 0, 100);
            waterMin = Mathf.Clamp(waterMin, 0, 100);
            tempMin = Mathf.Clamp(tempMin, -150, 150);
            // tempMin is clamped first, so tempMax is never below it.
            tempMax = Mathf.Clamp(tempMax, tempMin, 150);
            requiredGas = Mathf.Clamp(requiredGas, 0, 6);
            requiredGasMin = Mathf.Clamp(requiredGasMin, 0, 100);
        }

        public int oxygenMin = 15;
        public int carbonMax = 3;
        public int waterMin = 15;
        public int tempMin = 0;
        public int tempMax = 45;
        public int requiredGas = 1;
        public int requiredGasMin = 0;
        public int pressureMin = 50;
        public int pressureMax = 200;
    }
}
