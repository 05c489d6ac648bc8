using System;
using System.Collections.Generic;

namespace QuateVia.ingame
{
    /// <summary>
    /// Fits a polynomial to points by least squares and evaluates it. TrialCountBehaviour uses it
    /// to guess the next trial time from the logged ones.
    /// </summary>
    public static class CurveFunctions
    {
        public struct PointF
        {
            public float X;
            public float Y;

            public PointF(float x, float y)
            {
                X = x;
                Y = y;
            }
        }

        /// <summary>
        /// Returns the coefficients a0..aN of y = a0 + a1 x + ... + aN x^N that fit the points
        /// best in the least squares sense.
        /// </summary>
        public static List<double> FindPolynomialLeastSquaresFit(List<PointF> points, int degree)
        {
            int size = degree + 1;
            // Normal equations: one row per coefficient, the last column holds the sums of y x^row.
            double[,] coeffs = new double[size, size + 1];

            for (int row = 0; row < size; row++)
            {
                for (int col = 0; col < size; col++)
                {
                    double sum = 0;
                    foreach (PointF point in points)
                    {
                        sum += Math.Pow(point.X, row + col);
                    }
                    coeffs[row, col] = sum;
                }

                double ySum = 0;
                foreach (PointF point in points)
                {
                    ySum += point.Y * Math.Pow(point.X, row);
                }
                coeffs[row, size] = ySum;
            }

            return GaussianElimination(coeffs);
        }

        /// <summary>
        /// Value of the polynomial with the given coefficients at x.
        /// </summary>
        public static double F(List<double> coeffs, double x)
        {
            double total = 0;
            double xFactor = 1;
            for (int i = 0; i < coeffs.Count; i++)
            {
                total += xFactor * coeffs[i];
                xFactor *= x;
            }
            return total;
        }

        static List<double> GaussianElimination(double[,] coeffs)
        {
            int size = coeffs.GetUpperBound(0) + 1;

            for (int i = 0; i < size; i++)
            {
                // Pivot on the row with the largest value in this column.
                int maxRow = i;
                for (int row = i + 1; row < size; row++)
                {
                    if (Math.Abs(coeffs[row, i]) > Math.Abs(coeffs[maxRow, i]))
                    {
                        maxRow = row;
                    }
                }
                for (int col = 0; col <= size; col++)
                {
                    double temp = coeffs[i, col];
                    coeffs[i, col] = coeffs[maxRow, col];
                    coeffs[maxRow, col] = temp;
                }

                if (coeffs[i, i] == 0)
                {
                    // All x values are the same: no unique fit, the coefficient stays 0.
                    continue;
                }

                for (int row = 0; row < size; row++)
                {
                    if (row == i)
                    {
                        continue;
                    }
                    double factor = coeffs[row, i] / coeffs[i, i];
                    for (int col = i; col <= size; col++)
                    {
                        coeffs[row, col] -= factor * coeffs[i, col];
                    }
                }
            }

            List<double> result = new List<double>();
            for (int i = 0; i < size; i++)
            {
                result.Add(coeffs[i, i] == 0 ? 0 : coeffs[i, size] / coeffs[i, i]);
            }
            return result;
        }
    }
}
