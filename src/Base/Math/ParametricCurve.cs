/*
 * Declares the two things every curve supplies: its point and its first derivative at a parameter
 * value.
 */
using System;
using Microsoft.Xna.Framework;

namespace Billiards.Base.Math
{
    public abstract class ParametricCurve
    {
        public abstract Vector3 GetInterpolatedDerivative(float value);
        public abstract Vector3 GetInterpolatedValue(float value);
    }
}
