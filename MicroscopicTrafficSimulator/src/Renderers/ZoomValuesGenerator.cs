/*
 * Maps an input x from 0 to 100 onto a value from 0.01 to 100 using two cubic Hermite segments.
 * The range [0,50] gives [0.01,1] and [50,100] gives [1,100], so the midpoint gives exactly 1. For
 * a given x, a bisection on the curve parameter t finds where the segment's X equals x, and the Y
 * at that t is returned. `Draw` plots the curve as dots and prints the values to the console.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Microscopic_Traffic_Simulator.Renderers
{
    //https://en.wikipedia.org/wiki/Cubic_Hermite_spline
    /// <summary>
    /// From:
    /// https://en.wikipedia.org/wiki/Cubic_Hermite_spline#Interpolation_on_the_unit_interval_without_exact_derivatives
    /// t - the "time" parameter
    /// P - point
    /// m - parameter used to approximate a slope for the tangent line
    /// </summary>
    class ZoomValuesGenerator
    {
        public double GetYValue(double x)
        {
            var p0 = new Point(0, 0.01);
            var p1 = new Point(50, 1);
            var p2 = new Point(100, 100);
            var p3 = new Point(125, 0);

            var m0 = new Point(1, 0.1);
            var m1 = m0;
            var m2 = new Point(0,    287);
            const double epsilon = 0.000001;


            // Inputs at or outside the ends, and the midpoint, are returned directly without
            // searching.
            if (x <= 0) return 0.01;
            if (x == 50) return 1;
            if (x >= 100) return 100;

            // The bisection starts at t = 0.5 with step 0.25, halving the step each round. It
            // relies on X rising with t within each segment.
            double t = 0.5;
            double res = 0.25;

            Point p_0, p_1, m_0, m_1;

            // Each half of the range uses its own pair of end points and tangents.
            if (x < 50)
            {
                p_0 = p0;
                p_1 = p1;

                m_0 = p3;
                m_1 = m0;
            }
            else
            {
                p_0 = p1;
                p_1 = p2;

                m_0 = m1;
                m_1 = m2;
            }

            //approximation
            /// the result from previous iteration
            Point xPrV = new Point();
            double h00, h01, h10, h11;

            do
            {
                h00 = F1(t);
                h01 = F2(t);
                h10 = F3(t);
                h11 = F4(t);

                // Only X is evaluated inside the loop. The basis weights left at the end belong to
                // the t whose X came within epsilon, so Y below uses that same t.
                xPrV.X = (p_0.X * h00) + (p_1.X * h01) + (m_0.X * h10) + (m_1.X * h11);

                if (x > xPrV.X)
                {
                    t += res;
                }
                else
                {
                    t -= res;
                }

                res /= 2;

            } while (Math.Abs(x - xPrV.X) > epsilon);

            // Weighted sum of the end points and tangents; for example, at t = 0.5 the weights are
            // 0.5, 0.5, 0.125 and -0.125.
            var y = (p_0.Y * h00) + (p_1.Y * h01) + (m_0.Y * h10) + (m_1.Y * h11);

            return y;
        }

        /// <summary>
        /// Hermite basis weight of the start point: 1 at t = 0 and 0 at t = 1. `F2` is its
        /// counterpart for the end point.
        /// </summary>
        protected double F1(double t)
        {
            return 2 * Math.Pow(t, 3) - 3 * Math.Pow(t, 2) + 1;
        }
        protected double F2(double t)
        {
            return -2 * Math.Pow(t, 3) + 3 * Math.Pow(t, 2);
        }
        /// <summary>
        /// Tangent weights: both are 0 at t = 0 and t = 1, so tangents shape the curve but never
        /// move its ends.
        /// </summary>
        protected double F3(double t)
        {
            return Math.Pow(t, 3) - 2 * Math.Pow(t, 2) + t;
        }
        protected double F4(double t)
        {
            return Math.Pow(t, 3) - Math.Pow(t, 2);
        }


        public void Draw(DrawingContext dc)
        {
            double pointR = 2;
            double pointDiameter = 8;
            double xMultiplier = 1;
            double yMultiplier = 1;

            // Plots at 8 units per step, flipped so larger values sit higher above a baseline at
            // 800. For example, x = 50 and y = 1 give the point (400, 792).
            for (int i = 0; i <= 100; i++)
            {
                double y = this.GetYValue(i);

                Brush b = Brushes.Black;
                if (i == 50 || i == 0 || i == 100)
                {
                    b = Brushes.Red;
                }

                // Invariant culture keeps the decimal point as '.' in the comma-separated output.
                Console.Write(y.ToString(CultureInfo.InvariantCulture) + ",");
                dc.DrawEllipse(b, null, new Point(i * pointDiameter * xMultiplier, 100 * pointDiameter * yMultiplier - y * pointDiameter * yMultiplier), pointR, pointR);
            }

            var pointDiameter1 = 8;
            var xMultiplier1 = 1;
            var yMultiplier1 = 48;

            for (int i = 0; i <= 55; i++)
            {
                double y = this.GetYValue(i);

                Brush b = Brushes.Green;
                if (i == 50 || i == 0 || i == 100)
                {
                    b = Brushes.Red;
                }

                // Simplifies to 800 − 384·y, which stretches the lower range vertically. For
                // example, y = 1 at x = 50 is drawn at height 416.
                dc.DrawEllipse(b, null, new Point(i * pointDiameter1 * xMultiplier1, 100 * pointDiameter1 - (100 * pointDiameter1 * yMultiplier1 - (100 - y) * pointDiameter1 * yMultiplier1)), pointR, pointR);
            }

        }
    }
}
