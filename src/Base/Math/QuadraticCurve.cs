using System;

using Microsoft.Xna.Framework;

namespace Billiards.Base.Math
{
    /// <summary>
    /// Rational quadratic Bézier evaluated as T x basis x control points, with each point's W
    /// scaling its weight.
    /// </summary>
    public class QuadraticCurve : ParametricCurve
    {
        private const int ORDER = 3;
        /// <summary>
        /// Each point's XYZ is multiplied by its W; a W of zero removes that point's influence.
        /// </summary>
        private Vector4[] controlPoints = new Vector4[ORDER];   // n + 1, where n is the degree
        /// <summary>
        /// Starts all zero, so both evaluations return the zero vector until MakeBezier is called.
        /// </summary>
        private float[,] basisMatrix = new float[ORDER, ORDER];     // (n + 1)^2

        public int Order { get { return ORDER; } }
        public Vector4[] ControlPoints 
        {
            get { return controlPoints; }
            set
            {
                for (int i = 0; i < controlPoints.Length; i++)
                {
                    // Copies element-wise into the fixed array; value needs at least three entries
                    // or indexing throws.
                    controlPoints[i] = value[i];
                }
            }
        }

        public override Vector3 GetInterpolatedValue(float value)
        {
            Vector3 result = new Vector3();

            // http://www.codeproject.com/KB/cs/BezierEditor.aspx

            // step 1: get the interval
            float[] matrixT = new float[ORDER];              // 1 x (n +1), where n is the degree
            // Builds [t^2, t, 1]; for t = 0.5 that is [0.25, 0.5, 1].
            for (uint i = 0; i < ORDER; i++)
            {
                float order = (float)(ORDER - i - 1);
                matrixT[i] = (float)System.Math.Pow(value, order);
            }

            // step 2: evaluate t x bases, ie. curve x b00, t x bases input, t x b01, t x b11
            float[] matrixTB = new float[ORDER];    // (n + 1)^2
            for (uint i = 0; i < ORDER; i++)
            {
                matrixTB[i] = 0.0f;
                for (uint j = 0; j < ORDER; j++)
                {
                    // Row vector times basis column i gives the weight of control point i; with
                    // the Bézier basis at t = 0.5 the weights are [0.25, 0.5, 0.25].
                    matrixTB[i] += matrixT[j] * basisMatrix[j, i];
                }
                // step 3: evaluate curve against control points
                // assign w to curve
                result.X += matrixTB[i] * controlPoints[i].W * controlPoints[i].X;
                result.Y += matrixTB[i] * controlPoints[i].W * controlPoints[i].Y;
                result.Z += matrixTB[i] * controlPoints[i].W * controlPoints[i].Z;
            }
            
            return result;
        }
        public override Vector3 GetInterpolatedDerivative(float value)
        {
            Vector3 result = new Vector3();
           
            // http://www.codeproject.com/KB/cs/BezierEditor.aspx

            // step 1: get the interval
            float[] matrixT = new float[ORDER];              // 1 x (n +1), where n is the degree
            // Derivative of [t^2, t, 1] is [2t, 1, 0]; the constant term is set to zero rather
            // than calling Pow with exponent -1.
            for (uint i = 0; i < ORDER; i++)
            {
                float order = (float)(ORDER - i - 1);
                if (order > 0)
                {
                    matrixT[i] = order * (float)System.Math.Pow(value, order - 1);
                }
                else
                {
                    matrixT[i] = 0.0f;
                }
            }

            // step 2: evaluate t x bases, ie. curve x b00, t x bases input, t x b01, t x b11
            float[] matrixTB = new float[ORDER];    // (n + 1)^2
            // With the Bézier basis the weights become [2t-2, 2-4t, 2t]; at t = 0.5 that is [-1,
            // 0, 1], the tangent from first to last point.
            for (uint i = 0; i < ORDER; i++)
            {
                matrixTB[i] = 0.0f;
                for (uint j = 0; j < ORDER; j++)
                {
                    matrixTB[i] += matrixT[j] * basisMatrix[j, i];
                }
                // step 3: evaluate curve against control points
                // assign w to curve
                result.X += matrixTB[i] * controlPoints[i].W * controlPoints[i].X;
                result.Y += matrixTB[i] * controlPoints[i].W * controlPoints[i].Y;
                result.Z += matrixTB[i] * controlPoints[i].W * controlPoints[i].Z;
            }
            return result;
        }

        /// <summary>
        /// Rows hold the t^2, t and constant coefficients, giving weights (1-t)^2, 2t(1-t) and t^2.
        /// </summary>
        public void MakeBezier()
        {
            basisMatrix = new float[3, 3] { { 1.0f, -2.0f, 1.0f }, { -2.0f, 2.0f, 0.0f }, { 1.0f, 0.0f, 0.0f } };
        }
    }
}
