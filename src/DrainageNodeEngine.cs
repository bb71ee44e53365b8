/*
 * Delineates a catchment for each drainage node on an elevation raster. The outer boundary is
 * walled and each node's pixel is sunk far below the terrain, so every node sits at a local
 * minimum. The wrapped CbsEngine then fills and merges depressions until only the interior node
 * catchments remain. Each node then receives its catchment ID, outlet point and polygon shape.
 * Progress goes out through ProgressEvent, and a handler can cancel by setting cancelOperation,
 * which makes the method return 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.CBS.Data;

namespace LANNOLOR.CBS.Engine
{
	public class DrainageNodeEngine
	{
		/// <summary>
		/// Owns its own engine, so each instance delineates one raster.
		/// </summary>
		private readonly CbsEngine _cbsEngine;
		public DrainageNodeEngine(ElevationRaster dem)
		{
			_cbsEngine = new CbsEngine(dem);
		}
		/// <summary>
		/// Creating drainege node catchments (Method also sets catchment id, outlet point and
		/// catchment shape of each DrainageNode located inside a catchment)
		/// </summary>
		public int SetDrainageNodeCatchmentshapes(List<DrainageNode> draiangeNodes)
		{
			var elevation = _cbsEngine.CbsModel.ElevationRaster;
			float wallHeight = 100000.0f;
			elevation.AriseWallAroundOuterBoundary(wallHeight);

			// Find local min pixel and elevations in Drainage Nodes
			Hashtable drainageNodePixels = new Hashtable();
			// Nodes that map outside the raster are ignored, and when two nodes share a pixel only
			// the first is kept.
			foreach (DrainageNode drainageNode in draiangeNodes)
			{
				var pixel = elevation.MapToPixel(drainageNode.X, drainageNode.Y);
				if (elevation.IsInside(pixel))
				{
					int key = elevation.PixelToKey(pixel);
					if (!drainageNodePixels.ContainsKey(key))
						drainageNodePixels.Add(key, drainageNode);
				}
			}

			float delVal = elevation.DelVal;
			foreach (int key in drainageNodePixels.Keys)
			{
				float val = elevation.GetValue(key);
				// Pixels holding DelVal are not lowered.
				if (val != delVal)
				{
					var drainElevation = -1.0E7f;    // drainElevation is a very low elevation
					elevation.SetValue(key, drainElevation);
				}
			}

			var preprocessingInfo = new ProgressEventInfo("Preprocessing");
			_ProgressEvent(preprocessingInfo);
			if (preprocessingInfo.cancelOperation)
				return 0;
			_cbsEngine.PreProces();

			// Count drainage node catchments that are not at the boundary
			int drainageNodeCatchments = 0;
			// Counts the catchments whose minimum is a node pixel away from the boundary; the
			// merge loop below stops once only this many catchments remain.
			foreach (var catchment in _cbsEngine.CbsModel.Catchments)
			{
				var locMin = catchment.LocMin;
				var key = elevation.PixelToKey(locMin);
				if (!drainageNodePixels.ContainsKey(key))
					continue;

				if (!_cbsEngine.CbsModel.CatchmentRaster.IsAtBoundary(locMin.ix, locMin.iy))
					drainageNodeCatchments++;
			}

			{
				int counter = 0;
				int progressBarUpdatePrCounter = 100;
				int maxValue = _cbsEngine.CbsModel.Catchments.Count - drainageNodeCatchments;
				// Progress is reported about every 1% of events. For example, with maxValue 250
				// the divisor is 2, so reports come at counts 1, 3, 5 and so on; the floor of 1
				// avoids dividing by zero and reports every count.
				int progressInterval = Math.Max(maxValue / progressBarUpdatePrCounter, 1);

				// Before each step, the check throws if the next catchment to fill is an interior
				// node catchment, because those must survive.
				while (_cbsEngine.CanGotoNext() && (_cbsEngine.CbsModel.Catchments.Count > drainageNodeCatchments))
				{
					CheckIfDrainageNodeCatchmentWillBeFilled(drainageNodePixels);

					counter++;
					if (((counter - 1) % progressInterval) == 0)
					{
						var progressInfo = new ProgressEventInfo(string.Format("Processing local depression ({0} of {1})", counter, maxValue), maxValue, counter);
						_ProgressEvent(progressInfo);
						if (progressInfo.cancelOperation)
							return 0;
					}
					_cbsEngine.GoToNextRainCheckPoint();
				}

				_ProgressEvent(new ProgressEventInfo("Updating catchment polygons"));
				foreach (Catchment catchment in _cbsEngine.CbsModel.Catchments)
				{
					var locMin = catchment.LocMin;
					var key = elevation.PixelToKey(locMin);
					if (drainageNodePixels.ContainsKey(key))
					{
						// Every remaining catchment must have its minimum at a lowered node pixel;
						// anything else throws.
						if (elevation.GetValue(key) > -1.0E7f)
							throw new Exception("Program error: dem.GetValue(key) > drainElevation");

						DrainageNode drainageNode = (DrainageNode)(drainageNodePixels[key]);
						drainageNode.CatchmentID = catchment.ID;
						drainageNode.OutletPoint = catchment.OutletPoint;
						drainageNode.CatchmentShape = catchment.GetCatcmentCbsMultiPolygon();
					}
					else
					{
						throw new Exception("Program error: Unexpected key of local minimum.");
					}
				}
				_ProgressEvent(new ProgressEventInfo("Complete"));

			}
			// Returns the number of interior node catchments, or 0 if the run was cancelled.
			return drainageNodeCatchments;
		}

		

		private void checkDrainageNodes_DEBUG(List<DrainageNode> draiangeNodes, CbsEngine cbsEngine)
		{
			var elevation = _cbsEngine.CbsModel.ElevationRaster;
			Hashtable drainageNodePixels = new Hashtable();
			foreach (DrainageNode drainageNode in draiangeNodes)
			{
				var pixel = elevation.MapToPixel(drainageNode.X, drainageNode.Y);
				if (elevation.IsInside(pixel))
				{
					int key = elevation.PixelToKey(pixel);
					if (!drainageNodePixels.ContainsKey(key))
						drainageNodePixels.Add(key, drainageNode);
				}
			}

			Hashtable locMinCatchments = new Hashtable();
			foreach (Catchment catchment in cbsEngine.CbsModel.Catchments)
			{
				var locMin = catchment.LocMin;
				var key = elevation.PixelToKey(locMin);
				locMinCatchments.Add(key, catchment);
			}

			foreach (var key in drainageNodePixels.Keys)
			{
				if (!locMinCatchments.ContainsKey(key))
				{
					var pixel = elevation.KeyToPixel((int)key);
				}
			}
		}

		private void CheckIfDrainageNodeCatchmentWillBeFilled(Hashtable hashDrainageNodes)
		{
			var elevation = _cbsEngine.CbsModel.ElevationRaster;
			var catchment = _cbsEngine.GetNextRainCheckPointCatchment();
			// Peeks at the next catchment without stepping the engine.
			int key = elevation.PixelToKey(catchment.LocMin);
			bool isAtBoundary = _cbsEngine.CbsModel.ElevationRaster.IsAtBoundary(catchment.LocMin.ix, catchment.LocMin.iy);
			if (!isAtBoundary && hashDrainageNodes.ContainsKey(key))
				throw new Exception("Program error: Unexpected filling of drainage node catchment.");
		}

		#region  event
		public delegate void DrainageNodeProgressHandler(ProgressEventInfo delineationEventInfo);
		public event DrainageNodeProgressHandler ProgressEvent;
		private void _ProgressEvent(ProgressEventInfo progressEventInfo)
		{
			// Copying the delegate first makes the null check and the call use the same handler
			// list.
			var handler = ProgressEvent;
			if (handler != null)
			{
				handler(progressEventInfo);
			}
		}
		#endregion

	}

	/// <summary>
	/// Carries one progress message to handlers. MaxValue and Value stay null for message-only
	/// updates, and a handler sets cancelOperation to stop the run.
	/// </summary>
	public class ProgressEventInfo
	{
		public ProgressEventInfo(string message)
		{
			ProgressBar_Message = message;
		}
		public ProgressEventInfo(string message, int maxV, int value)
		{
			ProgressBar_Message = message;
			ProgressBar_MaxValue = maxV;
			ProgressBar_Value = value;
		}
		public string ProgressBar_Message { get; set; }
		public int? ProgressBar_MaxValue { get; set; }
		public int? ProgressBar_Value { get; set; }
		public int? ProgressBar_IncrementValue { get; set; }
		public bool cancelOperation = false;
	}
}
