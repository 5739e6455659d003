/*
 * Exposes gate-charge operations as script functions, each taking no argument, a string, or a
 * string and a number. Every sealed class checks its argument types against one fixed signature,
 * calls a static method on GateChargeFunctionMap and wraps the result in a script data type.
 * TestEvaluation and GetTypedEvaluationType check only the signature, while DoTypedEvaluation does
 * the work. An NlsException thrown by the map is rethrown as a FunctionAbendException around a
 * ProgramAbendException. Map calls that return a boolean come back to the script as 0 for true and
 * -1 for false.
 */
using System;
using System.Collections.Generic;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Nls;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Test.Bench
{
    public abstract partial class GateChargeFunctionImplementation : IFunctionImplementation
    {
        /// <summary>
        /// Abort poll shared by all subclasses; among the classes here only PerformQg passes it on.
        /// </summary>
        protected readonly Func<bool> aborting;

        protected GateChargeFunctionImplementation(Func<bool> aborting)
        {
            // The assignment expression yields the stored value, so the field is set and checked
            // in a single step.
            Throw.ForNull(this.aborting = aborting);
        }

        protected static void AssertNoArgument(Type[] types)
        {
            // A null array fails just as a non-empty one does; only a zero-length array passes.
            if (null == types || types.Length != 0)
                throw new FunctionSignatureMismatchException();
        }

        protected static void AssertNoArgument(ScriptDataType[] args)
        {
            if (null == args || args.Length != 0)
                throw new FunctionSignatureMismatchException();
        }


        protected static void AssertArguments(Type[] types, Type[] args)
        {
            // args is dereferenced without a null check, so it must not be null. A null types
            // array fails the signature check instead.
            if (null == types || types.Length != args.Length)
                throw new FunctionSignatureMismatchException();
            // Types are compared for exact equality, so a subclass of an expected type fails. For
            // example, types {StringType} against args {StringType, NumericType} fails on length,
            // 1 against 2.
            for (int i = 0; i < types.Length; ++i)
                if (types[i] != args[i])
                    throw new FunctionSignatureMismatchException();
        }

        public abstract void TestEvaluation(Type[] types);
        public abstract ScriptDataType DoTypedEvaluation(ScriptDataType[] args);
        public abstract Type GetTypedEvaluationType(Type[] types);
        /// <summary>
        /// Each subclass returns a one-element array holding the same type its
        /// GetTypedEvaluationType returns.
        /// </summary>
        public abstract Type[] GetPossibleTypedEvaluationTypes();
    }

    public sealed class ThrowQgFunctionImplementation : GateChargeFunctionImplementation
    {
        public ThrowQgFunctionImplementation(Func<bool> aborting) : base(aborting) { }

        public override void TestEvaluation(Type[] types)
        {
            AssertNoArgument(types);
        }

        public override ScriptDataType DoTypedEvaluation(ScriptDataType[] args)
        {
            AssertNoArgument(args);
            try
            {
                // True from ThrowPendingException becomes 0.0 and false becomes -1.0, so the
                // script gets a status code rather than a boolean.
                return new NumericType(GateChargeFunctionMap.ThrowPendingException() ? 0.0 : -1.0);
            }
            catch (NlsException e)
            {
                // Wrapping converts the localized map error into the abend type that the script
                // engine expects from a function.
                throw new FunctionAbendException(new ProgramAbendException(e));
            }
        }

        public override Type GetTypedEvaluationType(Type[] types)
        {
            AssertNoArgument(types);
            return typeof(NumericType);
        }

        public override Type[] GetPossibleTypedEvaluationTypes()
        {
            return new Type[] { typeof(NumericType) };
        }
    }

    public sealed class GetQgAdapterFunctionImplementation : GateChargeFunctionImplementation
    {
        public GetQgAdapterFunctionImplementation(Func<bool> aborting) : base(aborting) { }

        public override void TestEvaluation(Type[] types)
        {
            AssertNoArgument(types);
        }

        public override ScriptDataType DoTypedEvaluation(ScriptDataType[] args)
        {
            AssertNoArgument(args);
            try
            {
                return new StringType(GateChargeFunctionMap.GetAdapter());
            }
            catch (NlsException e)
            {
                throw new FunctionAbendException(new ProgramAbendException(e));
            }
        }

        public override Type GetTypedEvaluationType(Type[] types)
        {
            AssertNoArgument(types);
            return typeof(StringType);
        }

        public override Type[] GetPossibleTypedEvaluationTypes()
        {
            return new Type[] { typeof(StringType) };
        }
    }

    public sealed class GetQgFunctionImplementation : GateChargeFunctionImplementation
    {
        public GetQgFunctionImplementation(Func<bool> aborting) : base(aborting) { }

        public override void TestEvaluation(Type[] types)
        {
            AssertArguments(types, new Type[] { typeof(StringType) });
        }

        public override ScriptDataType DoTypedEvaluation(ScriptDataType[] args)
        {
            StringType id;
            // The out overload checks the signature and assigns the single string argument to id.
            AssertArguments(args, out id);
            try
            {
                // The string form of the argument is used as the lookup key, and the numeric
                // result is returned unchanged.
                return new NumericType(GateChargeFunctionMap.Get(id.ToString()));
            }
            catch (NlsException e)
            {
                throw new FunctionAbendException(new ProgramAbendException(e));
            }
        }

        public override Type GetTypedEvaluationType(Type[] types)
        {
            AssertArguments(types, new Type[] { typeof(StringType) });
            return typeof(NumericType);
        }

        public override Type[] GetPossibleTypedEvaluationTypes()
        {
            return new Type[] { typeof(NumericType) };
        }
    }

    public sealed class SetQgFunctionImplementation : GateChargeFunctionImplementation
    {
        public SetQgFunctionImplementation(Func<bool> aborting) : base(aborting) { }

        public override void TestEvaluation(Type[] types)
        {
            AssertArguments(types, new Type[] { typeof(StringType), typeof(NumericType) });
        }

        public override ScriptDataType DoTypedEvaluation(ScriptDataType[] args)
        {
            StringType id;
            NumericType qg;
            // The first argument is the key and the second the charge value, in that order.
            AssertArguments(args, out id, out qg);
            try
            {
                // ToQualifiedDouble casts the numeric payload before it is stored, and the value
                // Set returns becomes the function result.
                return new NumericType(GateChargeFunctionMap.Set(id.ToString(), qg.ToQualifiedDouble()));
            }
            catch (NlsException e)
            {
                throw new FunctionAbendException(new ProgramAbendException(e));
            }
        }

        public override Type GetTypedEvaluationType(Type[] types)
        {
            AssertArguments(types, new Type[] { typeof(StringType), typeof(NumericType) });
            return typeof(NumericType);
        }

        public override Type[] GetPossibleTypedEvaluationTypes()
        {
            return new Type[] { typeof(NumericType) };
        }
    }

    public sealed class ListQgFunctionImplementation : GateChargeFunctionImplementation
    {
        public ListQgFunctionImplementation(Func<bool> aborting) : base(aborting) { }

        public override void TestEvaluation(Type[] types)
        {
            AssertArguments(types, new Type[] { typeof(StringType) });
        }

        public override ScriptDataType DoTypedEvaluation(ScriptDataType[] args)
        {
            StringType pattern;
            AssertArguments(args, out pattern);
            try
            {
                // The argument is passed as a pattern, and whatever List returns is wrapped as a
                // vector for the script.
                return new VectorDataType(GateChargeFunctionMap.List(pattern.ToString()));
            }
            catch (NlsException e)
            {
                throw new FunctionAbendException(new ProgramAbendException(e));
            }
        }

        public override Type GetTypedEvaluationType(Type[] types)
        {
            AssertArguments(types, new Type[] { typeof(StringType) });
            return typeof(VectorDataType);
        }

        public override Type[] GetPossibleTypedEvaluationTypes()
        {
            return new Type[] { typeof(VectorDataType) };
        }
    }

    public sealed class PerformQgFunctionImplementation : GateChargeFunctionImplementation
    {
        /// <summary>
        /// Required at construction and handed to Perform together with aborting; it is not invoked
        /// here.
        /// </summary>
        private readonly Func<string> targeting;

        public PerformQgFunctionImplementation(Func<bool> aborting, Func<string> targeting)
            :base(aborting) 
        {
            Throw.ForNull(this.targeting = targeting);
        }

        public override void TestEvaluation(Type[] types)
        {
            AssertArguments(types, new Type[] { typeof(StringType) } );
        }

        public override ScriptDataType DoTypedEvaluation(ScriptDataType[] args)
        {
            StringType pattern;
            AssertArguments(args, out pattern);
            try
            {
                // True from Perform becomes 0 and false becomes -1, the same convention ThrowQg
                // uses.
                return new NumericType(GateChargeFunctionMap.Perform(pattern.ToString(),aborting,targeting) ? 0 : -1);
            }
            catch (NlsException e)
            {
                throw new FunctionAbendException(new ProgramAbendException(e));
            }
        }

        public override Type GetTypedEvaluationType(Type[] types)
        {
            AssertArguments(types, new Type[] { typeof(StringType) });
            return typeof(NumericType);
        }

        public override Type[] GetPossibleTypedEvaluationTypes()
        {
            return new Type[] { typeof(NumericType) };
        }
    }

    internal static class ScriptDataTypeExtensions
    {
        /// <summary>
        /// A null input returns null. Otherwise Obj is cast, which throws InvalidCastException if
        /// Obj is not an IQualifiedDouble.
        /// </summary>
        public static IQualifiedDouble ToQualifiedDouble(this NumericType x)
        {
            return x == null ? null : (IQualifiedDouble)x.Obj;
        }
    }
}
