// Stand-in for the host framework: the types of namespace Agilent.SA.BackusDsp that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work. DspVector does the vector arithmetic and
// transforms that src/ calls on it.
#pragma warning disable
namespace Agilent.SA.BackusDsp
{
    /// <summary>How a window's gain is corrected: Auto scales it to unity gain.</summary>
    public enum WindowCorrType { Auto, None }
    /// <summary>Direction of a transform: time to frequency (forward) or back.</summary>
    public enum DirectionType { Time_To_FREQ, FREQ_To_Time, Forward, Reverse, Inverse }
    public partial class DspVector
    {
        /// <summary>Takes a double array as the vector's data (the array itself, so the operations work on it in
        /// place); the caller sets IsComplex and Points.</summary>
        public void SetData(object toCorrect)
        {
            if (toCorrect is float[])
            {
                SetData((float[])toCorrect, IsComplex, ((float[])toCorrect).Length);
                return;
            }
            ArraySegmentDouble = (double[])toCorrect;
            Points = ArraySegmentDouble.Length;
        }
        /// <summary>Whether the data are complex points (interleaved real and imaginary parts).</summary>
        public bool IsComplex { get; set; }
        /// <summary>The number of points (complex points when IsComplex).</summary>
        public int Points { get; set; }
        public double Delta { get; set; }
        /// <summary>Discrete Fourier transform of the complex points in place: Forward/Time_To_FREQ with exp(-j2 pi kn/N),
        /// unscaled; Reverse/Inverse/FREQ_To_Time with exp(+j2 pi kn/N), scaled by 1/N (so the two are inverse).</summary>
        public void Inplace_FFT(global::Agilent.SA.BackusDsp.DirectionType direction)
        {
            bool inverse = direction == DirectionType.Reverse || direction == DirectionType.Inverse || direction == DirectionType.FREQ_To_Time;
            int n = Points;
            double[] data = ArraySegmentDouble ?? FloatPoints();
            double[] result = new double[2 * n];
            for (int k = 0; k < n; k++)
            {
                double re = 0, im = 0;
                for (int j = 0; j < n; j++)
                {
                    double a = (inverse ? 2.0 : -2.0) * global::System.Math.PI * (((long)k * j) % n) / n;
                    double c = global::System.Math.Cos(a), s = global::System.Math.Sin(a);
                    re += data[2 * j] * c - data[2 * j + 1] * s;
                    im += data[2 * j] * s + data[2 * j + 1] * c;
                }
                result[2 * k] = inverse ? re / n : re;
                result[2 * k + 1] = inverse ? im / n : im;
            }
            global::System.Array.Copy(result, data, 2 * n);
            KeepFloatPoints(data);
        }
        /// <summary>Each point becomes its squared magnitude (a real vector).</summary>
        public void Inplace_MagnitudeSquared()
        {
            double[] data = ArraySegmentDouble ?? FloatPoints();
            for (int i = 0; i < Points; i++)
            {
                data[i] = IsComplex ? data[2 * i] * data[2 * i] + data[2 * i + 1] * data[2 * i + 1] : data[i] * data[i];
            }
            IsComplex = false;
            KeepFloatPoints(data);
        }
        /// <summary>The values of a float vector (its Data from Offset) as doubles.</summary>
        private double[] FloatPoints()
        {
            float[] floats = (float[])Data;
            double[] data = new double[floats.Length - Offset];
            for (int i = 0; i < data.Length; i++)
                data[i] = floats[Offset + i];
            return data;
        }
        /// <summary>Writes the values back into a float vector's Data (from Offset); a double vector works on its own array.</summary>
        private void KeepFloatPoints(double[] data)
        {
            float[] floats = Data as float[];
            if (ArraySegmentDouble != null || floats == null)
                return;
            for (int i = 0; i < data.Length; i++)
                floats[Offset + i] = (float)data[i];
        }
        /// <summary>This vector becomes the point-by-point quotient of two real vectors.</summary>
        public void Binary_Divide(global::Agilent.SA.BackusDsp.DspVector measVec, global::Agilent.SA.BackusDsp.DspVector refVec)
        {
            int n = global::System.Math.Min(measVec.Points, refVec.Points);
            double[] result = new double[n];
            for (int i = 0; i < n; i++)
            {
                result[i] = measVec.ArraySegmentDouble[i] / refVec.ArraySegmentDouble[i];
            }
            ArraySegmentDouble = result;
            Points = n;
            IsComplex = false;
        }
        /// <summary>Each (real) point becomes its base-10 logarithm.</summary>
        public void Inplace_Log10() { Apply(global::System.Math.Log10); }
        /// <summary>Each (real) point becomes its absolute value.</summary>
        public void Inplace_Abs() { Apply(global::System.Math.Abs); }
        /// <summary>Each (real) point x becomes 10 to the x.</summary>
        public void Inplace_Exp10() { Apply(x => global::System.Math.Pow(10.0, x)); }
        /// <summary>Adds a constant to each (real) point.</summary>
        public void Inplace_Offset(int offset) { Apply(x => x + offset); }
        /// <summary>This vector becomes one point, the mean of the (real) points of the given vector.</summary>
        public void Stat_Mean(global::Agilent.SA.BackusDsp.DspVector measVec)
        {
            double sum = 0;
            for (int i = 0; i < measVec.Points; i++)
            {
                sum += measVec.ArraySegmentDouble[i];
            }
            double mean = measVec.Points > 0 ? sum / measVec.Points : 0.0;
            ArraySegmentDouble = new[] { mean };
            Points = 1;
            IsComplex = false;
        }
        /// <summary>The data: the points, interleaved real and imaginary parts when complex.</summary>
        public double[] ArraySegmentDouble { get; set; }
        /// <summary>Takes the segment's values as the data (a copy), complex points when isComplex.</summary>
        public void SetData(global::Agilent.Common.MemoryManager.ArraySegmentEx<double> segment, bool isComplex)
        {
            double[] data = new double[segment.Count];
            global::System.Array.Copy(segment.InnerArray(), segment.InnerLowerBound, data, 0, segment.Count);
            ArraySegmentDouble = data;
            IsComplex = isComplex;
            Points = isComplex ? segment.Count / 2 : segment.Count;
        }
        /// <summary>Swaps the first and the second half of the points (point i goes to (i + Points/2) mod Points).</summary>
        public void Inplace_SwapHalves()
        {
            int width = IsComplex ? 2 : 1;
            int n = Points;
            double[] data = ArraySegmentDouble;
            double[] result = new double[n * width];
            for (int i = 0; i < n; i++)
            {
                global::System.Array.Copy(data, i * width, result, ((i + n / 2) % n) * width, width);
            }
            global::System.Array.Copy(result, data, n * width);
        }
        private void Apply(global::System.Func<double, double> f)
        {
            double[] data = ArraySegmentDouble;
            for (int i = 0; i < Points; i++)
            {
                data[i] = f(data[i]);
            }
        }
        /// <summary>Takes a float array as the vector's data (the array itself, from index 0): totalPointsInBuffer
        /// values, complex points (interleaved real and imaginary parts) when isComplex.</summary>
        public void SetData(float[] sourcebuffer, bool isComplex, int totalPointsInBuffer)
        {
            Data = sourcebuffer;
            Offset = 0;
            IsComplex = isComplex;
            Points = isComplex ? totalPointsInBuffer / 2 : totalPointsInBuffer;
        }
        /// <summary>The vector's own array (double[] or float[]), interleaved real and imaginary parts when complex.</summary>
        public global::System.Array Data { get; set; }
        public int Offset { get; set; }
        /// <summary>Real DFT in place of the Points (N, a power of two) real float values: the N/2 + 1 complex bins
        /// from DC to N/2, unscaled, exp(-j2 pi kn/N). The vector becomes complex; its data grow when they cannot
        /// hold the N + 2 values.</summary>
        public void Inplace_RealDFT()
        {
            int n = Points;
            double[] re = new double[n], im = new double[n];
            for (int i = 0; i < n; i++)
                re[i] = ((float[])Data)[Offset + i];
            Fft(re, im, false);
            float[] data = Fit(n + 2);
            for (int k = 0; k <= n / 2; k++)
            {
                data[Offset + 2 * k] = (float)re[k];
                data[Offset + 2 * k + 1] = (float)im[k];
            }
            IsComplex = true;
            Points = n / 2 + 1;
        }
        public void Inplace_Magnitude() { }
        /// <summary>Inverse of Inplace_RealDFT: the Points complex bins from DC to N/2 become N = 2 (Points - 1)
        /// real values (the bins above N/2 are the conjugates of those below), scaled by 1/N.</summary>
        public void Inplace_InverseRealDFT(bool arg0)
        {
            int n = 2 * (Points - 1);
            double[] re = new double[n], im = new double[n];
            float[] bins = (float[])Data;
            for (int k = 0; k <= n / 2; k++)
            {
                re[k] = bins[Offset + 2 * k];
                im[k] = bins[Offset + 2 * k + 1];
                if (k > 0 && k < n / 2)
                {
                    re[n - k] = re[k];
                    im[n - k] = -im[k];
                }
            }
            Fft(re, im, true);
            float[] data = Fit(n);
            for (int i = 0; i < n; i++)
                data[Offset + i] = (float)(re[i] / n);
            IsComplex = false;
            Points = n;
        }
        /// <summary>This vector becomes the point-by-point complex product of two complex float vectors.</summary>
        public void Binary_Multiply(global::Agilent.SA.BackusDsp.DspVector workVec, global::Agilent.SA.BackusDsp.DspVector filVec)
        {
            int n = global::System.Math.Min(workVec.Points, filVec.Points);
            float[] w = (float[])workVec.Data, f = (float[])filVec.Data;
            float[] result = new float[2 * n];
            for (int i = 0; i < n; i++)
            {
                double a = w[workVec.Offset + 2 * i], b = w[workVec.Offset + 2 * i + 1];
                double c = f[filVec.Offset + 2 * i], d = f[filVec.Offset + 2 * i + 1];
                result[2 * i] = (float)(a * c - b * d);
                result[2 * i + 1] = (float)(a * d + b * c);
            }
            global::System.Array.Copy(result, 0, Fit(2 * n), Offset, 2 * n);
            IsComplex = true;
            Points = n;
        }
        /// <summary>Gives the float data room for count values from Offset (a new array when they do not fit).</summary>
        private float[] Fit(int count)
        {
            if (Data != null && Data.Length - Offset >= count)
                return (float[])Data;
            float[] grown = new float[count];
            if (Data != null)
                global::System.Array.Copy(Data, Offset, grown, 0, global::System.Math.Min(count, Data.Length - Offset));
            Data = grown;
            Offset = 0;
            return grown;
        }
        /// <summary>Radix-2 complex FFT in place (the length a power of two), unscaled; exp(+j) when inverse.</summary>
        private static void Fft(double[] re, double[] im, bool inverse)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                    j ^= bit;
                j ^= bit;
                if (i < j)
                {
                    double t = re[i]; re[i] = re[j]; re[j] = t;
                    t = im[i]; im[i] = im[j]; im[j] = t;
                }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double angle = (inverse ? 2.0 : -2.0) * global::System.Math.PI / len;
                for (int start = 0; start < n; start += len)
                {
                    for (int k = 0; k < len / 2; k++)
                    {
                        double c = global::System.Math.Cos(angle * k), sn = global::System.Math.Sin(angle * k);
                        int a = start + k, b = a + len / 2;
                        double xr = re[b] * c - im[b] * sn, xi = re[b] * sn + im[b] * c;
                        re[b] = re[a] - xr; im[b] = im[a] - xi;
                        re[a] += xr; im[a] += xi;
                    }
                }
            }
        }
        /// <summary>A vector over the given array (complex points, interleaved, when isComplex).</summary>
        public DspVector(double[] iqvolts, bool isComplex)
        {
            Data = iqvolts; ArraySegmentDouble = iqvolts; IsComplex = isComplex;
            Points = isComplex ? iqvolts.Length / 2 : iqvolts.Length;
        }
        /// <summary>A vector of the given element type (double or float) and number of points, zeroed.</summary>
        public DspVector(global::System.Type elementType, bool isComplex, int points)
        {
            Data = global::System.Array.CreateInstance(elementType, isComplex ? 2 * points : points);
            ArraySegmentDouble = Data as double[]; IsComplex = isComplex; Points = points;
        }
        /// <summary>Resamples the (double) input into this vector by the coefficients' factor: output point k is the
        /// mean of input points k*factor .. (k+1)*factor-1 (a plain boxcar anti-alias filter), as many points as this
        /// vector holds and the input gives. The work vector and the state are not used.</summary>
        public void HighLevel_Resample(global::Agilent.SA.BackusDsp.DspVector vectorToDecimate, global::Agilent.SA.BackusDsp.DspVector iqv, global::Agilent.Physics.Device.DspResampleCoef decimationCoef, global::Agilent.Physics.Device.DspResampleState decimationState)
        {
            double[] input = (double[])vectorToDecimate.Data;
            int width = vectorToDecimate.IsComplex ? 2 : 1;
            double factor = decimationCoef.Factor;
            int n = global::System.Math.Min(Points, (int)global::System.Math.Floor(vectorToDecimate.Points / factor));
            for (int k = 0; k < n; k++)
            {
                int first = (int)global::System.Math.Round(k * factor), last = global::System.Math.Min(vectorToDecimate.Points, (int)global::System.Math.Round((k + 1) * factor));
                for (int c = 0; c < width; c++)
                {
                    double sum = 0;
                    for (int j = first; j < last; j++) sum += input[j * width + c];
                    Data.SetValue(sum / global::System.Math.Max(1, last - first), k * width + c);
                }
            }
        }
        /// <summary>A vector over the given float array (complex points, interleaved, when isComplex); the operations work on it in place.</summary>
        public DspVector(float[] scaledData, bool isComplex) { SetData(scaledData, isComplex, scaledData.Length); }
        /// <summary>
        /// Multiplies the points by a Kaiser window of that beta (w(i) = I0(beta sqrt(1 - (2i/(N-1) - 1)^2)) / I0(beta));
        /// WindowCorrType.Auto scales the window to unity gain (its mean is 1), None leaves it as it is.
        /// </summary>
        public void Inplace_WindowKaiser(double beta, object correction)
        {
            int n = Points;
            double[] w = new double[n];
            double sum = 0;
            for (int i = 0; i < n; i++)
            {
                double x = n > 1 ? 2.0 * i / (n - 1) - 1.0 : 0.0;
                w[i] = BesselI0(beta * global::System.Math.Sqrt(global::System.Math.Max(0.0, 1 - x * x))) / BesselI0(beta);
                sum += w[i];
            }
            double scale = correction is WindowCorrType && (WindowCorrType)correction == WindowCorrType.Auto && sum > 0 ? n / sum : 1.0;
            double[] data = ArraySegmentDouble ?? FloatPoints();
            int width = IsComplex ? 2 : 1;
            for (int i = 0; i < n; i++)
                for (int c = 0; c < width; c++)
                    data[i * width + c] *= w[i] * scale;
            KeepFloatPoints(data);
        }
        /// <summary>The modified Bessel function of the first kind, order 0 (its power series).</summary>
        private static double BesselI0(double x)
        {
            double sum = 1, term = 1;
            for (int k = 1; k < 50; k++)
            {
                term *= (x / (2 * k)) * (x / (2 * k));
                sum += term;
            }
            return sum;
        }
        public DspVector() { }
    }

}
