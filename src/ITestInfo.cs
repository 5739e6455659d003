/*
 * Per-test information, with a resettable run counter and three editable text fields.
 */
namespace Agilent.B1500.Test.Bench
{
    public interface ITestInfo
    {
        int Count { get; }
        string DeviceIDSupplement { get; set; }
        string Remarks            { get; set; }
        string Target             { get; set; }

        void ResetCount();
        int CountUp();
    }
}
