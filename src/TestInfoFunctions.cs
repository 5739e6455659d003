/*
 * Lets scripts read and write three text fields on one shared ITestInfo: the target, the device ID
 * supplement and the remarks. There is a getter and a setter for each field. Each implementation
 * answers the script engine in two ways: a type-check path (TestEvaluation,
 * GetTypedEvaluationType, GetPossibleTypedEvaluationTypes) and the run-time path,
 * DoTypedEvaluation. Getters take no arguments and return a StringType. Setters take one
 * StringType, write it to info and return NumericType(0). CreateTestInfoFunctionSet binds all six
 * implementations to script names over the same info instance, so a value written by a setter is
 * what the matching getter later returns.
 */
using System;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;

namespace Agilent.B1500.Test.Bench
{
    /// <summary>
    /// Registered under the script name getDeviceId; it reads info.Target, the same property
    /// SetTestTargetFunctionImplementation writes.
    /// </summary>
    public class GetTestTargetFunctionImplementation : TestInfoFunctionImplementation
    {
        public GetTestTargetFunctionImplementation(ITestInfo info)
            : base(info)
        {
        }

        #region IFunctionImplementation member

        /// <summary>
        /// Uses the same no-argument check that GetTypedEvaluationType and DoTypedEvaluation
        /// repeat, so a call is judged the same way when it is type-checked and when it runs.
        /// </summary>
        public override void TestEvaluation(Type[] types)
        {
            AssertNoArgument(types);
        }

        public override ScriptDataType DoTypedEvaluation(ScriptDataType[] args)
        {
            AssertNoArgument(args);
            // A null Target and an empty Target both fall through to the parameterless StringType,
            // rather than being wrapped as a value.
            if (info.Target != null && info.Target.Length > 0)
            {
                return new StringType(info.Target);
            }
            return new StringType();
        }

        public override Type GetTypedEvaluationType(Type[] types)
        {
            AssertNoArgument(types);
            return typeof(StringType);
        }

        /// <summary>
        /// Lists no types, matching the no-argument checks above.
        /// </summary>
        public override Type[] GetPossibleTypedEvaluationTypes()
        {
            Type[] ret = new Type[0];
            return ret;
        }

        #endregion
    }

    /// <summary>
    /// Registered under the script name setDeviceId; its write to info.Target is what getDeviceId
    /// returns.
    /// </summary>
    public class SetTestTargetFunctionImplementation : TestInfoFunctionImplementation
    {
        public SetTestTargetFunctionImplementation(ITestInfo info)
            : base(info)
        {
        }

        #region IFunctionImplementation member

        public override void TestEvaluation(Type[] types)
        {
            AssertSingleArgument(types, typeof(StringType));
        }

        public override ScriptDataType DoTypedEvaluation(ScriptDataType[] args)
        {
            // The checked argument's Obj is cast straight to string; a null Obj casts to null and
            // is handled by the test below.
            string str = (string)AssertSingleStringArgument(args).Obj;
            // Null or empty input leaves the current Target as it was, whereas the other two
            // setters store string.Empty. For example, setDeviceId("A") followed by
            // setDeviceId("") still reads back "A".
            if (str != null && str.Length > 0)
            {
                info.Target = str;
            }
            // The result is a fixed 0; the effect of the call is the write to info.
            return new NumericType(0);
        }

        public override Type GetTypedEvaluationType(Type[] types)
        {
            AssertSingleArgument(types, typeof(StringType));
            return typeof(NumericType);
        }

        /// <summary>
        /// Lists StringType, the one argument type that the checks in this class accept.
        /// </summary>
        public override Type[] GetPossibleTypedEvaluationTypes()
        {
            return new Type[] { typeof(StringType) };
        }

        #endregion
    }

    public class GetDeviceIDSupplementImplementation : TestInfoFunctionImplementation
    {
        public GetDeviceIDSupplementImplementation(ITestInfo info)
            : base(info)
        {
        }

        #region IFunctionImplementation member

        public override void TestEvaluation(Type[] types)
        {
            AssertNoArgument(types);
        }

        public override ScriptDataType DoTypedEvaluation(ScriptDataType[] args)
        {
            AssertNoArgument(args);
            // Null and empty both give the parameterless StringType, the same empty-case rule the
            // other getters use.
            if (string.IsNullOrEmpty(info.DeviceIDSupplement))
            {
                return new StringType();
            }
            return new StringType(info.DeviceIDSupplement);
        }

        public override Type GetTypedEvaluationType(Type[] types)
        {
            AssertNoArgument(types);
            return typeof(StringType);
        }

        public override Type[] GetPossibleTypedEvaluationTypes()
        {
            return new Type[] { };
        }

        #endregion
    }

    public class SetDeviceIDSupplementImplementation : TestInfoFunctionImplementation
    {
        public SetDeviceIDSupplementImplementation(ITestInfo info)
            : base(info)
        {
        }

        #region IFunctionImplementation member

        public override void TestEvaluation(Type[] types)
        {
            AssertSingleArgument(types, typeof(StringType));
        }

        public override ScriptDataType DoTypedEvaluation(ScriptDataType[] args)
        {
            string str = (string)AssertSingleStringArgument(args).Obj;
            // Null input is stored as string.Empty, so clearing the supplement with an empty
            // argument leaves the field empty rather than null.
            if (string.IsNullOrEmpty(str))
            {
                info.DeviceIDSupplement = string.Empty;
            }
            else
            {
                info.DeviceIDSupplement = str;
            }
            return new NumericType(0);
        }

        public override Type GetTypedEvaluationType(Type[] types)
        {
            AssertSingleArgument(types, typeof(StringType));
            return typeof(NumericType);
        }

        public override Type[] GetPossibleTypedEvaluationTypes()
        {
            return new Type[] { typeof(StringType) };
        }

        #endregion
    }

    public class GetRemarksFunctionImplementation : TestInfoFunctionImplementation
    {
        public GetRemarksFunctionImplementation(ITestInfo info)
            : base(info)
        {
        }

        #region IFunctionImplementation member

        public override void TestEvaluation(Type[] types)
        {
            AssertNoArgument(types);
        }

        public override ScriptDataType DoTypedEvaluation(ScriptDataType[] args)
        {
            AssertNoArgument(args);
            // Same empty-case handling as the other getters: a null or empty Remarks gives the
            // parameterless StringType.
            if (string.IsNullOrEmpty(info.Remarks))
            {
                return new StringType();
            }
            return new StringType(info.Remarks);
        }

        public override Type GetTypedEvaluationType(Type[] types)
        {
            AssertNoArgument(types);
            return typeof(StringType);
        }

        public override Type[] GetPossibleTypedEvaluationTypes()
        {
            return new Type[] { };
        }

        #endregion
    }

    public class SetRemarksFunctionImplementation : TestInfoFunctionImplementation
    {
        public SetRemarksFunctionImplementation(ITestInfo info)
            : base(info)
        {
        }

        #region IFunctionImplementation member

        public override void TestEvaluation(Type[] types)
        {
            AssertSingleArgument(types, typeof(StringType));
        }

        public override ScriptDataType DoTypedEvaluation(ScriptDataType[] args)
        {
            string str = (string)AssertSingleStringArgument(args).Obj;
            // As with the supplement setter, an empty argument clears Remarks to string.Empty
            // instead of keeping the previous text.
            if (string.IsNullOrEmpty(str))
            {
                info.Remarks = string.Empty;
            }
            else
            {
                info.Remarks = str;
            }
            return new NumericType(0);
        }

        public override Type GetTypedEvaluationType(Type[] types)
        {
            AssertSingleArgument(types, typeof(StringType));
            return typeof(NumericType);
        }

        public override Type[] GetPossibleTypedEvaluationTypes()
        {
            return new Type[] { typeof(StringType) };
        }


        #endregion
    }


    public class TestInfoFunctionProvider
    {
        public class Label
        {
            /// <summary>
            /// These constants are the names scripts call. The Target property is exposed as
            /// getDeviceId/setDeviceId, while DeviceIDSupplement keeps its own pair.
            /// </summary>
            public const string GetTestTarget = "getDeviceId";
            public const string SetTestTarget = "setDeviceId";
            public const string GetDeviceIDSupplement = "getDeviceIdSupplement";
            public const string SetDeviceIDSupplement = "setDeviceIdSupplement";
            public const string GetRemarks = "getRemarks";
            public const string SetRemarks = "setRemarks";
        }

        /// <summary>
        /// Each call builds six new implementations that all hold the same info. A set call in this
        /// set therefore changes what the matching get call returns, but a set built over a
        /// different ITestInfo shares nothing with it.
        /// </summary>
        public static Function[] CreateTestInfoFunctionSet(ITestInfo info)
        {
            Function[] funcs = new Function[] {
                new Function(Label.GetTestTarget, new GetTestTargetFunctionImplementation(info)),
                new Function(Label.SetTestTarget, new SetTestTargetFunctionImplementation(info)),
                new Function(Label.GetDeviceIDSupplement, new GetDeviceIDSupplementImplementation(info)),
                new Function(Label.SetDeviceIDSupplement, new SetDeviceIDSupplementImplementation(info)),
                new Function(Label.GetRemarks, new GetRemarksFunctionImplementation(info)),
                new Function(Label.SetRemarks, new SetRemarksFunctionImplementation(info)),
            };
            return funcs;
        }
    }
}
