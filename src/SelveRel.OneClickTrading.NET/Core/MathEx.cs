/*
 * Rounds a value up or down to a multiple of a step. It works only on the fractional part and adds
 * the integer part back. The precision variants use a step of 10 to the minus precision, for
 * precision 0 to 9.
 */
using System;

namespace SelveRel.OneClickTrading.NET.Core
{
    internal static class MathEx
    {
        #region Variables

        /// <summary>
        /// The value is nudged by a billionth of the step against the rounding direction, so a
        /// value only a hair off a multiple is not pushed to the next one.
        /// </summary>
        private const double cDelta = 1e-09;

        #endregion

        #region Round anyway

        private static double DoRoundUpByStep(double value, double step)
        {
            value = value - cDelta * step;
            long intQuant = (long)(value / step);
            // Truncation may land one step low, so step up when the product falls short. For
            // example, 0.123 with step 0.01 truncates to 12, moves to 13, and gives 0.13.
            if (intQuant * step < value)
            {
                intQuant++;
            }
            // Steps back when one fewer quantum already covers the value.
            if ((intQuant - 1) * step >= value)
            {
                intQuant--;
            }
            double newValue = intQuant * step;
            return newValue;
        }

        internal static double RoundUpByStep(double value, double step)
        {
            // Floor keeps the fraction non-negative even for negative input: -1.25 splits into -2
            // and 0.75, which rounds up by 0.1 to 0.8, giving -1.2.
            double intVal = Math.Floor(value);
            double decVal = value - intVal;
            double decValRounded = DoRoundUpByStep(decVal, step);
            double res = intVal + decValRounded;
            return res;
        }

        internal static double RoundUpByPrecision(double value, int precision)
        {
            if ((precision < 0) || (precision > 9))
                throw new ArgumentOutOfRangeException("precision", precision, "precision must be from 0 to 9");

            double precisionStep = Math.Pow(10, -precision);
            return RoundUpByStep(value, precisionStep);
        }

        #endregion

        #region Round anyway

        private static double DoRoundDownByStep(double value, double step)
        {
            value = value + cDelta * step;
            long intQuant = (long)(value / step);
            if (intQuant * step > value)
            {
                intQuant--;
            }
            // Steps forward when one more quantum still fits. For example, 0.127 with step 0.01
            // stays at 12, giving 0.12.
            if ((intQuant + 1) * step <= value)
            {
                intQuant++;
            }
            double newValue = intQuant * step;
            return newValue;
        }

        internal static double RoundDownByStep(double value, double step)
        {
            double intVal = Math.Floor(value);
            double decVal = value - intVal;
            double decValRounded = DoRoundDownByStep(decVal, step);
            double res = intVal + decValRounded;
            return res;
        }

        internal static double RoundDownByPrecision(double value, int precision)
        {
            if ((precision < 0) || (precision > 9))
                throw new ArgumentOutOfRangeException("precision", precision, "precision must be from 0 to 9");

            double precisionStep = Math.Pow(10, -precision);
            return RoundDownByStep(value, precisionStep);
        }

        #endregion
    }
}
