/*
 * Implements the script sleep function. It takes one numeric argument in seconds and blocks the
 * calling thread, then returns 0 once the full time has passed or -1 if the abort callback reports
 * true first. The type checks and the runtime call both require exactly one NumericType argument.
 * Sleeps under 100 ms run as one uninterrupted Thread.Sleep, while longer ones poll the callback
 * every 100 ms.
 */
using System;
using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;

namespace Agilent.B1500.Test.Bench
{
    public class SleepFunctionImplementation : IFunctionImplementation
    {
        public SleepFunctionImplementation(Func<bool> isAborting)
        {
            Throw.ForNull(isAborting);

            this.isAborting = isAborting;
        }

        public void TestEvaluation(Type[] types)
        {
            AssertSingleArgument(types, typeof (NumericType));
        }

        public ScriptDataType DoTypedEvaluation(ScriptDataType[] args)
        {
            var arg = AssertSingleNumericArgument(args);
            double seconds = ((QualifiedDoubleBase)arg.Obj).Value;

            // NaN and negative durations are rejected before conversion; TimeSpan.FromSeconds
            // would itself throw on NaN.
            if (double.IsNaN(seconds))
            {
                throw new FunctionArgumentOutOfRangeException();
            }

            if (seconds < 0)
            {
                throw new FunctionArgumentOutOfRangeException();
            }

            TimeSpan sleepTime = TimeSpan.FromSeconds(seconds);

            // For example, 0.05 s sleeps once and returns 0 without checking for an abort.
            if (sleepTime < UnabortableTimeSpan)
            {
                Thread.Sleep(sleepTime);
                return new NumericType(0);
            }

            // Elapsed time is measured from a single start stamp, so polling delays do not add up.
            // A 1 s sleep takes about ten 100 ms polls and may end up to one poll late.
            DateTime now = DateTime.Now;

            while (true)
            {
                TimeSpan elapsed = DateTime.Now.Subtract(now);

                if (elapsed >= sleepTime)
                {
                    return new NumericType(0);
                }

                // The abort check comes after the elapsed check, so a sleep whose time has already
                // run out returns 0 even if an abort is pending.
                if (isAborting())
                {
                    return new NumericType(-1);
                }

                Thread.Sleep(UnabortableTimeSpan);
            }
        }

        public Type GetTypedEvaluationType(Type[] types)
        {
            AssertSingleArgument(types, typeof (NumericType));
            return typeof (NumericType);
        }

        public Type[] GetPossibleTypedEvaluationTypes()
        {
            return new[] { typeof(NumericType) };
        }

        private static void AssertSingleArgument(Type[] types, Type type)
        {
            if (types != null && types.Length == 1 && types[0] == type)
            {
                return;
            }

            throw new FunctionSignatureMismatchException();
        }
        
        private static NumericType AssertSingleNumericArgument(ScriptDataType[] args)
        {
            if (args == null || args.Length != 1)
            {
                throw new FunctionSignatureMismatchException();
            }

            var numeric = args[0] as NumericType;

            if (numeric == null)
            {
                throw new FunctionSignatureMismatchException();
            }

            return numeric;
        }

        /// <summary>
        /// This is both the threshold below which a sleep cannot be aborted and the polling
        /// interval used for longer sleeps.
        /// </summary>
        private static readonly TimeSpan UnabortableTimeSpan = TimeSpan.FromMilliseconds(100);

        private Func<bool> isAborting;
    }
}
