/*
 * A serializable pairing of a supply kind with a float amount.
 */
using System;

namespace DorteRel.Reborn
{
    [Serializable]
    public class SupplyStack
    {
        public Supply kind;
        public float amount;
    }
}
