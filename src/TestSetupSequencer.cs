/*
 * Declares an empty class with only a parameterless constructor and no state.
 */
namespace Agilent.B1500.Test.Bench
{
    using Methods;

    /// <summary>
    /// sequantial setup
    /// </summary>
    public class TestSetupSequencer
    {
        public TestSetupSequencer()
        {
        }
    }
}
