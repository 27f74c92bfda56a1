/*
 * Evaluates a two-point curve as a row of powers of t, times a 2×2 basis matrix, times the control
 * points, with each point's X, Y and Z scaled by its W. GetInterpolatedDerivative runs the same
 * product with the powers differentiated. MakeLerp loads the basis matrix that makes both a
 * straight-line blend. Until MakeLerp runs, the matrix holds zeros and both methods return the
 * zero vector.
 */
using System;
using Microsoft.Xna.Framework;

namespace Billiards.Base.Math
{
    public class LinearCurve : ParametricCurve
    {
        #region Methods
        public override Vector3 GetInterpolatedValue(float value)
        {
            Vector3 result = new Vector3();

            float[] monomials = new float[ORDER];
            float exponent = 0.0f;
            float[] basisTimesVector = new float[ORDER];

            // monomials holds the powers t^(ORDER-1) .. t^0, highest first; for ORDER 2 that is
            // (t, 1).
            for (uint i = 0; i < ORDER; i++)
            {
                exponent = ORDER - (float)i - 1;
                // Pow(0, 0) returns 1, so the constant term stays 1 even at t = 0.
                monomials[i] = (float)System.Math.Pow(value, exponent);
            }

            for (uint i = 0; i < ORDER; i++)
            {
                basisTimesVector[i] = 0.0f;
                for (uint j = 0; j < ORDER; j++)
                {
                    // Column i of the basis matrix gives the weight of control point i. With the
                    // MakeLerp matrix and t = 0.25, weight 0 is 0.25·(-1) + 1·1 = 0.75 and weight
                    // 1 is 0.25·1 + 1·0 = 0.25.
                    basisTimesVector[i] += monomials[j] * basisMatrix[j, i];
                }

                result.X += basisTimesVector[i] * controlPoints[i].W * controlPoints[i].X;
                result.Y += basisTimesVector[i] * controlPoints[i].W * controlPoints[i].Y;
                result.Z += basisTimesVector[i] * controlPoints[i].W * controlPoints[i].Z;

            }

            return result;
        }

        public override Vector3 GetInterpolatedDerivative(float value)
        {
            Vector3 result = new Vector3();

            float[] derivs = new float[ORDER];
            float exponent = 0.0f;
            float[] dBasisTimesVector = new float[ORDER];

            for (uint i = 0; i < ORDER; i++)
            {
                exponent = ORDER - (float)i - 1;
                // The constant term has zero slope, and skipping it avoids raising t to -1. For
                // ORDER 2 the derivative row is (1, 0), so the MakeLerp weights are -1 and 1 for
                // every t, giving the W-scaled P1 minus the W-scaled P0.
                if (exponent > 0)
                {
                    derivs[i] = exponent * (float)System.Math.Pow(value, exponent - 1);

                }
                else
                {
                    derivs[i] = 0.0f;
                }
            }

            for (uint i = 0; i < ORDER; i++)
            {
                dBasisTimesVector[i] = 0.0f;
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

        public void MakeLerp()
        {
            // Row 0 holds the t coefficients and row 1 the constants, giving weights 1 - t and t.
            // At t = 0 the result is control point 0 and at t = 1 it is control point 1, each
            // scaled by its W.
            basisMatrix = new float[,]
            {
                {-1,1},
                {1,0}
            };
        }
        #endregion

        #region Properties
        public int Order
        {
            get
            {
                return ORDER;
            }
        }
        #endregion

        #region Attributes
        private const int ORDER = 2;
        private Vector4[] controlPoints = new Vector4[ORDER];
        private float[,] basisMatrix = new float[ORDER, ORDER];
        #endregion
    }
}
