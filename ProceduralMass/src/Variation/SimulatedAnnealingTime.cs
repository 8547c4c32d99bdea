/*
 * Runs a simulated-annealing search that grows a building on a parcel by inserting, removing,
 * moving and scaling rectangles. Each iteration draws an action from four base weights plus the
 * special operations the energy items proposed last time. It applies the action, re-rotates and
 * snaps the affected shapes, then scores the building. Worse results are kept with Metropolis
 * probability; otherwise the change is undone from a snapshot. The loop runs until a goal energy
 * or a time limit is reached, and a longer fail limit aborts with null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using SlimDX;

using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Utility;
using System.Xml;
using System.Diagnostics;
using ProceduralMass.Variation.EnergyItems;

namespace ProceduralMass.Variation
{
    // 最后的条件是特定能量要求 or Time Limit
    public class SimulatedAnnealingTime : SimulatedAnnealing
    {
        /// <summary>
        /// When above zero, the search runs until the energy falls below this value and StopTime is
        /// ignored.
        /// </summary>
        public float GoalEnergy;
        /// <summary>
        /// Milliseconds to run when GoalEnergy is not positive.
        /// </summary>
        public int StopTime = 20000;
        /// <summary>
        /// Milliseconds after which Generate gives up and returns null, whichever stopping rule is
        /// active.
        /// </summary>
        public int FailTime = 100000;
        /// <summary>
        /// Restarted at the start of every Generate, so one instance should not run two searches at
        /// once.
        /// </summary>
        public Stopwatch sw = new Stopwatch();
        /// <summary>
        /// The do-while makes at least one proposal before either stopping rule is checked. The
        /// loop continues while P is at least GoalEnergy when a goal is set, and otherwise until
        /// StopTime elapses.
        /// </summary>
        public override MassBuilding Generate(Parcel parcel)
        {
            StreamWriter writer = null;
            int count = 0;
            // When a log name is set, each accepted step appends "T,P" to a CSV and saves the
            // building as a numbered XML file.
            if (!String.IsNullOrEmpty(logFilename))
            {
                writer = new StreamWriter(logFilename + ".csv");
            }

            List<SpecialOperation> bestOperation = new List<SpecialOperation>();
            // Index 0 is insert, 1 remove, 2 move and 3 scale, matching the action codes.
            float[] bestWeights = new float[4];
            for (int i = 0; i < 4; ++i)
            {
                bestWeights[i] = InitWeight[i];
            }

            List<SpecialOperation> possibleOperation = new List<SpecialOperation>();
            float[] possibleWeights = new float[4];

            MassBuilding building = new MassBuilding();
            // Starting P at 100 makes the first proposal's comparison run against 100. T starts at
            // 0.05 and cools only when a worse state is accepted.
            float lastE = 100.0f, P = 100.0f, T = 0.05f;

            sw.Restart();

            do
            {
                // Generate Proposal Solution
                MassShape proposalShape = null;
                // The draw covers the base weights plus the weights of the special operations from
                // the last energy pass.
                float sum = bestWeights.Sum() + bestOperation.Sum(o => o.Weight);
                int action = 0; // 0 insert, 1 remove, 2 move, 3 scale, -1 special operation
                SpecialOperation spe = null;
                // An empty building always inserts, because there is nothing to remove, move or
                // scale.
                if (building.Shapes.Count > 0)
                {
                    // Roulette draw. Example: weights 1,1,1,1 plus one special weight 0.5 give sum
                    // 4.5. A draw of 2.3 becomes -0.7 at index 2 (move); a draw of 4.2 is left
                    // with 0.2 and picks the special operation.
                    var selected = (float)rand.NextDouble() * sum;
                    for (int i = 0; i < 4; ++i)
                    {
                        selected -= bestWeights[i];
                        if (selected < 0.0f)
                        {
                            action = i;
                            break;
                        }
                    }
                    // If rounding leaves the draw non-negative after every special operation too,
                    // action stays 0 and an insert is made.
                    if (selected >= 0.0f)
                    {
                        for (int i = 0; i < bestOperation.Count; ++i)
                        {
                            selected -= bestOperation[i].Weight;
                            if (selected < 0.0f)
                            {
                                action = -1;
                                spe = bestOperation[i];
                                break;
                            }
                        }
                    }
                }

                float oldx = 0, oldy = 0, oldsizex = 0, oldsizey = 0;
                // Snapshot of every shape's position, sizes and rotation, restored by index when
                // the step is rejected. It relies on every shape being a MassRectangle.
                float[,] buildingInformation = new float[building.Shapes.Count, 5];
                for (int i = 0; i < building.Shapes.Count; ++i)
                {
                    var shape = building.Shapes[i] as MassRectangle;
                    buildingInformation[i, 0] = shape.X;
                    buildingInformation[i, 1] = shape.Y;
                    buildingInformation[i, 2] = shape.Size1;
                    buildingInformation[i, 3] = shape.Size2;
                    buildingInformation[i, 4] = shape.Rotation;
                }
                int proposalIndex = -1;
                switch (action)
                {
                    case 0: // insert
                        proposalShape = GenerateShape(parcel);
                        building.AddShape(proposalShape, false);
                        // Rotate returns the shapes it changed. The proposal is snapped first,
                        // then the others, so they snap against its new place.
                        var relatedShapes = Rotate(building, parcel);
                        Snap(building, proposalShape, parcel);
                        foreach (var shape in relatedShapes)
                        {
                            if (shape != proposalShape)
                            {
                                Snap(building, shape, parcel);
                            }
                        }
                        break;
                    case 1: // remove
                        // proposalIndex keeps the removed shape's slot so a rejection can reinsert
                        // it there and keep the snapshot order.
                        proposalIndex = rand.Next(building.Shapes.Count);
                        proposalShape = building.Shapes[proposalIndex];
                        building.RemoveShape(proposalShape);
                        relatedShapes = Rotate(building, parcel);
                        foreach (var shape in relatedShapes)
                        {
                            Snap(building, shape, parcel);
                        }
                        break;
                    case 2: // move
                        proposalShape = building.Shapes[rand.Next(building.Shapes.Count)];
                        oldx = proposalShape.X;
                        oldy = proposalShape.Y;
                        oldsizex = proposalShape.Scaling.X;
                        oldsizey = proposalShape.Scaling.Y;
                        if (rand.Next(2) == 0)
                        {
                            // Moves the chosen coordinate a ChangeRatio fraction toward a random
                            // target kept sizeMin inside the parcel bounds. Example: ratio 0.5,
                            // old x 10, target 20 gives 15.
                            proposalShape.X = oldx + ChangeRatio * ((float)(rand.NextDouble() * (parcel.XMax - sizeMin - (parcel.XMin + sizeMin)) + (parcel.XMin + sizeMin)) - oldx);
                        }
                        else
                        {
                            proposalShape.Y = oldy + ChangeRatio * ((float)(rand.NextDouble() * (parcel.YMax - sizeMin - (parcel.YMin + sizeMin)) + (parcel.YMin + sizeMin)) - oldy);
                        }
                        relatedShapes = Rotate(building, parcel);
                        Snap(building, proposalShape, parcel);
                        foreach (var shape in relatedShapes)
                        {
                            if (shape != proposalShape)
                            {
                                Snap(building, shape, parcel);
                            }
                        }
                        break;
                    case 3: // scale
                        proposalShape = building.Shapes[rand.Next(building.Shapes.Count)];
                        oldx = proposalShape.X;
                        oldy = proposalShape.Y;
                        oldsizex = proposalShape.Scaling.X;
                        oldsizey = proposalShape.Scaling.Y;
                        if (rand.Next(2) == 0)
                        {
                            // Scales one axis a ChangeRatio fraction toward a freshly generated
                            // size.
                            proposalShape.Scaling = new Vector2(oldsizex + ChangeRatio * (GenerateSize() - oldsizex), proposalShape.Scaling.Y);
                        }
                        else
                        {
                            proposalShape.Scaling = new Vector2(proposalShape.Scaling.X, oldsizey + ChangeRatio * (GenerateSize() - oldsizey));
                        }
                        relatedShapes = Rotate(building, parcel);
                        Snap(building, proposalShape, parcel);
                        foreach (var shape in relatedShapes)
                        {
                            if (shape != proposalShape)
                            {
                                Snap(building, shape, parcel);
                            }
                        }
                        break;

                    case -1:
                        // action takes the operation's base code so the rejection branch undoes it
                        // like a plain insert or remove.
                        action = spe.OP;
                        switch (spe.OP)
                        {
                            case 0: // insert
                                proposalShape = MassShape.Create(MassShapeType.Rectangle);
                                proposalShape.X = spe.Position.X;
                                proposalShape.Y = spe.Position.Y;
                                proposalShape.Z = 0.0f;
                                // Floors are drawn from the min/avg/max settings and rounded, and
                                // the height is floors times floorHeight. Position, rotation and
                                // sizes come from the proposal.
                                proposalShape.Floors = (int)Math.Round(RandomGenerator.RandomMMM(fAvg, fMin, fMax, 2.0));
                                proposalShape.Height = proposalShape.Floors * floorHeight;
                                proposalShape.Color = color;
                                proposalShape.Rotation = spe.Rotation;
                                (proposalShape as MassRectangle).Size1 = spe.Size.Width;
                                (proposalShape as MassRectangle).Size2 = spe.Size.Height;
                                building.AddShape(proposalShape, false);
                                relatedShapes = Rotate(building, parcel);
                                Snap(building, proposalShape, parcel);
                                foreach (var shape in relatedShapes)
                                {
                                    if (shape != proposalShape)
                                    {
                                        Snap(building, shape, parcel);
                                    }
                                }
                                break;
                            case 1: // remove
                                // The stored Index must still be valid for the current shape list;
                                // insert proposals carry -1 and never reach this case.
                                proposalIndex = spe.Index;
                                proposalShape = building.Shapes[proposalIndex];
                                building.RemoveShape(proposalShape);
                                relatedShapes = Rotate(building, parcel);
                                foreach (var shape in relatedShapes)
                                {
                                    Snap(building, shape, parcel);
                                }
                                break;
                            case 2: // move
                                proposalShape = building.Shapes[spe.Index];
                                oldx = proposalShape.X;
                                oldy = proposalShape.Y;
                                oldsizex = proposalShape.Scaling.X;
                                oldsizey = proposalShape.Scaling.Y;
                                if (rand.Next(2) == 0)
                                {
                                    // Moves toward the proposed position by the same ChangeRatio
                                    // fraction as a random move.
                                    proposalShape.X = oldx + ChangeRatio * (spe.Position.X - oldx);
                                }
                                else
                                {
                                    proposalShape.Y = oldy + ChangeRatio * (spe.Position.Y - oldy);
                                }
                                relatedShapes = Rotate(building, parcel);
                                Snap(building, proposalShape, parcel);
                                foreach (var shape in relatedShapes)
                                {
                                    if (shape != proposalShape)
                                    {
                                        Snap(building, shape, parcel);
                                    }
                                }
                                break;
                            case 3: // scale
                                proposalShape = building.Shapes[spe.Index];
                                oldx = proposalShape.X;
                                oldy = proposalShape.Y;
                                oldsizex = proposalShape.Scaling.X;
                                oldsizey = proposalShape.Scaling.Y;
                                if (rand.Next(2) == 0)
                                {
                                    proposalShape.Scaling = new Vector2(oldsizex + ChangeRatio * (spe.Size.Width - oldsizex), proposalShape.Scaling.Y);
                                }
                                else
                                {
                                    proposalShape.Scaling = new Vector2(proposalShape.Scaling.X, oldsizey + ChangeRatio * (spe.Size.Height - oldsizey));
                                }
                                relatedShapes = Rotate(building, parcel);
                                Snap(building, proposalShape, parcel);
                                foreach (var shape in relatedShapes)
                                {
                                    if (shape != proposalShape)
                                    {
                                        Snap(building, shape, parcel);
                                    }
                                }
                                break;
                        }
                        break;
                }

                possibleOperation.Clear();
                possibleOperation.AddRange(bestOperation);

                for (int i = 0; i < 4; ++i)
                {
                    possibleWeights[i] = bestWeights[i];
                }
                // The operations and weights are cleared and reset to InitWeight before the energy
                // pass, so the next draw sees only what this pass passes back.
                bestOperation.Clear();
                // Energy Function
                for (int i = 0; i < 4; ++i)
                {
                    bestWeights[i] = InitWeight[i];
                }
                // The previous energy is kept before P is replaced, for the acceptance test.
                lastE = P;
                P = CalEnergy(building, parcel, bestOperation, bestWeights);

                // Accept or not
                bool flag = true;
                // An equal or lower energy is always accepted without changing T.
                if (P <= lastE)
                {

                }
                else
                {
                    // Metropolis probability. Example: lastE 0.30, P 0.31, T 0.05 give exp(-0.2),
                    // about 0.82.
                    var findP = Math.Exp((lastE - P) / T);
                    // An infinite energy is always rejected. Accepting a worse state cools T by 2
                    // percent.
                    if (P != float.PositiveInfinity && rand.NextDouble() <= findP)
                    {
                        // accept
                        T *= 0.98f;
                    }
                    else
                    {
                        // decline
                        switch (action)
                        {
                            // Undoes the structural change; move and scale need only the field
                            // restore below.
                            case 0: // remove
                                building.RemoveShape(proposalShape);
                                break;
                            case 1: // add
                                building.InsertShape(proposalIndex, proposalShape, false);
                                break;
                        }
                        // After the undo, the shape count and order match the snapshot, so indices
                        // line up.
                        for (int i = 0; i < building.Shapes.Count; ++i)
                        {
                            var shape = building.Shapes[i] as MassRectangle;
                            shape.X = buildingInformation[i, 0];
                            shape.Y = buildingInformation[i, 1];
                            shape.Size1 = buildingInformation[i, 2];
                            shape.Size2 = buildingInformation[i, 3];
                            shape.Rotation = buildingInformation[i, 4];
                        }
                        bestOperation.Clear();
                        for (int i = 0; i < 4; ++i)
                        {
                            bestWeights[i] = InitWeight[i];
                        }
                        // Energy is recomputed on the restored building so P and the next draw's
                        // operations and weights match it.
                        P = CalEnergy(building, parcel, bestOperation, bestWeights);
                        flag = false;
                    }
                }
                // Only accepted steps are logged. The XML counter advances once per logged step.
                if (flag)
                {
                    if (writer != null)
                    {
                        writer.Write(T);
                        writer.Write(",");
                        writer.WriteLine(P);
                        ++count;
                        var tempFileName = logFilename + "_" + count + ".xml";
                        var doc = new XmlDocument();
                        var xn = doc.AppendChild(doc.CreateElement("MassBuildings"));
                        xn.AppendChild(building.Save(doc, tempFileName));
                        doc.Save(tempFileName);
                    }
                }
                // The fail limit is checked every iteration, including when the goal energy is
                // still unmet.
                if (sw.ElapsedMilliseconds >= FailTime)
                {
                    sw.Stop();
                    if (writer != null)
                    {
                        writer.Close();
                    }
                    return null;
                }
            }
            while (GoalEnergy > 0 ? P >= GoalEnergy : sw.ElapsedMilliseconds < StopTime);
            sw.Stop();
            if (writer != null)
            {
                writer.Close();
            }
            return building;
        }
        /// <summary>
        /// Weighted sum of all energy items, ignoring their proposed operations. Each Calculate
        /// still shifts an item's saved old/new state.
        /// </summary>
        public float CalEnergy(MassBuilding building, Parcel parcel)
        {
            // Energy Function
            float[] weights = new float[4];
            SpecialOperation operation;
            float ret = 0.0f;
            foreach (var energy in Energies)
            {
                // Items use this link for the shared random source and size generator when
                // building proposals.
                energy.SA = this;
                // Every item receives a fresh zero-filled weights array, and its proposed
                // operation is discarded.
                ret += energy.Calculate(building, parcel, out operation, weights) * energy.Weight;
            }
            return ret;
        }
    }
}
