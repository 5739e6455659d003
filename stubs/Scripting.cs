// Stand-in for the host program's script engine library: script values, functions, pools, contexts and global variables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Agilent.B1500.DataModels;
using Agilent.B1500.Nls;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Scripting.ServiceInterface;

namespace Agilent.B1500.Scripting
{
    public abstract class ScriptDataType
    {
        protected ScriptDataType(object obj)
        {
            Obj = obj;
        }

        public object Obj { get; private set; }

        public override string ToString()
        {
            return Obj == null ? "" : Obj.ToString();
        }
    }

    public class NumericType : ScriptDataType
    {
        public NumericType(double value) : base(new QualifiedDouble { Value = value })
        {
        }

        public NumericType(QualifiedDoubleBase value) : base(value)
        {
        }

        public double Value
        {
            get { return ((QualifiedDoubleBase)Obj).Value; }
        }
    }

    public class StringType : ScriptDataType
    {
        public StringType() : this("")
        {
        }

        public StringType(string value) : base(value ?? "")
        {
        }
    }

    public class VectorDataType : ScriptDataType
    {
        public VectorDataType(QualifiedDoubleVectorCollection value) : base(value)
        {
        }
    }

    public class DescriptorType : ScriptDataType
    {
        public DescriptorType(IDescriptor value) : base(value)
        {
        }
    }

    public class IdentifiableScriptObject
    {
        private static readonly Regex Identifier = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*$");

        public static void AssertLabelAsUserDefinedObject(string label)
        {
            if (label == null || !Identifier.IsMatch(label))
            {
                throw new ScriptingException("Invalid label: " + label);
            }
        }
    }

    public class Function : IdentifiableScriptObject
    {
        public Function(string name, IFunctionImplementation implementation)
        {
            Name = name;
            Implementation = implementation;
        }

        public string Name { get; private set; }

        public IFunctionImplementation Implementation { get; private set; }

        public ScriptDataType Evaluate(params ScriptDataType[] args)
        {
            Implementation.TestEvaluation(args.Select(a => a == null ? null : a.GetType()).ToArray());
            return Implementation.DoTypedEvaluation(args);
        }
    }

    public class IdentifiableScriptObjectPool
    {
        private readonly List<Function> functions = new List<Function>();

        public IEnumerable<Function> Functions
        {
            get { return functions; }
        }

        public void Add(Function function)
        {
            functions.Add(function);
        }

        public Function Find(string name)
        {
            return functions.FirstOrDefault(f => f.Name == name);
        }
    }

    public interface IScriptContext
    {
        Function FindFunction(string name);
    }

    public class ScriptContext : IScriptContext
    {
        private readonly List<IdentifiableScriptObjectPool> pools = new List<IdentifiableScriptObjectPool>();

        public IScriptContext CreateInnerScopeContext(IdentifiableScriptObjectPool pool)
        {
            var inner = new ScriptContext();
            inner.pools.Add(pool);
            inner.pools.AddRange(pools);
            return inner;
        }

        public Function FindFunction(string name)
        {
            return pools.Select(p => p.Find(name)).FirstOrDefault(f => f != null);
        }
    }

    public static class GlobalVariableProvider
    {
        private static readonly Dictionary<string, object> variables = new Dictionary<string, object>();

        public static IDictionary<string, object> Variables
        {
            get { return variables; }
        }

        public static void AddNumericVariable(string name, string text)
        {
            double value;
            double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
            variables[name] = value;
        }

        public static void AddStringVariable(string name, string text)
        {
            variables[name] = text ?? "";
        }

        public static void AddVectorVariable(string name, double[] values)
        {
            variables[name] = values ?? new double[0];
        }

        public static void Clear()
        {
            variables.Clear();
        }
    }

    public class ScriptingException : NlsException
    {
        public ScriptingException()
        {
        }

        public ScriptingException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}

namespace Agilent.B1500.Scripting.ServiceInterface
{
    public interface IFunctionImplementation
    {
        void TestEvaluation(Type[] types);
        ScriptDataType DoTypedEvaluation(ScriptDataType[] args);
        Type GetTypedEvaluationType(Type[] types);
        Type[] GetPossibleTypedEvaluationTypes();
    }

    public class FunctionSignatureMismatchException : ScriptingException
    {
        public FunctionSignatureMismatchException() : base("Function signature mismatch.")
        {
        }
    }

    public class FunctionArgumentOutOfRangeException : ScriptingException
    {
        public FunctionArgumentOutOfRangeException() : base("Function argument out of range.")
        {
        }
    }

    public class FunctionAbendException : ScriptingException
    {
        public FunctionAbendException(ProgramAbendException abend) : base(abend.Message, abend)
        {
        }
    }

    public class DuplicateVariableNameException : ScriptingException
    {
        public DuplicateVariableNameException(string name) : base("Duplicate variable name: " + name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public interface IGlobalVariableDefinition
    {
        string Name { get; set; }
        string Type { get; set; }
        string Description { get; set; }
        string StringInitialValue { get; set; }
        double NumericInitialValue { get; set; }
        QualifiedDoubleTable VectorInitialValue { get; set; }
    }

    public interface IGlobalVariableDefinitionSet
    {
        IGlobalVariableDefinition this[int index] { get; }
        List<IGlobalVariableDefinition> Variables { get; }
        IDescriptorSet Types { get; }
        int Count { get; }
        int IndexOf(IGlobalVariableDefinition item);
        IGlobalVariableDefinition Add();
        IGlobalVariableDefinition Insert(int index);
        void Copy(int index);
        int Move(IGlobalVariableDefinition item, int step);
        void Remove(int index);
        void Validate();
    }

    public interface IGlobalVariableSetup
    {
        IGlobalVariableDefinitionSet DefinitionSetForEdit { get; }
        bool IsModified();
        bool CanPaste();
        void PerformSave();
        void Revert();
        void Validate();
    }
}

namespace Agilent.B1500.ScriptingModels
{
    public sealed class ScriptingModelsPlaceholder
    {
    }
}
