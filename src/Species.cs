/*
 * Lists the species of living things, with Human first at 0 and Iguanodon last at 58; Count (59) is
 * the number of species.
 */
using UnityEngine;

namespace DorteRel.Reborn
{
    /// <summary>
    /// With 59 species before Count, a named Species lies from 0 to 58; an int outside that range can still be
    /// cast in, and it then matches no name.
    /// </summary>
    public enum Species
    {
        Human, Deer, Wolf, Sheep, Chicken, Rabbit, Bear, Boar, Dinosaur,
        Turtle, Fox, Cow, Horse, Goat, Elephant, Giraffe, Zebra, Bison,
        Lion, Tiger, Leopard, Hyena, Mammoth, Smilodon, Ostrich, Duck,
        Goose, Eagle, Owl, Raven, Parrot, Triceratops, Stegosaurus,
        Brachiosaurus, Velociraptor, Allosaurus, Ankylosaurus,
        Tyrannosaurus, Archaeopteryx, Rhinoceros, Hippopotamus,
        Camel, Moose, Antelope, Cheetah, Jaguar, RedPanda, Penguin,
        Flamingo, Peacock, Falcon, Pelican, Woodpecker, Diplodocus,
        Parasaurolophus, Pachycephalosaurus, Carnotaurus, Spinosaurus,
        Iguanodon, Count
    }

}
