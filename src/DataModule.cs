/*
 * Adds nothing to the library DataModule it derives from beyond a public parameterless
 * constructor.
 */
namespace Agilent.B1500.Test.Bench
{
public class DataModule : Agilent.B1500.Library.ServiceInterface.DataModule
{
    public DataModule()
    {
    }
}

}
