/*
 * Builds the scripting function set for interoperation: a new array on each call holding a single
 * Function registered under the label "@Analyzer" and backed by a new AnalyzerImplementation.
 * Label keeps that text as a constant so callers can use the same name.
 */
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;

namespace Agilent.B1500.Test.Bench
{
public class InteroperationFunctionProvider
{
    public InteroperationFunctionProvider()
    {
    }

    public static Function[] CreateInteroperationFunctionSet()
    {
        Function[] functions = new Function[]
        {
            new Function(Label.Analyzer,
                    new AnalyzerImplementation()),
        };
        return functions;
    }

    public class Label
    {
        public Label()
        {
        }

        public const string Analyzer = "@Analyzer";
    }
}

}
