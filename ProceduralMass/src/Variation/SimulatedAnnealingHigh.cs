/*
 * Builds a mass building for a parcel by simulated annealing, splitting blocks into a low base
 * group and a tall tower group by floor count. SetSample must run first: it reads a sample
 * building, records for each group the mean, population variance, minimum and maximum of block
 * position, side length and floors, and counts how often each snapped rotation step occurs. It
 * then passes the sample to every energy item. Generate repeatedly adds, deletes, moves or
 * rescales one rectangle, drawing new values from those statistics. It scores each result and
 * keeps or rolls back the change by the Metropolis rule, until the energy falls below 0.05 or 5000
 * steps have run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SlimDX;

using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Utility;

using System.IO;
using System.Xml;
using System.Diagnostics;

namespace ProceduralMass.Variation
{
    /// <summary>
    /// Two-group annealer: every statistic used to draw new blocks exists once for the base group
    /// and once for the tower group, and the group is chosen per proposal.
    /// </summary>
    public class SimulatedAnnealingHigh : SimulatedAnnealing
    {
        /// <summary>
        /// The maximum floor number of base part, smaller than this would be base part, otherwise should be tower part
        /// </summary>
        public int BaseMaxFloor { get; set; }

        /// <summary>
        /// Count of sample blocks with at most BaseMaxFloor floors, rebuilt by SetSample.
        /// </summary>
        protected int numberBase;
        /// <summary>
        /// Count of sample blocks with more than BaseMaxFloor floors, rebuilt by SetSample.
        /// </summary>
        protected int numberTower;

        #region Average Score
        // score: average value
        protected float xAvgBase, xVarBase;
        /// <summary>
        /// Means and variances are population values (sum of squared deviations divided by the
        /// count). The min and max fields bound the draws made in GenerateShape and GenerateSize.
        /// </summary>
        protected float yAvgBase, yVarBase;
        protected float xMaxBase, xMinBase;
        protected float yMaxBase, yMinBase;
        /// <summary>
        /// Side statistics pool Size1 and Size2 of every block in the group, so each block
        /// contributes two samples. sizeMinBase also serves as the inset from the parcel edges when
        /// placing a base block.
        /// </summary>
        public float sizeAvgBase, sizeVarBase;
        public float sizeMaxBase, sizeMinBase;

        /// <summary>
        /// Tower counterparts of the base statistics, filled from blocks with more than
        /// BaseMaxFloor floors.
        /// </summary>
        protected float xAvgTower, xVarTower;
        protected float yAvgTower, yVarTower;
        protected float xMaxTower, xMinTower;
        protected float yMaxTower, yMinTower;
        /// <summary>
        /// sizeMinTower also insets tower block positions from the parcel edges.
        /// </summary>
        public float sizeAvgTower, sizeVarTower;
        public float sizeMaxTower, sizeMinTower;

        // score: average value
        protected float fAvgBase, fVarBase;
        #endregion

        #region temporarily
        /// <summary>
        /// Floor range per group, passed as the min and max bounds when a new block's floor count
        /// is drawn.
        /// </summary>
        protected float fMaxBase, fMinBase;
        protected float fAvgTower, fVarTower;
        protected float fMaxTower, fMinTower;

        #endregion

        /// <summary>
        /// Starts with BaseMaxFloor at 10, so a block with 10 floors or fewer counts as base.
        /// </summary>
        public SimulatedAnnealingHigh()
        {
            // Change this before calling SetSample, because SetSample classifies blocks with it.
            this.BaseMaxFloor = 10;
        }

        /// <summary>
        /// Use the building as a sample 
        /// </summary>
        /// <param name="building"></param>
        public void SetSample(MassBuilding building, Parcel parcel)
        {
            // Kept so that the energy items receive the same sample at the end of this method.
            sample = building;

            // value we only calcualte one time
            numberBase = 0;
            // Rotation histogram: keys are snapped 15-degree step indices and values are block
            // counts. It is cleared here so repeated SetSample calls don't accumulate.
            this.rotationValue.Clear();

            // The first block's color is reused for every generated block, so the sample must hold
            // at least one shape or this throws.
            color = building.Shapes[0].Color;

            // temporary value, for calculate in next step
            #region Base Part
            List<float> listX = new List<float>(), listY = new List<float>(), listSize = new List<float>();
            List<int> listFloor = new List<int>();

            // First pass: collect only blocks with Floors <= BaseMaxFloor.
            foreach (MassShape shape in sample.Shapes)
            {
                if (shape.Floors <= BaseMaxFloor)
                {
                    // Every shape is cast to MassRectangle below, so a non-rectangle shape in the
                    // sample throws InvalidCastException.
                    listX.Add(shape.X);
                    listY.Add(shape.Y);
                    listFloor.Add(shape.Floors);
                    this.numberBase++;

                    // The angle is snapped separately against each parcel angle, and the parcel
                    // angle with the smallest snapping error wins.
                    List<float> angles = parcel.GetAngles();
                    List<int> indexs = new List<int>();
                    List<double> abs = new List<double>();

                    foreach (float degree in angles)
                    {
                        float angle = (float)degree;
                        // The offset is folded into [0, π/2], so rotations that differ by a
                        // quarter turn give the same index. For example, rotation 0.5 minus parcel
                        // angle 0.1 gives r = 0.4.
                        double r = shape.Rotation - angle;
                        while (r < 0) r += Math.PI / 2;
                        while (r > Math.PI / 2) r -= Math.PI / 2;
                        // The offset is divided by π/12 (15 degrees) and rounded, giving an index
                        // from 0 to 6. For r = 0.4: 0.4 / 0.2618 ≈ 1.53, which rounds to 2.
                        indexs.Add((int)Math.Round(r / (Math.PI / 12)));
                        // Residual snapping error. For the example, |0.4 − 2·0.2618| ≈ 0.124. The
                        // smallest residual across parcel angles selects the index.
                        abs.Add(Math.Abs(r - indexs.Last() * Math.PI / 12));
                    }

                    // On equal residuals, IndexOf returns the first parcel angle. An empty angle
                    // list makes Min throw.
                    int curRotation = indexs[abs.IndexOf(abs.Min())];

                    // The first sighting of an index creates its entry at zero before the
                    // increment.
                    if (!this.rotationValue.ContainsKey(curRotation))
                    {
                        this.rotationValue.Add(curRotation, 0);
                    }
                    this.rotationValue[curRotation] = this.rotationValue[curRotation] + 1;

                    // Both sides go into one list. Blocks sized (10, 20) and (30, 40) give the
                    // samples 10, 20, 30, 40: mean 25 and variance (225 + 25 + 25 + 225) / 4 =
                    // 125.
                    listSize.Add(((MassRectangle)shape).Size1);
                    listSize.Add(((MassRectangle)shape).Size2);
                }
            }

            // Skipped when no block qualifies, because Average, Max and Min throw on empty
            // sequences. The base fields then keep their earlier values, or zero on first use.
            // Generate relies on fAvgBase being zero to stop drawing base blocks.
            if (listFloor.Count > 0)
            {
                xAvgBase = listX.Average();
                xVarBase = listX.Sum(x => (x - xAvgBase) * (x - xAvgBase)) / listX.Count;
                xMaxBase = listX.Max();
                xMinBase = listX.Min();

                yAvgBase = listY.Average();
                yVarBase = listY.Sum(y => (y - yAvgBase) * (y - yAvgBase)) / listY.Count;
                yMaxBase = listY.Max();
                yMinBase = listY.Min();

                sizeAvgBase = listSize.Average();
                sizeVarBase = listSize.Sum(s => (s - sizeAvgBase) * (s - sizeAvgBase)) / listSize.Count;
                sizeMaxBase = listSize.Max();
                sizeMinBase = listSize.Min();

                fAvgBase = (float)listFloor.Average();
                // fAvgBase is float, so the lambda computes in float even though the list holds
                // ints.
                fVarBase = listFloor.Sum(f => (f - fAvgBase) * (f - fAvgBase)) / listFloor.Count;
                fMaxBase = listFloor.Max();
                fMinBase = listFloor.Min();
            }
            #endregion

            #region Tower Part
            // The lists are reused for the second pass. rotationValue is not cleared, so base and
            // tower blocks share one rotation histogram.
            this.numberTower = 0;
            listX.Clear();
            listY.Clear();
            listSize.Clear();
            listFloor.Clear();
            foreach (MassShape shape in sample.Shapes)
            {
                // Strictly greater than BaseMaxFloor, so each block falls into exactly one of the
                // two passes.
                if (shape.Floors > BaseMaxFloor)
                {
                    listX.Add(shape.X);
                    listY.Add(shape.Y);
                    listFloor.Add(shape.Floors);
                    this.numberTower++;

                    List<float> angles = parcel.GetAngles();
                    List<int> indexs = new List<int>();
                    List<double> abs = new List<double>();

                    foreach (float degree in angles)
                    {
                        float angle = (float)degree;
                        double r = shape.Rotation - angle;
                        while (r < 0) r += Math.PI / 2;
                        while (r > Math.PI / 2) r -= Math.PI / 2;
                        indexs.Add((int)Math.Round(r / (Math.PI / 12)));
                        abs.Add(Math.Abs(r - indexs.Last() * Math.PI / 12));
                    }

                    int curRotation = indexs[abs.IndexOf(abs.Min())];

                    if (!this.rotationValue.ContainsKey(curRotation))
                    {
                        this.rotationValue.Add(curRotation, 0);
                    }
                    this.rotationValue[curRotation] = this.rotationValue[curRotation] + 1;

                    listSize.Add(((MassRectangle)shape).Size1);
                    listSize.Add(((MassRectangle)shape).Size2);

                }
            }

            // As in the base part, tower statistics are updated only when the sample has at
            // least one block above BaseMaxFloor floors.
            if (listFloor.Count > 0)
            {
                xAvgTower = listX.Average();
                xVarTower = listX.Sum(x => (x - xAvgTower) * (x - xAvgTower)) / listX.Count;
                xMaxTower = listX.Max();
                xMinTower = listX.Min();

                yAvgTower = listY.Average();
                yVarTower = listY.Sum(y => (y - yAvgTower) * (y - yAvgTower)) / listY.Count;
                yMaxTower = listY.Max();
                yMinTower = listY.Min();

                sizeAvgTower = listSize.Average();
                sizeVarTower = listSize.Sum(s => (s - sizeAvgTower) * (s - sizeAvgTower)) / listSize.Count;
                sizeMaxTower = listSize.Max();
                sizeMinTower = listSize.Min();

                fAvgTower = (float)listFloor.Average();
                fVarTower = listFloor.Sum(f => (f - fAvgTower) * (f - fAvgTower)) / listFloor.Count;
                fMaxTower = listFloor.Max();
                fMinTower = listFloor.Min();
            }
            #endregion

            // The storey height is taken from the first block only and multiplied back by a floor
            // count whenever a new block's Height is set.
            floorHeight = building.Shapes[0].Height / building.Shapes[0].Floors;

            // Runs last, so every statistic an energy item reads through its SA reference is
            // already updated.
            foreach (EnergyItem item in Energies)
            {
                item.SA = this;
                item.SetSample(sample, parcel);
            }
        }

        /// <summary>
        /// Runs one annealing search from an empty building. Returns the building once its energy
        /// drops below 0.05, or null after 5000 steps. SetSample must have been called first, or
        /// every statistic used for drawing is zero.
        /// </summary>
        public virtual MassBuilding Generate(Parcel parcel)
        {

            // The timers split each step into proposal selection and snapshot (sw11), mutation
            // (sw12 with its sub-parts), bookkeeping (sw13), energy evaluation (sw2) and
            // acceptance (sw3). Totals are written to timefile only on success.
            Stopwatch sw1 = new Stopwatch();
            Stopwatch sw11 = new Stopwatch();
            Stopwatch sw12 = new Stopwatch();
            Stopwatch sw121 = new Stopwatch();
            Stopwatch sw122 = new Stopwatch();
            Stopwatch sw123 = new Stopwatch();
            Stopwatch sw13 = new Stopwatch();
            Stopwatch sw2 = new Stopwatch();
            Stopwatch sw3 = new Stopwatch();
            Stopwatch sw30 = new Stopwatch();
            for(int i = 0; i < 10; i++)
            {
                sws[i] = new Stopwatch();
            }

            // When logFilename is set, each accepted step appends "T,energy" to a CSV and writes a
            // numbered XML snapshot of the building.
            StreamWriter logString = null;
            int log = 0;
            if (!string.IsNullOrEmpty(this.logFilename))
            {
                logString = new StreamWriter(this.logFilename + ".csv");
            }

            // curWeight holds the selection weights of the four basic operations (add, delete,
            // move, scale), and curSpecials holds extra weighted proposals. Both start from
            // InitWeight and an empty list.
            List<SpecialOperation> curSpecials = new List<SpecialOperation>();
            float[] curWeight = new float[4];
            for (int i = 0; i < 4; i++)
            {
                curWeight[i] = InitWeight[i];
            }

            // all the value
            List<SpecialOperation> specials = new List<SpecialOperation>();

            float[] weight = new float[4];
            MassBuilding building = new MassBuilding();
            // The corner helper is bound to the new building and parcel, so it sees every later
            // change to building.
            this.CG.Building = building;
            this.CG.Parcel = parcel;
            this.CG.AnalysisParcel();

            // Both energies start at 100, so the first evaluated state is compared against 100.
            float ePrime = 100;
            float eCur = 100;
            // Temperature starts at 0.05 and is only lowered when a worse state is accepted.
            float T = 0.05f;
            StepCount = 0;
            do
            {
                sw1.Start();
                sw11.Start();
                MassShape shape = null;
                // Roulette wheel over the four basic weights followed by the special weights. With
                // basics {1, 1, 1, 1}, one special of weight 2 and a draw of 4.5, the basics
                // reduce it to 0.5 and the special brings it to −1.5, so the special is chosen.
                float totalWeight = curWeight.Sum() + curSpecials.Sum(o => o.Weight);
                int randomFirst = 0;
                SpecialOperation randomSecond = null;
                // Corners are removed before any mutation and regenerated afterwards, so they
                // always match the current shapes.
                this.CG.RemoveCorner();

                // With no shapes, randomFirst stays 0, so the first step always adds a block.
                if (building.Shapes.Count > 0)
                {
                    float currentRandom = (float)rand.NextDouble() * totalWeight;
                    // random in four basic operation
                    for (int i = 0; i < 4; i++)
                    {
                        currentRandom -= curWeight[i];
                        if (currentRandom < 0)
                        {
                            randomFirst = i;
                            break;
                        }
                    }

                    // random in special operation
                    if (currentRandom >= 0)
                    {
                        for (int i = 0; i < curSpecials.Count; i++)
                        {
                            currentRandom -= curSpecials[i].Weight;
                            if (currentRandom < 0)
                            {
                                // −1 marks a special operation. It is replaced below by the
                                // special's own code from 0 to 3, so rollback treats special
                                // operations like basic ones.
                                randomFirst = -1;
                                randomSecond = curSpecials[i];
                                break;
                            }
                        }
                    }
                }

                // Parameter for rollback 
                float xTmp = 0, yTmp = 0, scaleXTmp = 0, scaleYTmp = 0;
                // Snapshot of X, Y, Size1, Size2 and Rotation for each shape, by index, taken
                // before the change. Rollback restores it after the shape count has been put back,
                // so indices line up.
                float[,] shapeTmp = new float[building.Shapes.Count, 5];
                for (int i = 0; i < building.Shapes.Count; i++)
                {
                    MassRectangle rec = building.Shapes[i] as MassRectangle;
                    shapeTmp[i, 0] = rec.X;
                    shapeTmp[i, 1] = rec.Y;
                    shapeTmp[i, 2] = rec.Size1;
                    shapeTmp[i, 3] = rec.Size2;
                    shapeTmp[i, 4] = rec.Rotation;
                }
                // Index of a deleted shape, so rollback can reinsert it at the same position.
                int roleIndex = -1;
                sw11.Stop();
                sw12.Start();
                sw121.Start();
                List<MassShape> changedShape;
                // basic operation
                bool isBase = rand.NextDouble() < 0.5;
                // A sample with no base blocks leaves fAvgBase at 0, so every drawn block is then
                // a tower block.
                if (fAvgBase == 0)
                {
                    isBase = false;
                }
                switch (randomFirst)
                {
                    // add
                    case 0:
                        // New block with a random position, floors, rotation and sides drawn from
                        // the chosen group.
                        shape = GenerateShape(parcel, isBase);

                        building.AddShape(shape, false);

                        sw121.Stop();
                        sw122.Start();
                        // Rotate returns the shapes it altered. The changed block is snapped
                        // first, then every other altered shape is snapped once.
                        changedShape = this.Rotate(building, parcel);
                        sw122.Stop();
                        sw123.Start();
                        this.Snap(building, shape, parcel);

                        foreach (MassShape s in changedShape)
                        {
                            if (s != shape)
                            {
                                this.Snap(building, s, parcel);
                            }
                        }
                        break;
                    // delete
                    case 1:
                        // Deletes a uniformly chosen block. The block object is kept in shape so
                        // rollback can reinsert it.
                        roleIndex = this.rand.Next(building.Shapes.Count);
                        shape = building.Shapes[roleIndex];

                        building.RemoveShape(shape);

                        sw121.Stop();
                        sw122.Start();
                        changedShape = this.Rotate(building, parcel);
                        sw122.Stop();
                        sw123.Start();

                        foreach (MassShape s in changedShape)
                        {
                            this.Snap(building, s, parcel);
                        }
                        break;
                    // move
                    case 2:
                        // xTmp and yTmp only feed the blend below. The full position is restored
                        // from shapeTmp on rollback.
                        shape = building.Shapes[this.rand.Next(building.Shapes.Count)];
                        xTmp = shape.X;
                        yTmp = shape.Y;
                        scaleXTmp = shape.Scaling.X;
                        scaleYTmp = shape.Scaling.Y;
                        if (rand.Next(2) == 0)
                        {
                            if (shape.Floors < BaseMaxFloor)
                            {
                                // The block moves ChangeRatio of the way toward a uniform target
                                // inside the parcel, inset by the group's smallest side. With xTmp
                                // = 10, target 30 and ChangeRatio 0.5, the new X is 20.
                                shape.X = xTmp + (float)ChangeRatio * ((float)(rand.NextDouble() * ((parcel.XMax - sizeMinBase) - (parcel.XMin + sizeMinBase)) + (parcel.XMin + sizeMinBase)) - xTmp);
                            }
                            else
                            {
                                shape.X = xTmp + (float)ChangeRatio * ((float)(rand.NextDouble() * ((parcel.XMax - sizeMinTower) - (parcel.XMin + sizeMinTower)) + (parcel.XMin + sizeMinTower)) - xTmp);
                            }
                        }
                        else
                        {
                            if (shape.Floors < BaseMaxFloor)
                            {
                                shape.Y = yTmp + (float)ChangeRatio * ((float)(rand.NextDouble() * ((parcel.YMax - sizeMinBase) - (parcel.YMin + sizeMinBase)) + (parcel.YMin + sizeMinBase)) - yTmp);
                            }
                            else
                            {
                                shape.Y = yTmp + (float)ChangeRatio * ((float)(rand.NextDouble() * ((parcel.YMax - sizeMinTower) - (parcel.YMin + sizeMinTower)) + (parcel.YMin + sizeMinTower)) - yTmp);
                            }
                        }

                        sw121.Stop();
                        sw122.Start();
                        changedShape = this.Rotate(building, parcel);
                        sw122.Stop();
                        sw123.Start();
                        this.Snap(building, shape, parcel);

                        foreach (MassShape s in changedShape)
                        {
                            if (s != shape)
                            {
                                this.Snap(building, s, parcel);
                            }
                        }
                        break;
                    // scale
                    case 3:
                        shape = building.Shapes[this.rand.Next(building.Shapes.Count)];
                        xTmp = shape.X;
                        yTmp = shape.Y;
                        scaleXTmp = shape.Scaling.X;
                        scaleYTmp = shape.Scaling.Y;
                        if (rand.Next(2) == 0)
                        {
                            // Scaling moves ChangeRatio of the way toward a freshly drawn side
                            // length, on one axis only, chosen by coin flip.
                            shape.Scaling = new Vector2(scaleXTmp + (float)ChangeRatio * (this.GenerateSize(shape.Floors < BaseMaxFloor) - scaleXTmp), shape.Scaling.Y);
                        }
                        else
                        {
                            shape.Scaling = new Vector2(shape.Scaling.X, scaleYTmp + (float)ChangeRatio * (this.GenerateSize(shape.Floors < BaseMaxFloor) - scaleYTmp));
                        }
                        sw121.Stop();
                        sw122.Start();
                        changedShape = this.Rotate(building, parcel);
                        sw122.Stop();
                        sw123.Start();
                        this.Snap(building, shape, parcel);

                        foreach (MassShape s in changedShape)
                        {
                            if (s != shape)
                            {
                                this.Snap(building, s, parcel);
                            }
                        }
                        break;

                    // special operation
                    case -1:

                        // The special supplies the operation code, and also the position, size,
                        // rotation or target index that the basic operations would draw at random.
                        randomFirst = randomSecond.OP;

                        switch (randomFirst)
                        {
                            // add
                            case 0:
                                shape = MassShape.Create(MassShapeType.Rectangle);
                                shape.X = randomSecond.Position.X;
                                shape.Y = randomSecond.Position.Y;
                                shape.Z = 0;
                                if (isBase)
                                {
                                    // A special add still draws its floor count from the group
                                    // statistics. Only position, rotation and sides come from the
                                    // special.
                                    shape.Floors = (int)Math.Round(RandomGenerator.RandomMMM((double)fAvgBase, fMinBase, fMaxBase, 2));
                                }
                                else
                                {
                                    shape.Floors = (int)Math.Round(RandomGenerator.RandomMMM((double)fAvgTower, fMinTower, fMaxTower, 2));
                                }
                                shape.Height = shape.Floors * floorHeight;
                                shape.Color = color;
                                shape.Rotation = randomSecond.Rotation;
                                ((MassRectangle)shape).Size1 = (float)randomSecond.Size.Width;
                                ((MassRectangle)shape).Size2 = (float)randomSecond.Size.Height;

                                building.AddShape(shape, false);

                                sw121.Stop();
                                sw122.Start();
                                changedShape = this.Rotate(building, parcel);
                                sw122.Stop();
                                sw123.Start();
                                this.Snap(building, shape, parcel);

                                foreach (MassShape s in changedShape)
                                {
                                    if (s != shape)
                                    {
                                        this.Snap(building, s, parcel);
                                    }
                                }
                                break;
                            // delete
                            case 1:
                                // The special's index must refer to the current shape list, or
                                // indexing throws.
                                roleIndex = randomSecond.Index;
                                shape = building.Shapes[roleIndex];

                                building.RemoveShape(shape);
                                sw121.Stop();
                                sw122.Start();
                                changedShape = this.Rotate(building, parcel);
                                sw122.Stop();
                                sw123.Start();

                                foreach (MassShape s in changedShape)
                                {
                                    this.Snap(building, s, parcel);
                                }
                                break;
                            // move
                            case 2:
                                shape = building.Shapes[randomSecond.Index];
                                xTmp = shape.X;
                                yTmp = shape.Y;
                                scaleXTmp = shape.Scaling.X;
                                scaleYTmp = shape.Scaling.Y;
                                if (rand.Next(2) == 0)
                                {
                                    // Same blend as a basic move, with the special's position as
                                    // the target.
                                    shape.X = xTmp + (float)ChangeRatio * (float)(randomSecond.Position.X - xTmp);
                                }
                                else
                                {
                                    shape.Y = yTmp + (float)ChangeRatio * (float)(randomSecond.Position.Y - yTmp);
                                }

                                sw121.Stop();
                                sw122.Start();
                                changedShape = this.Rotate(building, parcel);
                                sw122.Stop();
                                sw123.Start();
                                this.Snap(building, shape, parcel);

                                foreach (MassShape s in changedShape)
                                {
                                    if (s != shape)
                                    {
                                        this.Snap(building, s, parcel);
                                    }
                                }
                                break;
                            // scale
                            case 3:
                                shape = building.Shapes[randomSecond.Index];
                                xTmp = shape.X;
                                yTmp = shape.Y;
                                scaleXTmp = shape.Scaling.X;
                                scaleYTmp = shape.Scaling.Y;
                                if (rand.Next(2) == 0)
                                {
                                    // Same blend as a basic scale, with the special's width or
                                    // height as the target.
                                    shape.Scaling = new Vector2(scaleXTmp + (float)ChangeRatio * (randomSecond.Size.Width - scaleXTmp), shape.Scaling.Y);
                                }
                                else
                                {
                                    shape.Scaling = new Vector2(shape.Scaling.X, scaleYTmp + (float)ChangeRatio * (randomSecond.Size.Height - scaleYTmp));
                                }
                                sw121.Stop();
                                sw122.Start();
                                changedShape = this.Rotate(building, parcel);
                                sw122.Stop();
                                sw123.Start();
                                this.Snap(building, shape, parcel);

                                foreach (MassShape s in changedShape)
                                {
                                    if (s != shape)
                                    {
                                        this.Snap(building, s, parcel);
                                    }
                                }
                                break;
                        }


                        break;
                    default:
                        sw121.Stop();
                        sw123.Start();
                        break;

                }
                // Rebuilds corners for the mutated building before it is scored.
                this.CG.GenerateCorner();

                sw123.Stop();
                sw12.Stop();
                sw13.Start();
                // keep a copy as the special operation run later
                specials.Clear();
                specials.AddRange(curSpecials);

                // all special operation is over, can calculate new parameter
                for (int i = 0; i < weight.Length; i++)
                {
                    // save the last state
                    weight[i] = curWeight[i];
                }

                // The live proposals and weights are reset before scoring, so the next step draws
                // from InitWeight plus whatever CalEnergy puts into these two.
                curSpecials.Clear();
                for (int i = 0; i < curWeight.Length; i++)
                {
                    // revert to the init weight
                    curWeight[i] = this.InitWeight[i];
                }
                // Shifts energies so that ePrime holds the state before this step's change.
                ePrime = eCur;

                sw13.Stop();
                sw1.Stop();
                sw2.Start();
                // The new energy is computed from the mutated building. CalEnergy also receives
                // the freshly reset proposal list and weights.
                eCur = this.CalEnergy(building, parcel, curSpecials, curWeight);
                sw2.Stop();
                sw3.Start();


                bool accept = true;
                // Improvements and equal energies are always accepted. A worse state is accepted
                // with probability exp((ePrime − eCur) / T). For ePrime = 1.00, eCur = 1.01 and T
                // = 0.05, that is exp(−0.2) ≈ 0.82.
                if (eCur > ePrime)
                {
                    // at the bad enegry, be careful to break to T avoiding no solution
                    double r = Math.Exp((ePrime - eCur) / T);
                    // An infinite energy is always rejected.
                    if (eCur == float.PositiveInfinity || rand.NextDouble() > r)
                    {
                        // rollback
                        this.CG.RemoveCorner();
                        // The shape count is undone first: a block added by this step is removed
                        // and a deleted block is reinserted at its old index. Then the shapeTmp
                        // snapshot is copied back. Move and scale keep the count, so they need
                        // only the snapshot.
                        switch (randomFirst)
                        {

                            case 0:
                                building.RemoveShape(shape);
                                break;
                            case 1:
                                building.InsertShape(roleIndex, shape, false);
                                break;
                        }
                        for (int i = 0; i < building.Shapes.Count; i++)
                        {
                            MassRectangle tmp = building.Shapes[i] as MassRectangle;
                            tmp.X = shapeTmp[i, 0];
                            tmp.Y = shapeTmp[i, 1];
                            tmp.Size1 = shapeTmp[i, 2];
                            tmp.Size2 = shapeTmp[i, 3];
                            tmp.Rotation = shapeTmp[i, 4];
                        }
                        this.CG.GenerateCorner();

                        // Proposals from the rejected evaluation are discarded.
                        curSpecials.Clear();
                        for (int i = 0; i < curWeight.Length; i++)
                        {
                            curWeight[i] = this.InitWeight[i];
                        }

                        sw30.Start();
                        // An empty building (the rejected step added its first block) is scored
                        // afresh. Otherwise the previous energy is restored and ReProposal refills
                        // proposals for the restored state.
                        if (building.Shapes.Count == 0)
                        {
                            eCur = this.CalEnergy(building, parcel, curSpecials, curWeight);
                        }
                        else
                        {
                            eCur = ePrime;
                            ReProposal(building, parcel, curSpecials, curWeight);
                        }
                        sw30.Stop();
                        accept = false;
                    }
                    else
                    {
                        // Cooling happens only when a worse state is accepted. T drops by 2% each
                        // time, which makes later uphill moves less likely.
                        T *= 0.98f;
                    }
                }

                // Rejected steps are never logged, so the numbered XML files follow only accepted
                // states.
                if (accept && logString != null)
                {
                    logString.Write(T);
                    logString.Write(",");
                    logString.WriteLine(eCur);
                    log++;
                    string filename = this.logFilename + "_" + log.ToString() +".xml";
                    XmlDocument xmlFile = new XmlDocument();
                    XmlNode root = xmlFile.AppendChild(xmlFile.CreateElement("MassBuildings"));
                    root.AppendChild(building.Save(xmlFile, filename));
                    xmlFile.Save(filename);
                }

                StepCount++;
                sw3.Stop();
                // Gives up after 5000 steps. The CSV is closed and null returned, without writing
                // timing totals.
                if(this.StepCount >= 5000)
                {
                    if(logString!=null)
                        logString.Close();
                    return null;
                }
            } while (eCur >= 0.05f);

            if (this.timefile != null)
            {
                // Appends, so repeated runs add their timing blocks to the same file.
                using (StreamWriter sw = new StreamWriter(this.timefile, true))
                {
                    sw.WriteLine("sw1:{0}", sw1.ElapsedMilliseconds);
                    sw.WriteLine("sw11:{0}", sw11.ElapsedMilliseconds);
                    sw.WriteLine("sw12:{0}", sw12.ElapsedMilliseconds);
                    sw.WriteLine("sw121:{0}", sw121.ElapsedMilliseconds);
                    sw.WriteLine("sw122:{0}", sw122.ElapsedMilliseconds);
                    sw.WriteLine("sw123:{0}", sw123.ElapsedMilliseconds);
                    sw.WriteLine("sw13:{0}", sw13.ElapsedMilliseconds);
                    sw.WriteLine("sw2:{0}", sw2.ElapsedMilliseconds);
                    sw.WriteLine("sw3:{0}", sw3.ElapsedMilliseconds);
                    sw.WriteLine("sw30:{0}", sw30.ElapsedMilliseconds);
                    sw.WriteLine("stepcount:{0}", this.StepCount);
                    for (int i = 0; i < 10; i++ )
                    {
                        sw.WriteLine("sws[{0}]:{1}", i, sws[i].ElapsedMilliseconds);
                    }
                }
            }
            
            if(logString!=null)
            {
                logString.Close();
            }
            return building;
        }

        /// <summary>
        /// Draws a new rectangle for one group. The position is uniform inside the parcel bounds
        /// inset by that group's smallest side on every edge. The floor count is drawn from the
        /// group's mean, min and max, and the height follows from the floor count and floorHeight.
        /// </summary>
        protected MassShape GenerateShape(Parcel parcel, bool isBase)
        {
            MassShape shape = MassShape.Create(MassShapeType.Rectangle);

            float xMax;
            float xMin;
            float yMax;
            float yMin;

            if (isBase)
            {
                xMax = parcel.XMax - sizeMinBase;
                xMin = parcel.XMin + sizeMinBase;
                yMax = parcel.YMax - sizeMinBase;
                yMin = parcel.YMin + sizeMinBase;
                shape.X = (float)(rand.NextDouble() * (xMax - xMin) + xMin);
                shape.Y = (float)(rand.NextDouble() * (yMax - yMin) + yMin);
                shape.Floors = (int)Math.Round(RandomGenerator.RandomMMM((double)fAvgBase, fMinBase, fMaxBase, 2));
            }
            else
            {
                xMax = parcel.XMax - sizeMinTower;
                xMin = parcel.XMin + sizeMinTower;
                yMax = parcel.YMax - sizeMinTower;
                yMin = parcel.YMin + sizeMinTower;
                shape.X = (float)(rand.NextDouble() * (xMax - xMin) + xMin);
                shape.Y = (float)(rand.NextDouble() * (yMax - yMin) + yMin);
                shape.Floors = (int)Math.Round(RandomGenerator.RandomMMM((double)fAvgTower, fMinTower, fMaxTower, 2));
            }
            shape.Z = 0;
            shape.Height = shape.Floors * floorHeight;
            shape.Color = color;

            List<float> angles = parcel.GetAngles();

            // A random parcel angle plus a sampled 15-degree step from the rotation histogram. The
            // step index is scaled back to radians with π/12.
            shape.Rotation = angles[rand.Next(angles.Count)] + RandomValueFromSample(rotationValue) * (float)Math.PI / 12;

            ((MassRectangle)shape).Size1 = GenerateSize(isBase);
            ((MassRectangle)shape).Size2 = GenerateSize(isBase);

            return shape;
        }

        /// <summary>
        /// Draws one side length from the chosen group's mean, min and max side statistics.
        /// GenerateShape uses it for each side independently, and the scale operation uses it as
        /// its target.
        /// </summary>
        public float GenerateSize(bool isBase)
        {
            if (isBase)
            {
                return (float)RandomGenerator.RandomMMM((double)sizeAvgBase, sizeMinBase, sizeMaxBase, 2);
            }
            else
            {
                return (float)RandomGenerator.RandomMMM((double)sizeAvgTower, sizeMinTower, sizeMaxTower, 2);
            }
        }
    }
}
