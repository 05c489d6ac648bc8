/*
 * Keeps a discrete Bayesian posterior over a grid of the two parameters of a Weibull-shaped
 * psychometric function and picks the next stimulus by expected information gain. The constructor
 * builds log-spaced grids for a and b and a uniform joint prior, and precomputes the success
 * probability and its entropy for every (x, a, b) cell. update multiplies the prior in place by
 * the likelihood of one observed response and renormalizes, so prior always holds the current
 * posterior. getBestX scans xvals through infogain, while mean and confInterval summarize the
 * marginals of the same array. Every x passed in must exactly equal an entry of the constructor's
 * xv, because lookup uses exact double equality.
 */
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace QuateVia.adaptation
{
	/// <summary>
	///     Psychometric model
	/// </summary>
	internal class PsiModel
	{
		// ReSharper disable FieldCanBeMadeReadOnly.Local
		private readonly double[] xvals;
		/// <summary>
		/// Log-spaced grid from astart to aend inclusive; for example astart 1, aend 100 and
		/// apoints 3 give 1, 10, 100.
		/// </summary>
		private readonly double[] a;
		private readonly double[] b;
		/// <summary>
		/// Joint probability indexed [a index, b index]; it sums to 1 after construction and after
		/// each update.
		/// </summary>
		private readonly double[,] prior;
		/// <summary>
		/// Success probability indexed [x index, a index, b index], filled once so update and
		/// infogain never recompute psi.
		/// </summary>
		private readonly double[,,] psi_tbl;
		/// <summary>
		/// Binary entropy in bits of the matching psi_tbl entry, used for the expected-entropy term
		/// of infogain.
		/// </summary>
		private readonly double[,,] h_psi_tbl;


		public PsiModel(double[] xv, double astart, double aend, int apoints, double bstart, double bend, int bpoints, double gamma, double delta)
		{
			xvals = xv;
			int i = 0;

			a = new double[apoints];
			i = 0;
			double a1 = Math.Log(astart);
			while (i < apoints)
			{
				a[i] = Math.Exp(a1);
				i += 1;
				// Adds a constant step in log space, so consecutive values share a constant ratio
				// rather than a constant difference.
				a1 += (Math.Log(aend) - Math.Log(astart)) / (apoints - 1);
			}
			b = new double[bpoints];
			i = 0;
			double b1 = Math.Log(bstart);
			while (i < bpoints)
			{
				b[i] = Math.Exp(b1);
				i += 1;
				b1 += (Math.Log(bend) - Math.Log(bstart)) / (bpoints - 1);
			}

			prior = new double[a.GetLength(0), b.GetLength(0)];
			for (int j = 0; j < a.GetLength(0); j++)
			{
				for (int h = 0; h < b.GetLength(0); h++)
				{
					// Uniform start, for example 0.01 per cell on a 10 by 10 grid.
					prior[j, h] = 1.0 / (a.GetLength(0) * b.GetLength(0));
				}
			}
			psi_tbl = new double[xvals.GetLength(0), a.GetLength(0), b.GetLength(0)];
			h_psi_tbl = new double[xvals.GetLength(0), a.GetLength(0), b.GetLength(0)];
			for (int k = 0; k < xvals.GetLength(0); k++)
			{
				for (int l = 0; l < a.GetLength(0); l++)
				{
					for (int m = 0; m < b.GetLength(0); m++)
					{
						psi_tbl[k, l, m] = psi(xvals[k], a[l], b[m], gamma, delta);
						h_psi_tbl[k, l, m] = h(psi_tbl[k, l, m]);
					}
				}
			}
		}

		private double h(double p)
		{
			// Binary entropy in bits, so h(0.5) is 1. The 1e-100 keeps the log finite when p is 0
			// or 1, which makes that term 0 times a finite number instead of NaN.
			return ((p * Math.Log(p + 1e-100)) + ((1 - p) * Math.Log(1 - p + 1e-100))) / -Math.Log(2);
		}

		/// <summary>
		/// Returns exp of the posterior expectation of log a (i == 0) or log b (i == 1), which is a
		/// geometric mean on the log-spaced grid; any other i returns -1.
		/// </summary>
		public double mean(int i)
		{
			double z = 0.0;
			if (i == 0)
			{
				double[] marg = marginal(i);
				for (int j = 0; j < marg.GetLength(0); j++)
				{
					z += Math.Log(a[j]) * marg[j];
				}
			}
			else if (i == 1)
			{
				double[] marg = marginal(i);
				for (int j = 0; j < marg.GetLength(0); j++)
				{
					z += Math.Log(b[j]) * marg[j];
				}
			}
			else
			{
				return -1;
			}

			return Math.Exp(z);
		}

		/// <summary>
		/// Walks the marginal in from each end, adding mass until adding the next cell would exceed
		/// the tail share (1 - itv) / 2, and returns the grid values reached; itv 0.9 gives 0.05
		/// per tail.
		/// </summary>
		public double[] confInterval(int i, double itv)
		{
			double[] conf = new double[2];
			conf[0] = 0;
			conf[1] = 0;
			double intv = (1 - itv) / 2;
			if (i == 0)
			{
				double[] marg = marginal(i);
				for (int j = 0; j < marg.GetLength(0); j++)
				{
					conf[0] += marg[j];
					if (conf[0] + marg[j + 1] > intv)
					{
						conf[0] = a[j];
						break;
					}
				}
				for (int j = marg.GetLength(0) - 1; j > 0; j--)
				{
					conf[1] += marg[j];
					if (conf[1] + marg[j - 1] > intv)
					{
						conf[1] = a[j];
						break;
					}
				}
			}
			else if (i == 1)
			{
				double[] marg = marginal(i);
				for (int j = 0; j < marg.GetLength(0); j++)
				{
					conf[0] += marg[j];
					if (conf[0] + marg[j + 1] > intv)
					{
						conf[0] = b[j];
						break;
					}
				}

				for (int j = marg.GetLength(0) - 1; j > 0; j--)
				{
					conf[1] += marg[j];
					if (conf[1] + marg[j - 1] > intv)
					{
						conf[1] = b[j];
						break;
					}
				}
			}
			else
			{
				return null;
			}

			return conf;
		}

		/// <summary>
		/// Sums the joint prior over the other parameter; i == 0 gives the a marginal, i == 1 the b
		/// marginal, any other value null.
		/// </summary>
		private double[] marginal(int i)
		{
			double[] marg;
			if (i == 0)
			{
				marg = new double[prior.GetLength(0)];
				for (int j = 0; j < prior.GetLength(0); j++)
				{
					for (int h = 0; h < prior.GetLength(1); h++)
					{
						marg[j] = marg[j] + prior[j, h];
					}
				}
			}
			else if (i == 1)
			{
				marg = new double[prior.GetLength(1)];
				for (int h = 0; h < prior.GetLength(1); h++)
				{
					for (int j = 0; j < prior.GetLength(0); j++)
					{
						marg[h] = marg[h] + prior[j, h];
					}
				}
			}
			else
			{
				return null;
			}

			return marg;
		}

		public void update(double x, int result)
		{
			int i = indexOf(xvals, x);
			if (i == -1)
			{
				Debug.LogError("Error! Can't find the x value!");
				return;
			}
			double z = 0.0;
			double[,] post = new double[prior.GetLength(0), prior.GetLength(1)];
			// Only result == 1 uses psi as the likelihood; every other value is treated as a
			// failure and uses 1 - psi.
			if (result == 1)
			{
				for (int j = 0; j < post.GetLength(0); j++)
				{
					for (int h = 0; h < post.GetLength(1); h++)
					{
						post[j, h] = prior[j, h] * psi_tbl[i, j, h];
					}
				}
			}
			else
			{
				for (int j = 0; j < post.GetLength(0); j++)
				{
					for (int h = 0; h < post.GetLength(1); h++)
					{
						post[j, h] = prior[j, h] * (1 - psi_tbl[i, j, h]);
					}
				}
			}
			for (int j = 0; j < post.GetLength(0); j++)
			{
				for (int h = 0; h < post.GetLength(1); h++)
				{
					z += post[j, h];
				}
			}
			// Divides by the total so the new prior sums to 1 again.
			for (int j = 0; j < post.GetLength(0); j++)
			{
				for (int h = 0; h < post.GetLength(1); h++)
				{
					prior[j, h] = post[j, h] / z;
				}
			}
		}

		/// <summary>
		/// Entropy of the predicted success probability minus the expected entropy given the
		/// parameters, which is the mutual information in bits between the response at x and (a,
		/// b); returns -1 when x is not in xvals.
		/// </summary>
		private double infogain(double x)
		{
			int j = indexOf(xvals, x);
			if (j == -1)
			{
				Debug.LogError("Error. The value " + x + " not found in xvals!");
				return -1;
			}
			double pc = 0.0;
			double h = 0.0;
			for (int k = 0; k < prior.GetLength(0); k++)
			{
				for (int l = 0; l < prior.GetLength(1); l++)
				{
					pc += prior[k, l] * psi_tbl[j, k, l];
					h += prior[k, l] * h_psi_tbl[j, k, l];
				}
			}
			return this.h(pc) - h;
		}

		private int indexOf(double[] vector, double val)
		{
			for (int i = 0; i < vector.GetLength(0); i++)
			{
				// Exact floating-point match, so a value recomputed by arithmetic may not be
				// found.
				if (vector[i] == val)
				{
					return i;
				}
			}
			return -1;
		}

		private double psi(double x, double a, double b, double gamma, double delta)
		{
			// Equals gamma at x = 0 and approaches 1 - delta as x grows, with a as scale and b as
			// slope.
			return 1 - delta - ((1 - gamma - delta) * Math.Exp(-Math.Pow(x / a, b)));
		}

		/// <summary>
		/// Keeps the first x with the strictly largest gain; when no gain is above 0 it returns 0.0
		/// even if 0.0 is not in xvals.
		/// </summary>
		public double getBestX()
		{
			double igain = 0.0;
			double iX = 0.0;
			for (int i = 0; i < xvals.GetLength(0); i++)
			{
				double v = infogain(xvals[i]);
				if (v > igain)
				{
					igain = v;
					iX = xvals[i];
				}
			}
			return iX;
		}
	}
}
