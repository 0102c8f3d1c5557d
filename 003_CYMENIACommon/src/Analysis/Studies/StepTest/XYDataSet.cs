using System;
using System.Linq;
using System.Collections.Generic;
using CYMENIA.Common.Data;

namespace CYMENIA.Common.Analysis.Studies.StepTest
{
	/// <summary>
    /// A threshold dataset that contains the X and their respective Y scores.
    /// This is used as our test input for computation of breakpoints, etc.
    /// </summary>
	public class XYDataSet : IList<PointValue>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CYMENIA.Common.Analysis.Studies.StepTest.XYDataSet"/> class.
		/// </summary>
		public XYDataSet() : this(Xs : null, Ys: null)
		{
		}

		List<PointValue> _internalList = new List<PointValue>();
		//Internal field for storing the maximum X value.
		double _maxX = double.NegativeInfinity;
		//Internal field for storing the minimum X value.
		double _minX= double.PositiveInfinity;
		//Internal field for storing the maximum Y value.
		double _maxY = double.NegativeInfinity;
		//Internal field for storing the minimum Y value.
		double _minY = double.PositiveInfinity;

		/// <summary>
		/// Initializes a new instance of the <see cref="CYMENIA.Common.Analysis.Studies.StepTest.XYDataSet"/> class.
		/// </summary>
		/// <param name="points">A collection of (x,y) points that represent thresholds.</param>
		public XYDataSet(IEnumerable<PointValue> points)
		{
			// Sets the NaN and -1 empty markers before any point is added. The auto-properties
			// would otherwise start at 0, which looks like a real index and slope.
			ResetValues();
			foreach(PointValue pt in points)
				Add(pt);
		}

		/// <summary>
		/// Initializes a new instance of the XYDataSet class.
		/// </summary>
		/// <param name="Xs">A collection of x values representing the "independent" variable (in our case this is ventilation (VE))</param>
		/// <param name="Ys">A collection of y values representing the "dependent" variable (in our case this is either VO2 or VCO2)</param>
		public XYDataSet(IEnumerable<double> Xs, IEnumerable<double> Ys)
		{
			ResetValues();

			//When both Xs and Ys are null, the set starts empty.
			if(Xs != null || Ys != null)
			{
				if(Xs.Count() != Ys.Count())
					throw new Exception("X count must be the same as the Y count.");

				for(var i = 0;i<Xs.Count();i++)
				{
					Add(Xs.ElementAt(i), Ys.ElementAt(i));
				}
			}

		}

		/// <summary>
        /// Number of pairs in this threshold dataset.
        /// </summary>
		public int Count
		{
			get { return _internalList.Count; }
		}

		/// <summary>
        /// Whether this list is readonly.
        /// </summary>
		public bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
        /// Maximum value of X.
        /// </summary>
		public double XMax
		{
			// XMaxIndex is -1 while the set is empty, so this throws ArgumentOutOfRangeException.
			// The same holds for XMin, YMax and YMin.
			get { return _internalList[XMaxIndex].X; }
		}

		/// <summary>
        /// Minimum value of X.
        /// </summary>
		public double XMin
		{
			get { return _internalList[XMinIndex].X; }
		}

		/// <summary>
		/// Index of the correlating Y with XMax.
		/// </summary>
		public int XMaxIndex { get; protected set; }
		/// <summary>
		/// Index of the correlating Y with XMin.
		/// </summary>
		public int XMinIndex { get; protected set; }

		/// <summary>
        /// Maximum value of Y.
        /// </summary>
		public double YMax
		{
			get { return _internalList[YMaxIndex].Y; }
		}

		/// <summary>
        /// Minimum value of Y.
        /// </summary>
		public double YMin
		{
			get { return _internalList[YMinIndex].Y; }
		}

		/// <summary>
		/// Index of the correlating X with YMax.
		/// </summary>
		public int YMaxIndex { get; protected set; }
		/// <summary>
		/// Index of the correlating X with YMin.
		/// </summary>
		public int YMinIndex { get; protected set; }

		/// <summary>
        /// Mean value of X.
        /// </summary>
        /// <value>The x mean.</value>
		public double XMean
		{
			// On an empty set this is 0/0 and gives NaN.
			get { return XSum / Count; }
		}

		/// <summary>
        /// Mean value of Y.
        /// </summary>
        /// <value>The y mean.</value>
		public double YMean
		{
			get { return YSum/Count; }
		}

		/// <summary>
        /// Gets the Coefficient of Determination.
        /// </summary>
        /// <returns>The R-square.</returns>
        public double RSquare { get; protected set;}

		/// <summary>
        /// The X,Y point value for the beginning of the regression line (X min).
        /// </summary>
        public PointValue RegressionPoint0 {get; protected set;}

        /// <summary>
        /// The X,Y point value for the end of the regression line (X max).
        /// </summary>
        public PointValue RegressionPointN { get; protected set; }
        
		/// <summary>
        /// The slope of the regression line
        /// </summary>
        public double Slope {get; protected set; }
        
		/// <summary>
        /// Gets the sum of the X values. The sum is momentary updated as each point is added/removed.
        /// </summary>
        public double XSum { get; set; }
		/// <summary>
        /// Get the sum of all the Y values. The sum is momentary updated as each point is added/removed.
        /// </summary>
        public double YSum { get; set; }

		/// <summary>
        /// Get the sum of all the X^2 values. The sum is momentary updated as each point is added/removed.
        /// </summary>
        public double XSquaredSum { get; set; }
		/// <summary>
        /// Gets the sum of all X*Y products
        /// </summary>
        /// <value>The xy product sum.</value>
        public double XYProductSum { get; set; }

		/// <summary>
        /// Gets the intercept of the X plane. This would be the X value if plotting (X, 0)
        /// </summary>
        /// <returns>The x intercept.</returns>
        public double XIntercept
		{
			get
			{
                // X where the line crosses Y=0, i.e. −a/b. It is infinite or NaN when Slope is
                // zero or NaN.
                return (this.YIntercept / this.Slope ) * -1d;
			}
		}

		/// <summary>
        /// Gets the Y Intercept (a - from the equation Y = a + bX). This would be the Y value if plotting (0, Y)
        /// </summary>
        /// <returns>The y intercept.</returns>
        public double YIntercept{ get; protected set;}

		/// <summary>
		/// Indexer to get items within this collection using array index syntax
		/// </summary>
		/// <param name="index">Index</param>
		public PointValue this[int index]
		{
			get
			{
				return _internalList[index];
			}
			set
			{
				PointValue newP = value;
				PointValue oldP = _internalList[index];
				_internalList[index] = newP;
				RSquare=double.NaN;
				// Take the old point out of the sums and add the new one. Min and max are fully
				// rescanned because the replaced point may have been an extreme.
				ComputeSums(oldP, SumMode.Subtract);
				ComputeSums(newP, SumMode.Add);
				ComputeMinAndMax();
				ComputeSlopeAndYIntercept();
			}
		}

		/// <summary>
        /// Adds a PointValue to this collection
        /// </summary>
        /// <param name="x">Value of x.</param>
        /// <param name="y">Value of y.</param>
        public void Add(double x, double y)
		{
			Add(new PointValue(x, y));
		}

		/// <summary>
		/// Adds a PointValue to this collection
		/// </summary>
		/// <param name="p">PointValue</param>
		public void Add(PointValue p)
		{
            
			_internalList.Add(p);
            // RSquare is only computed on demand by ComputeRSquared, so any change marks it NaN
            // rather than leaving a value for the old data.
            RSquare=double.NaN;
			ComputeSums(p, XYDataSet.SumMode.Add);
			// Appending can't remove an existing extreme, so checking only the new point is
			// enough. It must run before ComputeSlopeAndYIntercept, which reads XMin and XMax
			// through these indices.
			ComputeMinAndMax(this.Count - 1, p);
			ComputeSlopeAndYIntercept();
		}

		/// <summary>
		/// Clears all points from this set
		/// </summary>
		public void Clear()
		{
			_internalList.Clear();
			ResetValues();
		}

		/// <summary>
        /// Recompute the slope and y intercept.
        /// </summary>
        public void ComputeSlopeAndYIntercept()
		{
            if (Count == 0)
            {
                // An empty set has no XMin or XMax (the indices are -1 and the getters would
                // throw), so all derived values go back to their empty markers instead.
                ResetValues();
                return;
            }

            // Least-squares fit from the running sums: denominator = n·ΣX² − (ΣX)². Example
            // (1,2),(2,4),(3,6): n=3, ΣX=6, ΣX²=14, ΣY=12, ΣXY=28, so denominator=6,
            // YIntercept=(168−168)/6=0 and Slope=(84−72)/6=2. With one point, or all X equal, the
            // denominator is zero and Slope and YIntercept become infinite or NaN.
            var denominator= ((Count*XSquaredSum)-Math.Pow(XSum,2));
            YIntercept = (1d/denominator) * ((XSquaredSum * YSum) - (XSum * XYProductSum));
			Slope = (1d / denominator) * ((Count * XYProductSum) - (XSum * YSum));

            //Refetch the XMin and XMax values on the Least Square Regresssion line
            this.RegressionPoint0 = new PointValue(XMin, Slope * XMin + YIntercept);
            this.RegressionPointN = new PointValue(XMax, Slope * XMax + YIntercept);
		}

		/// <summary>
        /// Compute R-Squared. This is the percent error calculation. The sum for the total value
        /// is subtracted by the sum for each squared error value.
        /// </summary>
        public double ComputeRSquared()
		{
            double sumSquaredTotalValue = _internalList.Sum(p => (Math.Pow((p.Y - this.YMean),2)));
            double sumSquaredViolationValue = _internalList.Sum(p=>(Math.Pow((p.Y-((this.Slope*p.X)+this.YIntercept)),2)));

            // If every Y is equal, the total sum of squares is zero and the division gives NaN or
            // infinity. An empty set gives NaN through YMean.
            RSquare = (1d - (sumSquaredViolationValue / sumSquaredTotalValue));
            return RSquare;
		}

		/// <summary>
        /// Determines whether the point is in this collection.
        /// </summary>
        /// <param name="p">The point.</param>
        public bool Contains(PointValue p)
		{
			return _internalList.Contains(p);
		}

		/// <summary>
        /// Copies the points of this collection to an array, starting at the given index.
        /// </summary>
        /// <param name="points">Points</param>
        /// <param name="index">Index</param>
        public void CopyTo(PointValue[] points, int index)
		{
			_internalList.CopyTo(points, index);
		}

		/// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<PointValue> GetEnumerator()
		{
			return _internalList.GetEnumerator();
		}

		/// <summary>
        /// Gets the index of the PointValue if it exists in this collection.
        /// </summary>
        /// <param name="p">The point.</param>
        public int IndexOf(PointValue p)
		{
			return _internalList.IndexOf(p);
		}

		/// <summary>
        /// Inserts the PointValue at a specified index in this collection.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="p">Pointvalue.</param>
		public void Insert(int index, PointValue p)
		{
			_internalList.Insert(index, p);
            RSquare=double.NaN;
			ComputeSums(p, XYDataSet.SumMode.Add);
			// Inserting shifts the indices of every later point, so the stored extreme indices are
			// stale and all points are rescanned.
			ComputeMinAndMax();
			ComputeSlopeAndYIntercept();
		}
			
		/// <summary>
        /// Removes the specified p.
        /// </summary>
        /// <param name="p">Pointvalue.</param>
		public bool Remove(PointValue p)
		{
			bool removed = _internalList.Remove(p);
			if(removed)
			{
                RSquare=double.NaN;
				// This subtracts the argument rather than the stored element. The two are equal
				// under the list's equality check.
				ComputeSums(p, XYDataSet.SumMode.Subtract);
				ComputeMinAndMax();
				ComputeSlopeAndYIntercept();
			}
			return removed;
		}

		/// <summary>
        /// Removes PointValue at the specified index in this collection.
        /// </summary>
        /// <param name="index">Index.</param>
        public void RemoveAt(int index)
		{
			// Read the point before removing it so its values can still be subtracted from the
			// sums.
			PointValue pv = _internalList[index];
			_internalList.RemoveAt(index);
            RSquare=double.NaN;
			ComputeSums(pv, XYDataSet.SumMode.Subtract);
			ComputeMinAndMax();
			ComputeSlopeAndYIntercept();
		}

		/// <summary>
        /// Recompute the Minimum and Maximum Xs and Ys in this XYDataSet.
        /// </summary>
        protected void ComputeMinAndMax()
		{	
            //To ensure that we're not looking at values from the last round (e.g. what if we added a bigger number or removed our max index), reset the current min 
            //and max to infinity (we don't care if we ACTUALLY have infinity values, we just want to reset our values to something other than those related to the past dataset).
            ResetMinAndMax();
            for(var i=0; i<_internalList.Count; i++)
            {
                ComputeMinAndMax(i, _internalList[i]);
            }
		}

        /// <summary>
        /// Computes the min and max.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="newPoint">New point.</param>
        protected void ComputeMinAndMax(int index, PointValue newPoint)
        {
                //Determine the mininum and maximum Xs and Ys:
                if (newPoint.X <= _minX)
                {
                    _minX = newPoint.X;
                    this.XMinIndex = index;
                }

                if (newPoint.X >= _maxX)
                {
                    _maxX = newPoint.X;
                    this.XMaxIndex = index;
                }

                if (newPoint.Y <= _minY)
                {
                    _minY = newPoint.Y;
                    this.YMinIndex = index;
                }

                if (newPoint.Y >= _maxY)
                {
                    _maxY = newPoint.Y;
                    this.YMaxIndex = index;
                }
        }

		/// <summary>
        /// Update the running sums of X, Y, X^2 and X*Y. 
        /// </summary>
        /// <param name="p">P.</param>
        /// <param name="mode">Mode.</param>
        protected void ComputeSums(PointValue p, XYDataSet.SumMode mode)
		{
			//Add, or subtract the X and Y values.
            if(mode==XYDataSet.SumMode.Add)
			{
				this.XSum += p.X;
				this.YSum += p.Y;
                this.XSquaredSum += Math.Pow(p.X, 2);
                this.XYProductSum += p.X * p.Y;
			}
            else if (mode == XYDataSet.SumMode.Subtract)
			{
				this.XSum -= p.X;
				this.YSum -= p.Y;
				this.XSquaredSum -= Math.Pow(p.X, 2);
                this.XYProductSum -= p.X * p.Y;
			}
		}

		/// <summary>
        /// Resets the min and max.
        /// </summary>
		protected void ResetMinAndMax()
		{
			_maxX = double.NegativeInfinity;
			_maxY = double.NegativeInfinity;
			_minX = double.PositiveInfinity;
			_minY = double.PositiveInfinity;
		}

		/// <summary>
        /// Resets all the computed values for this XYDataSet.
        /// </summary>
        protected void ResetValues()
		{
			ResetMinAndMax();
            RegressionPoint0 = new PointValue();
            RegressionPointN = new PointValue();
			RSquare = double.NaN;
			Slope = double.NaN;
			YIntercept = double.NaN;
			XSum = 0d;
			YSum = 0d;
			XSquaredSum = 0d;
			XYProductSum = 0d;
			// -1 means no extreme exists yet. The extreme getters throw until a point is added.
			XMaxIndex = -1;
			YMaxIndex = -1;
			XMinIndex = -1;
			YMinIndex = -1;
		}

        /// <summary>
        /// SumMode for adding a PointValue to the running XSum, YSum, etc, or subtracting it. Is used in method ComputeSums.
        /// </summary>
        protected enum SumMode { Add, Subtract }

        #region IList
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
