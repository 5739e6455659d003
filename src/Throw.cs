/*
 * Provides argument guards: ForNull and ForNullArgs throw ArgumentNullException for a null object,
 * array or element. ForNullItem throws ArgumentException for a null element but
 * ArgumentNullException for a null array.
 */
using System;

namespace Agilent.B1500.Test.Bench
{
    class Throw
    {
        public static void ForNull(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException();
            }
        }

        public static void ForNullArgs(params object[] args)
        {
            Throw.ForNull(args);
            foreach (object obj in args)
            {
                Throw.ForNull(obj);
            }
        }

        public static void ForNullItem(object[] objs)
        {
            Throw.ForNull(objs);
            foreach (object obj in objs)
            {
                if (obj == null)
                {
                    throw new ArgumentException();
                }
            }
        }

    }
}
