/*
 * Binds two fixed int arguments to a float-to-uint function, giving a function of the float alone.
 */
using System;

namespace TelveLix.GeoViewer.Library
{
    public static class CurriedActions
    {
        public static Func<float, uint> Curry(Func<float, int, int, uint> action, int firstInt, int secondInt)
        {
            return d => action(d, firstInt, secondInt);
        }
    }
}
