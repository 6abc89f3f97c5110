/*
 * Searches for an input value, such as an exposure, between min and max by repeatedly calling an
 * evaluating function. Each call rates the input and can write a measured value through its ref
 * parameter. The loop continues while the rating is below Acceptable, so Poor and Over must rank
 * below it. It returns the last rating, input and measured value together.
 */
using System;

namespace KeyboardBacklight.Modules.DarkenCalibration.Helper
{
    class ExposureHelper
    {
        public static FindValueResult FindValue(float min, float max, float start, float tolerance, FindValueFunc func)
        {
            var curStart = start;
            var i = 0;
            var funcValue = -1f;
            var assessment = func(min, max, curStart, ref funcValue);
            // Poor raises min to the current input and Over lowers max to it. The first correction
            // jumps straight to the opposite bound, and later ones use the midpoint. With min 0,
            // max 100 and start 50: Poor makes min 50 and tries 100; then Over makes max 100 and
            // tries 75.
            while (assessment < Assessment.Acceptable)
            {
                if (assessment == Assessment.Poor)
                {
                    // Once the input is within tolerance of the bound it would move toward, the
                    // search stops and reports Acceptable. The value returned is still the one
                    // last measured.
                    if (Math.Abs(max - curStart) < tolerance)
                    {
                        assessment = Assessment.Acceptable;
                        break;
                    }

                    min = curStart;
                    curStart = (i == 0 ? max : (min + max) / 2f);
                    // Reset before each call, so a function that writes nothing leaves -1 in the
                    // result.
                    funcValue = -1f;
                    assessment = func(min, max, curStart, ref funcValue);
                }
                else if (assessment == Assessment.Over)
                {
                    if (Math.Abs(curStart - min) < tolerance)
                    {
                        assessment = Assessment.Acceptable;
                        break;
                    }

                    max = curStart;
                    curStart = (i == 0 ? min : (min + max) / 2f);
                    funcValue = -1f;
                    assessment = func(min, max, curStart, ref funcValue);
                }

                i++;
            }

            return new FindValueResult(assessment, curStart, funcValue);
        }

        public delegate Assessment FindValueFunc(float min, float max, float input, ref float value);
    }

    public class FindValueResult
    {
        public Assessment Assessment { get; }

        public float FindValue { get; }

        public float FuncValue { get; }

        public FindValueResult(Assessment assessment, float findValue, float funcValue)
        {
            Assessment = assessment;
            FindValue = findValue;
            FuncValue = funcValue;
        }
    }
}
