// Stand-in for an outside library of the host framework: the types of namespace Mapack that src/ uses, only the members it calls.
// A small dense matrix of doubles: products, transpose, determinant, inverse and solve (LU for square
// matrices, least squares by Householder QR when there are more rows than columns).
#pragma warning disable
namespace Mapack
{
    public partial class Matrix
    {
        private readonly double[,] m_Data;

        public Matrix(int rows, int columns) { m_Data = new double[rows, columns]; }
        public Matrix() : this(0, 0) { }

        public int Rows { get { return m_Data.GetLength(0); } }
        public int Columns { get { return m_Data.GetLength(1); } }

        public double this[int row, int column] { get { return m_Data[row, column]; } set { m_Data[row, column] = value; } }

        public global::Mapack.Matrix Transpose()
        {
            Matrix t = new Matrix(Columns, Rows);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    t.m_Data[j, i] = m_Data[i, j];
            return t;
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            if (a.Columns != b.Rows)
                throw new global::System.ArgumentException("Matrix dimensions do not agree.");
            Matrix p = new Matrix(a.Rows, b.Columns);
            for (int i = 0; i < a.Rows; i++)
                for (int j = 0; j < b.Columns; j++)
                {
                    double sum = 0.0;
                    for (int k = 0; k < a.Columns; k++)
                        sum += a.m_Data[i, k] * b.m_Data[k, j];
                    p.m_Data[i, j] = sum;
                }
            return p;
        }

        /// <summary>Determinant of a square matrix, by LU decomposition with partial pivoting.</summary>
        public double Determinant
        {
            get
            {
                double[,] lu; int[] piv; int sign;
                Decompose(out lu, out piv, out sign);
                double det = sign;
                for (int i = 0; i < Rows; i++)
                    det *= lu[i, i];
                return det;
            }
        }

        /// <summary>Inverse of a square matrix (throws when it is singular).</summary>
        public global::Mapack.Matrix Inverse
        {
            get
            {
                Matrix identity = new Matrix(Rows, Rows);
                for (int i = 0; i < Rows; i++)
                    identity.m_Data[i, i] = 1.0;
                return Solve(identity);
            }
        }

        /// <summary>X with this * X = y: exact for a square matrix, least squares when there are more rows than columns.</summary>
        public global::Mapack.Matrix Solve(global::Mapack.Matrix y)
        {
            if (y.Rows != Rows)
                throw new global::System.ArgumentException("Matrix row dimensions must agree.");
            return Rows == Columns ? SolveLU(y) : SolveQR(y);
        }

        private void Decompose(out double[,] lu, out int[] piv, out int sign)
        {
            if (Rows != Columns)
                throw new global::System.ArgumentException("Matrix must be square.");
            int n = Rows;
            lu = (double[,])m_Data.Clone();
            piv = new int[n];
            for (int i = 0; i < n; i++)
                piv[i] = i;
            sign = 1;
            for (int k = 0; k < n; k++)
            {
                int p = k;
                for (int i = k + 1; i < n; i++)
                    if (global::System.Math.Abs(lu[i, k]) > global::System.Math.Abs(lu[p, k]))
                        p = i;
                if (p != k)
                {
                    for (int j = 0; j < n; j++) { double t = lu[p, j]; lu[p, j] = lu[k, j]; lu[k, j] = t; }
                    int tp = piv[p]; piv[p] = piv[k]; piv[k] = tp;
                    sign = -sign;
                }
                if (lu[k, k] != 0.0)
                    for (int i = k + 1; i < n; i++)
                    {
                        lu[i, k] /= lu[k, k];
                        for (int j = k + 1; j < n; j++)
                            lu[i, j] -= lu[i, k] * lu[k, j];
                    }
            }
        }

        private Matrix SolveLU(Matrix y)
        {
            double[,] lu; int[] piv; int sign;
            Decompose(out lu, out piv, out sign);
            int n = Rows, m = y.Columns;
            for (int k = 0; k < n; k++)
                if (lu[k, k] == 0.0)
                    throw new global::System.InvalidOperationException("Matrix is singular.");
            Matrix x = new Matrix(n, m);
            for (int i = 0; i < n; i++)
                for (int j = 0; j < m; j++)
                    x.m_Data[i, j] = y.m_Data[piv[i], j];
            for (int k = 0; k < n; k++)
                for (int i = k + 1; i < n; i++)
                    for (int j = 0; j < m; j++)
                        x.m_Data[i, j] -= x.m_Data[k, j] * lu[i, k];
            for (int k = n - 1; k >= 0; k--)
            {
                for (int j = 0; j < m; j++)
                    x.m_Data[k, j] /= lu[k, k];
                for (int i = 0; i < k; i++)
                    for (int j = 0; j < m; j++)
                        x.m_Data[i, j] -= x.m_Data[k, j] * lu[i, k];
            }
            return x;
        }

        private Matrix SolveQR(Matrix y)
        {
            int rows = Rows, cols = Columns, m = y.Columns;
            if (rows < cols)
                throw new global::System.InvalidOperationException("Matrix must have at least as many rows as columns.");
            double[,] qr = (double[,])m_Data.Clone();
            double[] diag = new double[cols];
            for (int k = 0; k < cols; k++)
            {
                double nrm = 0.0;
                for (int i = k; i < rows; i++)
                    nrm = Hypot(nrm, qr[i, k]);
                if (nrm != 0.0)
                {
                    if (qr[k, k] < 0) nrm = -nrm;
                    for (int i = k; i < rows; i++)
                        qr[i, k] /= nrm;
                    qr[k, k] += 1.0;
                    for (int j = k + 1; j < cols; j++)
                    {
                        double s = 0.0;
                        for (int i = k; i < rows; i++)
                            s += qr[i, k] * qr[i, j];
                        s = -s / qr[k, k];
                        for (int i = k; i < rows; i++)
                            qr[i, j] += s * qr[i, k];
                    }
                }
                diag[k] = -nrm;
            }
            for (int k = 0; k < cols; k++)
                if (diag[k] == 0.0)
                    throw new global::System.InvalidOperationException("Matrix is rank deficient.");
            double[,] b = (double[,])y.m_Data.Clone();
            for (int k = 0; k < cols; k++)
                for (int j = 0; j < m; j++)
                {
                    double s = 0.0;
                    for (int i = k; i < rows; i++)
                        s += qr[i, k] * b[i, j];
                    s = -s / qr[k, k];
                    for (int i = k; i < rows; i++)
                        b[i, j] += s * qr[i, k];
                }
            Matrix x = new Matrix(cols, m);
            for (int k = cols - 1; k >= 0; k--)
                for (int j = 0; j < m; j++)
                {
                    double s = b[k, j];
                    for (int i = k + 1; i < cols; i++)
                        s -= qr[k, i] * x.m_Data[i, j];
                    x.m_Data[k, j] = s / diag[k];
                }
            return x;
        }

        /// <summary>
        /// This stub squares and adds both arguments directly. Mapack's own QR hypotenuse divides
        /// by the larger magnitude first, so the two can give different norms for entries whose
        /// squares overflow or underflow a double.
        /// </summary>
        private static double Hypot(double a, double b)
        {
            return global::System.Math.Sqrt(a * a + b * b);
        }
    }

}
