namespace Agilent.B1500.Test.Bench 
{
/// <summary>
/// Adds nothing; all behaviour comes from the base code module.
/// </summary>
public class CodeModule : Library.ServiceInterface.CodeModule
{
	/// <summary>
	/// Parameterless constructor, needed where an instance is created without arguments.
	/// </summary>
	public CodeModule (): base(){}
    }
}
