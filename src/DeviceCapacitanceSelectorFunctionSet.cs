/*
 * Bundles five callbacks into one immutable value: a correction call returning an int, a
 * bias-delay getter and three descriptor getters. The constructor replaces each null argument with
 * a default that returns 0, 0.0 or a new Descriptor, so callers can invoke any field without
 * checking for null.
 */
using System;

using Agilent.B1500.Nls;
using Agilent.B1500.DataModels;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Test.Products;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Scripting;

namespace Agilent.B1500.Test.Bench
{
    /// <summary>
    /// default(DeviceCapacitanceSelectorFunctionSet) skips the constructor and leaves all five
    /// fields null, so use Null when an empty set is wanted.
    /// </summary>
    public struct DeviceCapacitanceSelectorFunctionSet
    {
        public readonly Func<int> ApplyCorrection;
        public readonly Func<double> GetBiasDelay;
        public readonly Func<IDescriptor> GetMfCmu;
        public readonly Func<IDescriptor> GetSmu;
        public readonly Func<IDescriptor> GetHvSmu;

        public DeviceCapacitanceSelectorFunctionSet(Func<int> applyCorrection, Func<double> getBiasDelay, Func<IDescriptor> getMfCmu,
            Func<IDescriptor> getSmu, Func<IDescriptor> getHvSmu)
        {
            ApplyCorrection = applyCorrection == null ? 
                new Func<int>(() => 0) : applyCorrection;
            GetBiasDelay = getBiasDelay == null ? 
                new Func<double>(() => 0.0) : getBiasDelay;

            GetMfCmu = getMfCmu == null ? 
                new Func<IDescriptor>(() => new Descriptor()) : getMfCmu;
            GetSmu = getSmu == null ?
                new Func<IDescriptor>(() => new Descriptor()) : getSmu;
            GetHvSmu = getHvSmu == null ?
                new Func<IDescriptor>(() => new Descriptor()) : getHvSmu;
        }

        /// <summary>
        /// Every field here is a default, so ApplyCorrection() yields 0 and each getter returns a
        /// fresh empty Descriptor.
        /// </summary>
        public static readonly DeviceCapacitanceSelectorFunctionSet Null = new DeviceCapacitanceSelectorFunctionSet(null,null,null,null,null);
    }
}
