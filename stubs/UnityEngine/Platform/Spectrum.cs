// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
using System;

namespace UnityEngine
{
    /// <summary>Magnitude spectrum by a radix-2 FFT, for AudioSource.GetSpectrumData.</summary>
    internal static class Spectrum
    {
        /// <summary>Fills bins (n values) from input (2n values) after applying the window.</summary>
        internal static void Compute(float[] input, float[] bins, FFTWindow window)
        {
            int size = input.Length;
            var re = new double[size];
            var im = new double[size];
            for (int i = 0; i < size; i++)
            {
                re[i] = input[i] * Weight(window, i, size);
            }
            Transform(re, im);
            for (int k = 0; k < bins.Length; k++)
            {
                bins[k] = (float)(Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / bins.Length);
            }
        }

        private static double Weight(FFTWindow window, int i, int size)
        {
            double x = (double)i / (size - 1);
            switch (window)
            {
                case FFTWindow.Triangle:
                    return 1d - Math.Abs(2d * x - 1d);
                case FFTWindow.Hamming:
                    return 0.54 - 0.46 * Math.Cos(2d * Math.PI * x);
                case FFTWindow.Hanning:
                    return 0.5 - 0.5 * Math.Cos(2d * Math.PI * x);
                case FFTWindow.Blackman:
                    return 0.42 - 0.5 * Math.Cos(2d * Math.PI * x) + 0.08 * Math.Cos(4d * Math.PI * x);
                case FFTWindow.BlackmanHarris:
                    return 0.35875 - 0.48829 * Math.Cos(2d * Math.PI * x) + 0.14128 * Math.Cos(4d * Math.PI * x) - 0.01168 * Math.Cos(6d * Math.PI * x);
                default:
                    return 1d;
            }
        }

        private static void Transform(double[] re, double[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j ^= bit;
                if (i < j)
                {
                    (re[i], re[j]) = (re[j], re[i]);
                    (im[i], im[j]) = (im[j], im[i]);
                }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double angle = -2d * Math.PI / len;
                double wr = Math.Cos(angle), wi = Math.Sin(angle);
                for (int i = 0; i < n; i += len)
                {
                    double cr = 1d, ci = 0d;
                    for (int k = 0; k < len / 2; k++)
                    {
                        int a = i + k, b = i + k + len / 2;
                        double tr = re[b] * cr - im[b] * ci;
                        double ti = re[b] * ci + im[b] * cr;
                        re[b] = re[a] - tr;
                        im[b] = im[a] - ti;
                        re[a] += tr;
                        im[a] += ti;
                        double nr = cr * wr - ci * wi;
                        ci = cr * wi + ci * wr;
                        cr = nr;
                    }
                }
            }
        }
    }
}
