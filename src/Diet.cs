/*
 * Lists the four diets a creature can have; a default Diet is Omnivore.
 */
namespace DorteRel.Reborn
{
    public enum Diet { Omnivore, Herbivore, Carnivore, Insectivore }
}
