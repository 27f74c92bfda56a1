using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Billiards.Base.Math
{
    /// <summary>
    /// Cubic curve evaluated as t-monomials times a 4 by 4 basis matrix times the control points.
    /// Pick a basis with a Make method before use; the default all-zero basis gives a zero result.
    /// </summary>
    public class CubicCurve : ParametricCurve
    {
        private const int ORDER = 4;

        public int Order
        {
            get
            {
                return ORDER;
            }
        }

        private Vector4[] controlPoints = new Vector4[ORDER];
        /// <summary>
        /// The setter copies the first four entries into the existing array, so the value must hold
        /// at least 4 points. The getter returns the live array.
        /// </summary>
        public Vector4[] ControlPoints
        {
            get
            {
                return this.controlPoints;
            }
            set
            {
                for (int i = 0; i < this.controlPoints.Length; i++)
                {
                    // W weights each point and multiplies its XYZ during evaluation. W must be 1
                    // for an unweighted curve.
                    this.controlPoints[i] = value[i];
                }
            }
        }

        // The "basis matrix" for the spline type
        private float[,] basisMatrix = new float[ORDER, ORDER];

        /// <summary>
        /// Get the value at the provided position
        /// </summary>
        /// <param name="value">Interpolation position between 0.0 and 1.0</param>
        /// <returns>The interpolated value</returns>
        public override Vector3 GetInterpolatedValue(float value)
        {
            Vector3 result = new Vector3();
            float[] monomials = new float[ORDER];

            // An intermediate value in the process
            float[] basisTimesVector = new float[ORDER];

            // a = monomials * basis * controlPoints
            // (Which is easier computationally than monomials * (basis * controlPoints))
            for (uint i = 0; i < ORDER; i++)
            {
                float exponent = (float)(ORDER - i - 1);
                // The monomials run in order t^3, t^2, t, 1. For example, t = 0.5 gives 0.125,
                // 0.25, 0.5, 1.
                monomials[i] = (float)System.Math.Pow(value, exponent);
            }

            for (uint i = 0; i < ORDER; i++)
            {
                basisTimesVector[i] = 0;

                for (uint j = 0; j < ORDER; j++)
                {
                    basisTimesVector[i] += monomials[j] * basisMatrix[j, i];
                }

                result.X += basisTimesVector[i] * controlPoints[i].W * controlPoints[i].X;
                result.Y += basisTimesVector[i] * controlPoints[i].W * controlPoints[i].Y;
                result.Z += basisTimesVector[i] * controlPoints[i].W * controlPoints[i].Z;
            }

            return result;
        }

        /// <summary>
        /// Get the derivative at the provided position
        /// </summary>
        /// <param name="value">Interpolation position between 0.0 and 1.0</param>
        /// <returns>The interpolated derivative</returns>
        public override Vector3 GetInterpolatedDerivative(float value)
        {
            Vector3 result = new Vector3();
            float[] derivs = new float[ORDER];

            // An intermediate value in the process
            float[] dBasisTimesVector = new float[ORDER];

            // a = monomials * basis * controlPoints
            // (Which is easier computationally than monomials * (basis * controlPoints))
            for (uint i = 0; i < ORDER; i++)
            {
                float exponent = (float)(ORDER - i - 1);

                // The derivative of the monomials is 3t^2, 2t, 1, 0. The constant term is set to 0
                // here, which also avoids Pow with exponent -1.
                if (exponent > 0)
                    derivs[i] = exponent * (float)System.Math.Pow(value, exponent - 1);
                else derivs[i] = 0;
            }

            for (uint i = 0; i < ORDER; i++)
            {
                dBasisTimesVector[i] = 0;

                for (uint j = 0; j < ORDER; j++)
                {
                    dBasisTimesVector[i] += derivs[j] * basisMatrix[j, i];
                }

                result.X += dBasisTimesVector[i] * controlPoints[i].W * controlPoints[i].X;
                result.Y += dBasisTimesVector[i] * controlPoints[i].W * controlPoints[i].Y;
                result.Z += dBasisTimesVector[i] * controlPoints[i].W * controlPoints[i].Z;
            }

            return result;
        }

        /// <summary>
        /// Configure the curve to be a bezier curve
        /// </summary>
        public void MakeBezier()
        {
            // Row order follows the monomials from t^3 down to 1; each column weights one control
            // point.
            basisMatrix = new float[,]{
                {-1,  3, -3, 1},
                {3, -6,  3, 0},
                {-3,  3,  0, 0},
                {1,  0,  0, 0}
            };
        }

        /// <summary>
        /// Configures the curve to be a catmull-rom cubic spline
        /// </summary>
        public void MakeCatmullRom()
        {
            basisMatrix = new float[,]{
                {-0.5f,  1.5f, -1.5f,  0.5f},
                {1.0f, -2.5f,  2.0f, -0.5f},
                {-0.5f,  0.0f,  0.5f,  0.0f},
                {0.0f,  1.0f,  0.0f,  0.0f}
            };
        }

        /// <summary>
        /// Configure the curve to be a hermite spline
        /// </summary>
        public void MakeHermite()
        {
            // The Hermite control points are P0, P1, T0, T1: two end points followed by two
            // tangents.
            basisMatrix = new float[,]{
                {2, -2,  1,  1},
                {-3,  3, -2, -1},
                {0,  0,  1,  0},
                {1,  0,  0,  0}
            };
        }

        /// <summary>
        /// Configure the curve to be a cubic bspline
        /// NOTE: B-Splines will not pass through ANY of the control
        /// points
        /// </summary>
        public void MakeBspline()
        {
            basisMatrix = new float[,]{
                {-(1.0f/6.0f),  0.5f, -0.5f,  (1.0f/6.0f)},
                {0.5f, -1.0f,  0.5f,  0.0f},
                {-0.5f,  0.0f,  0.5f,  0.0f},
                {(1.0f/6.0f), (4.0f/6.0f), (1.0f/6.0f),  0.0f}
            };
        }
    }
}
