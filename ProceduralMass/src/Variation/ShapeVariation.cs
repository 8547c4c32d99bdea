/*
 * Holds a building, a shape graph and a Random instance created once per object.
 */
using System;
using ProceduralMass.Utility.Geometry;
using ProceduralMass.Mass;

namespace ProceduralMass.Variation
{
    public class ShapeVariation
    {
        public MassBuilding Building { get; set; }
        public ShapeGraph Graph { get; set; }
        Random rand = new Random();
    }
}
