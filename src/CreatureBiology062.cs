/*
 * Lists the heritable traits, body-part functions and movement modes that describe a creature,
 * each numbered by position from zero.
 */
using UnityEngine;

namespace DorteRel.Reborn
{
    public enum GeneLocus { Stride, Senses, Metabolism, Foraging, Defence, Fertility, Climate, BodySize }
    public enum LifePartFunction
    {
        Decorative, Leg, Eye, Ear, PlantMouth, MeatJaw, Wing, Armour, Weapon, DigestiveOrgan, OmnivoreMouth
    }
    public enum CreatureMovementMode062 { Ground, Flight, Swimming }
}
