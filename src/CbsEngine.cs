/*
 * Fills the depressions of an elevation raster step by step as accumulated rain rises, merging
 * catchments as they spill into one another. PreProces builds one catchment per local minimum with
 * its outlet level, outlet pixel, spill target, maximum volume and area, then sorts the list so
 * RainCheckPoint never decreases. Each call to GoToNextRainCheckPoint takes the first catchment,
 * sets AccRain to its checkpoint, and either retires it as a boundary catchment or merges it into
 * the catchment it spills to. The shared CbsModel holds the rasters and the catchment lists, and
 * the sort order is checked after every step. An optional result writer must be assigned before
 * PreProces for Open to reach it, and is closed through Close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.CBS.Data;

namespace LANNOLOR.CBS.Engine
{
    public class CbsEngine
    {
        /// <summary>
        /// Holds all shared state: the rasters, the sorted list of active catchments, the retired
        /// boundary catchments and AccRain.
        /// </summary>
        private readonly CbsModel _cbsModel;
	    /// <summary>
	    /// Optional result writer; while it is null, Open, WriteTimeStep and Close do nothing.
	    /// </summary>
	    private InundationResultFileBase _inundationResultFileBase;

        public CbsEngine(ElevationRaster dem)
        {
            _cbsModel = new CbsModel(dem);
        }

        /// <summary>
        /// Must run once before any stepping, since it creates the catchments and sets the sort
        /// order the stepping methods depend on.
        /// </summary>
        public void PreProces()
        {
            _cbsModel.AccRain = 0;
            DirectionRaster directionRaster = _cbsModel.DirectionRaster;
            // Flow directions and flat-area handling must be finished before LocalMinPoints is
            // read, because the minima are taken from the direction raster.
            directionRaster.SetStepestDescentDirections(_cbsModel.ElevationRaster.fArrar, _cbsModel.ElevationRaster.DelVal);
            directionRaster.PostProcessFlatArea();

            List<Pixel> locMinPoints = directionRaster.LocalMinPoints;

            // Every catchment is labelled in the raster before any spill properties are computed,
            // because the spill target ID is read from neighbouring labels.
            foreach (Pixel locMin in locMinPoints)
            {
                var catchment = new Catchment(locMin, _cbsModel);
                _cbsModel.Catchments.Add(catchment);
                _cbsModel.CatchmentRaster.MarkCatchmentPixels(locMin, catchment.ID);
			}

            foreach (Catchment catchment in _cbsModel.Catchments)
            {
                Pixel locMin = catchment.LocMin;
                catchment.OuterPixelEdgeRings = _cbsModel.CatchmentRaster.TraceCatchmentOuterPixelEdgeRings(locMin);
                catchment.CatchmentPixelsHash = _cbsModel.CatchmentRaster.GetCatchmentPixels(locMin);
                Hashtable catchmentPixelsHash = catchment.CatchmentPixelsHash;

                float newOutletLevel;
                int newSpillToCatchmentID;
                Pixel newOutletPixel;
                // The outlet level found here bounds the stored volume: MaxVolume is the volume of
                // the catchment below that level.
                _cbsModel.CatchmentRaster.GetCathmentSpillProperties(catchmentPixelsHash, out newOutletLevel, out newSpillToCatchmentID, out newOutletPixel);

                catchment.MaxVolume = _cbsModel.CatchmentRaster.GetVolumeBelowLevel(catchmentPixelsHash, newOutletLevel);
                catchment.OutletPixel = newOutletPixel;
                catchment.OutletLevel = newOutletLevel;
                catchment.SpillToCatchmentID = newSpillToCatchmentID;
                // Area is pixel count times cell size; for example 400 pixels of 2 by 2 give 1600.
                catchment.SetAreaAndClearPixelCache(catchmentPixelsHash.Keys.Count * _cbsModel.CatchmentRaster.dx * _cbsModel.CatchmentRaster.dy);
            }

            // The sort runs only once all checkpoints are known; the call to CheckSortOfCatchments
            // below throws if the order is not non-decreasing.
            _cbsModel.Catchments.Sort();

			if (_inundationResultFileBase != null)
				_inundationResultFileBase.Open();

			CheckSortOfCatchments();
        }

        /// <summary>
        /// True while at least one catchment is still waiting to fill.
        /// </summary>
        public bool CanGotoNext()
        {
            return (_cbsModel.Catchments.Count > 0);
        }

        /// <summary>
        /// Returns the catchment that was retired or that received the merge, or null when nothing
        /// is left.
        /// </summary>
        public Catchment GoToNextRainCheckPoint()
        {
            if (_cbsModel.Catchments.Count == 0)
                return null;

			CheckSortOfCatchments();

            // Because the list is sorted, the first entry has the smallest RainCheckPoint, so it
            // is the next catchment to fill.
            Catchment spillFromCatchment = _cbsModel.Catchments[0];
            _cbsModel.Catchments.Remove(spillFromCatchment);

            // Accumulated rain jumps straight to this checkpoint; no state between checkpoints is
            // computed.
            _cbsModel.AccRain = spillFromCatchment.RainCheckPoint;

            // An ID of -1 means the catchment spills out of the modelled area. It is filled to its
            // outlet level, moved to BoundaryCatchments, and every catchment and ring reach that
            // pointed to it is redirected to -1.
            if (spillFromCatchment.SpillToCatchmentID == -1)
            {
                _cbsModel.BoundaryCatchments.Add(spillFromCatchment);
                SetWaterDepthInCatchmentByCatchmentSpillLevel(spillFromCatchment);
                int fromId = spillFromCatchment.ID;

                foreach (var catchment in _cbsModel.Catchments)
                {
                    if (catchment.SpillToCatchmentID == fromId)
                        catchment.SpillToCatchmentID = -1;
                }

                ChangeCatchmentReachesOuterId(fromId, -1);

				CheckSortOfCatchments();

                return spillFromCatchment;
            }

            // The filled catchment's pixels are relabelled with the target ID first, so that the
            // combined rings and later raster lookups see one catchment.
            _cbsModel.CatchmentRaster.ChangeID(spillFromCatchment.CatchmentPixelsHash, spillFromCatchment.SpillToCatchmentID);

            Catchment spillToCatchment = _cbsModel.Catchments.Find(c => c.ID == spillFromCatchment.SpillToCatchmentID);
            spillToCatchment.OuterPixelEdgeRings = Catchment.CombineCatchmentOuterRings(_cbsModel, spillFromCatchment, spillToCatchment);

            // Catchments that drained into the filled one now drain into the merged target.
            foreach (Catchment catchment in _cbsModel.Catchments)
            {
                if (catchment.SpillToCatchmentID == spillFromCatchment.ID)
                    catchment.SpillToCatchmentID = spillToCatchment.ID;
            }

            ChangeCatchmentReachesOuterId(spillFromCatchment.ID, spillToCatchment.ID);

            double fromLevel = spillFromCatchment.OutletLevel;
            double toLevel = spillToCatchment.OutletLevel;

            // The merged catchment keeps the lower of the two minimum elevations.
            if (spillToCatchment.ZMin > spillFromCatchment.ZMin)
                spillToCatchment.ZMin = spillFromCatchment.ZMin;
            spillToCatchment.CatchmentPixelsHash = Catchment.MergeCatchmentPixelsHashTables(spillToCatchment, spillFromCatchment);

            // When the filled catchment's outlet is higher than the target's outlet, the target's
            // outlet stays valid. The filled catchment is then kept as a full depression inside
            // it. For example, levels 12.0 and 10.5 take this branch, while 9.0 and 10.5 make the
            // target's outlet be recomputed over the merged pixels.
            bool isSpillLevelNiveau = fromLevel > toLevel;
            if (isSpillLevelNiveau)
            {
                foreach (LocalDepression depression in spillFromCatchment.FilledLocalDepressions)
                    spillToCatchment.FilledLocalDepressions.Add(depression);

                spillToCatchment.FilledLocalDepressions.Add(new LocalDepression(spillFromCatchment.ID, spillFromCatchment.OutletLevel, spillFromCatchment.MaxVolume));

                SetWaterDepthInCatchmentByCatchmentSpillLevel(spillFromCatchment);
                spillToCatchment.SetAreaAndClearPixelCache(spillToCatchment.Area + spillFromCatchment.Area);
            }
            else
            {
                Hashtable hashPixels = spillToCatchment.CatchmentPixelsHash;
                float newOutletLevel;
                int spillToSpillToCatchmentID;
                Pixel newOutletPixel;
                _cbsModel.CatchmentRaster.GetCathmentSpillProperties(hashPixels, out newOutletLevel, out spillToSpillToCatchmentID, out newOutletPixel);

                // If the new spill target has already been retired as a boundary catchment, the
                // merged catchment spills to -1 like any boundary spill.
                Catchment spillToSpillToCatchment = _cbsModel.BoundaryCatchments.Find(c => c.ID == spillToSpillToCatchmentID);
                if (spillToSpillToCatchment != null)
                    spillToSpillToCatchmentID = -1;

                foreach (LocalDepression depression in spillFromCatchment.FilledLocalDepressions)
                    spillToCatchment.FilledLocalDepressions.Add(depression);

                // Remove these from list becase Volume above spill is zero
                spillToCatchment.RemoveFilledLocalDepressionBelowLevel(newOutletLevel);

                spillToCatchment.OutletPixel = newOutletPixel;
                spillToCatchment.OutletLevel = newOutletLevel;
                // MaxVolume counts only pixels below the new spill level.
                var hashTablePixelsBelowSpillLevel = spillToCatchment.GetHashtablePixelsBelowSpillLevel();
                spillToCatchment.MaxVolume = _cbsModel.CatchmentRaster.GetVolumeBelowLevel(hashTablePixelsBelowSpillLevel, newOutletLevel);
                spillToCatchment.SpillToCatchmentID = spillToSpillToCatchmentID;
                spillToCatchment.SetAreaAndClearPixelCache(spillToCatchment.Area + spillFromCatchment.Area);

                var pixelArea = _cbsModel.CatchmentRaster.dx * _cbsModel.CatchmentRaster.dy;
                // For example, 1000 pixels of 25 square units give 25000, so a summed area off by
                // more than 0.000025 throws.
                var estimatedArea = pixelArea * spillToCatchment.CatchmentPixelsHash.Count;
                // The area from pixel count and the summed area may differ by rounding only.
                if (Math.Abs(estimatedArea - spillToCatchment.Area) / estimatedArea > 1e-9)
                    throw new Exception("Areas doesn't match");
            }

            _cbsModel.Catchments.Sort();
			CheckSortOfCatchments();

            return spillToCatchment;
        }

        public void CheckSortOfCatchments()
        {// checker at catchments er sorteret efter deres rainCheckPoint 
            // Starting from zero, a negative first checkpoint also fails the check.
            double lastAccRain = 0;
            foreach (Catchment catchment in _cbsModel.Catchments)
            {
                double accRain = catchment.RainCheckPoint;
                double dAccRain = accRain - lastAccRain;
                if (dAccRain < 0)
                    throw new Exception("CheckSortOfCatchment is failing");

                lastAccRain = accRain;
            }
        }

        /// <summary>
        /// Steps until AccRain is at least accRain or nothing is left, so it can overshoot. With
        /// checkpoints 5, 8 and 12 and a target of 10, it steps to 5, then 8, then 12 and stops.
        /// Returns the last catchment stepped to, or null when no step was taken.
        /// </summary>
        public Catchment GoToRainCheckPoint(double accRain)
        {
            Catchment catchment = null;
            while (CanGotoNext() && (CbsModel.AccRain < accRain))
            {
                catchment = GoToNextRainCheckPoint();
            }

            return catchment;
        }

        /// <summary>
        /// Looks at the next catchment to fill without removing it or changing AccRain.
        /// </summary>
        public Catchment GetNextRainCheckPointCatchment()
        {
            if (_cbsModel.Catchments.Count == 0)
                return null;

            return _cbsModel.Catchments[0];
        }

		/// <summary>
		/// Writes depth as spill level minus ground elevation for each pixel below the spill level;
		/// for example, spill 10.0 over ground 8.5 gives 1.5.
		/// </summary>
		public void SetWaterDepthInCatchmentByCatchmentSpillLevel(Catchment catchment)
		{
			float spillLevel = (float)catchment.OutletLevel;
			Hashtable htblPixelsBelowLevel = catchment.GetHashtablePixelsBelowSpillLevel();

			foreach (var pixel in htblPixelsBelowLevel.Keys)
			{
				var zLevel = _cbsModel.ElevationRaster.GetValue((int)pixel);
				var waterDepth = spillLevel - zLevel;
				_cbsModel.WaterDepthRaster.SetValue((int)pixel, waterDepth);
			}
		}

	    public void Close()
	    {
		    if (_inundationResultFileBase != null)
			    _inundationResultFileBase.Close();
	    }

		/// <summary>
		/// Update reaches of catchment outer edgeRings when spillling occurs from catchment:fromID to catchment:toID
		/// </summary>
		private void ChangeCatchmentReachesOuterId(int fromId, int toId)
		{
			// Updates the outer-ring reaches of every active catchment; a toId of -1 marks the
			// boundary.
			foreach (Catchment catchment in _cbsModel.Catchments)
			{
				foreach (PixelEdgeRing pixelEdgeRing in catchment.OuterPixelEdgeRings)
				{
					pixelEdgeRing.ChangeReachesOuterId(fromId, toId);
				}
			}
		}

        /// <summary>
        /// Perform checks of CbsModel
        /// </summary>
        public bool DebugValidationCbsModel()
        {
            // Runs every check and returns false if any fails; it does not throw and does not stop
            // at the first failure.
            bool pass = true;

            Hashtable catchments = new Hashtable();
            foreach (Catchment catchment in _cbsModel.Catchments)
            {
                catchments.Add(catchment.ID, catchment);
            }

            foreach (Catchment catchment in _cbsModel.Catchments)
            {
                int catchmentID = catchment.ID;
                foreach (PixelEdgeRing outerRing in catchment.OuterPixelEdgeRings)
                {
                    // Outer rings must be anticlockwise, closed and non-empty. Each of their
                    // reaches must have this catchment as its inner ID and a different outer ID,
                    // either -1 or an active catchment.
                    if (!outerRing.IsRingAntiClockWise())
                        pass = false;
                    if (!outerRing.IsRingClosed())
                        pass = false;
                    if (outerRing.Reaches.Count == 0)
                        pass = false;
                    foreach (PixelEdgeReach reach in outerRing.Reaches)
                    {
                        if (reach.OuterId == catchmentID)
                            pass = false;
                        if (reach.InnerId != catchmentID)
                            pass = false;
                        if (reach.Edges.Count == 0)
                            pass = false;
                        if (reach.OuterId != -1)
                            if (!catchments.ContainsKey(reach.OuterId))
                                pass = false;
                        if (!catchments.ContainsKey(reach.InnerId))
                            pass = false;
                        foreach (PixelEdge edge in reach.Edges)
                        {
                            if (_cbsModel.CatchmentRaster.GetCatchmentNumber(edge.Pixel) != reach.InnerId)
                                pass = false;

                            if (reach.OuterId != -1)
                            {
                                // The cell to the right of each edge's direction is expected to
                                // belong to the reach's outer catchment.
                                DirectionRaster.directionEnum dir = edge.EdgeDirection;
                                DirectionRaster.directionEnum dirRight = DirectionRaster.TurnRight(dir);
                                if (_cbsModel.CatchmentRaster.GetNeighborPixelCatchmentNumber(edge.Pixel, dirRight) != reach.OuterId)
                                    pass = false;
                            }
                        }
                    }
                }

                // For inner rings the roles are swapped: this catchment must be the outer side of
                // each reach.
                foreach (PixelEdgeRing innerRing in catchment.GetCatchmentInnnerEdgeRings())
                {
                    if (!innerRing.IsRingAntiClockWise())
                        pass = false;
                    if (!innerRing.IsRingClosed())
                        pass = false;
                    if (innerRing.Reaches.Count == 0)
                        pass = false;
                    foreach (PixelEdgeReach reach in innerRing.Reaches)
                    {
                        if (reach.OuterId != catchmentID)
                            pass = false;
                        if (reach.InnerId == catchmentID)
                            pass = false;
                    }
                }
            }

            // Perform sanity check of catchment areas
            Hashtable compHash = new Hashtable();
            for (int keyPixel = 0; keyPixel < _cbsModel.ElevationRaster.nx * _cbsModel.ElevationRaster.ny; keyPixel++)
            {
                int catchmentID = _cbsModel.CatchmentRaster.GetCatchmentNumber(keyPixel);

                if ((catchmentID != -1) && !compHash.ContainsKey(catchmentID))
                {
                    compHash.Add(catchmentID, 0);
                    compHash[catchmentID] = 1 + (int)compHash[catchmentID];
                }
            }

            foreach (Catchment catchment in _cbsModel.Catchments)
            {
                var pixelsBefore = catchment.CatchmentPixelsHash.Keys.Count;
                if (!compHash.ContainsKey(catchment.ID))
                    pass = false;

                var pixelAfter = catchment.CatchmentPixelsHash.Keys.Count;
                if (pixelsBefore != pixelAfter)
                    pass = false;
            }

            double lastCheckPoint = 0;
            // Repeats the non-decreasing RainCheckPoint rule, but as a failed result rather than
            // an exception.
            foreach (Catchment catchment in _cbsModel.Catchments)
            {
                double catchmentCheckPoint = catchment.RainCheckPoint;
                double dCheckPoint = catchmentCheckPoint - lastCheckPoint;
                if (dCheckPoint < 0)
                    pass = false;

                lastCheckPoint = catchmentCheckPoint;
            }

            foreach (Catchment catchment in _cbsModel.Catchments)
            {
                Hashtable pixelHash = catchment.CatchmentPixelsHash;

                double sumDz = 0;
                foreach (int pixel in pixelHash.Keys)
                {
                    double zLevel = _cbsModel.ElevationRaster.GetValue(pixel);
                    double dz = catchment.OutletLevel - zLevel;
                    if (dz > 0)
                        sumDz += dz;
                }

                // Area must match pixel count times cell area within an absolute 0.1.
                double pixelArea = _cbsModel.ElevationRaster.dx * _cbsModel.ElevationRaster.dy;
                int count = pixelHash.Count;
                if (Math.Abs(count * pixelArea - catchment.Area) > 0.1)
                    pass = false;
            }

            return pass;
        }

        #region Properties
        public CbsModel CbsModel
        {
            get { return _cbsModel; }
        }

	    /// <summary>
	    /// Also links the writer back to this engine so it can read the model when writing.
	    /// </summary>
	    public InundationResultFileBase InundationResultFile
	    {
		    set 
			{ 
				_inundationResultFileBase = value;
				_inundationResultFileBase.SetEngine(this);
			}
	    }
        #endregion Properties

        #region Methods 
        /// <summary>
        /// Finding outlevel, outletPixel, spillToCatchmentID by iterating outer catchment PixelEdgeRings
        /// This methods seems to work but is not complete at it needs to check the inner rings as well
        /// They may be possibly downstrem outlet levels. 
        /// </summary>
        public void GetCathmentSpillPropertiesByOuterRings_InProgress_NotComplete(Catchment catchment, out float outletLevel, out int spillToCatchmentID, out Pixel outletPixel)
        {
            var catchmentRaster = CbsModel.CatchmentRaster;
            var elevationRaster = CbsModel.ElevationRaster;

            outletPixel = null;
            outletLevel = float.MaxValue;
            spillToCatchmentID = -1;
            int catchmentID = catchment.ID;

            foreach (var ring in catchment.OuterPixelEdgeRings)
            {
                foreach (var reach in ring.Reaches)
                {
                    foreach (PixelEdge edge in reach.Edges)
                    {
                        var pixel = edge.Pixel;
                        var elevation = elevationRaster.GetValue(pixel);

                        foreach (DirectionRaster.directionEnum dir in DirectionRaster.EightCompassDirections)
                        {
                            int neighCatchmentId = catchmentRaster.GetNeighborPixelCatchmentNumber(pixel, dir);
                            if (neighCatchmentId == catchmentID)
                                continue;

                            float neighElevation = elevationRaster.GetNeighborPixelValue(pixel, dir);

                            float SpillLevel = Math.Max(neighElevation, elevation);

                            if (SpillLevel < outletLevel)
                            {
                                outletPixel = pixel;
                                spillToCatchmentID = neighCatchmentId;
                                outletLevel = SpillLevel;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes every active catchment's depth raster before each time step is written;
        /// without a writer nothing happens.
        /// </summary>
        public void WriteInundationResults()
        {
            if (_inundationResultFileBase != null)
            {
                foreach (var catchment in _cbsModel.Catchments)
                    catchment.UpdateWaterDepthRasterInCatchment();

				_inundationResultFileBase.WriteTimeStep();
            }
        }

        #endregion Methods
    }
}
