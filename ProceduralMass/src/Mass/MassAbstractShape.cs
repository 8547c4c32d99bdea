/*
 * Abstract base for a shape's symbolic model: the shape's points, lines, constraint list and the
 * naming of solver variables. UpdateShape binds the model to a MassShape, OnMassChanged reacts to
 * edits, and GenerateConstraints produces the QuadraticConstraint list.
 */
using System.Collections.Generic;
using SlimDX;
using ILNumerics;
using ProceduralMass.Optimization;
using ProceduralMass.Mass.Shape;
using System.ComponentModel;

namespace ProceduralMass.Mass
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public abstract class MassAbstractShape
    {
        public MassPoint[] Points { get; protected set; }
        public MassAbstractLine[] Lines { get; protected set; }


        [Browsable(false)]
        public MassShape Shape { get; protected set; }

        public abstract void UpdateShape(MassShape shape);

        public abstract void OnMassChanged();

        public abstract List<QuadraticConstraint> GenerateConstraints();

        /// <summary>
        /// Appends Shape.ID to the given name, so the same base name gives a distinct variable for
        /// each shape. Shape must already be set through UpdateShape, otherwise reading Shape.ID
        /// throws.
        /// </summary>
        public string GetVar(string value)
        {
            return value + Shape.ID;
        }

        public abstract string[] GetVars();
        public abstract int GetPointIndex(int value);
        public abstract int GetLineIndex(int value);
        public abstract string[] GetPointVar(int index, string str, out int[] sign);
        public abstract int GetLinePointIndex(int lineIndex);
        public abstract bool GetLineCCW(int lineIndex);
        public abstract string[] GetLineDirVar(int index, string str, out int[] sign);
    }
}
