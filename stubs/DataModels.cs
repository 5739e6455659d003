// Stand-in for the host program's data model library: qualified doubles, tables, vectors and descriptors.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Agilent.B1500.DataModels
{
    public interface IQualifiedDouble
    {
        double Value { get; }
    }

    public class QualifiedDoubleBase : IQualifiedDouble
    {
        public QualifiedDoubleBase()
        {
        }

        public QualifiedDoubleBase(double value)
        {
            Value = value;
        }

        public double Value { get; set; }

        public override string ToString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class QualifiedDouble : QualifiedDoubleBase
    {
        public QualifiedDouble()
        {
            Min = double.NegativeInfinity;
            Max = double.PositiveInfinity;
        }

        public QualifiedDouble(IQualifiedDouble source) : this()
        {
            Value = source.Value;
        }

        public QualifiedDouble(double min, double max, double resolution, ValidValidityQualifier qualifier)
        {
            Min = min;
            Max = max;
            Resolution = resolution;
            Qualifier = qualifier;
        }

        public double Min { get; set; }

        public double Max { get; set; }

        public double Resolution { get; set; }

        public ValidValidityQualifier Qualifier { get; set; }

        public override string ToString()
        {
            if (Resolution <= 0 || double.IsNaN(Value) || double.IsInfinity(Value))
            {
                return base.ToString();
            }
            int digits = Math.Max(0, Math.Min(99, (int)Math.Ceiling(-Math.Log10(Resolution) - 1e-9)));
            double rounded = Math.Round(Value / Resolution) * Resolution;
            return rounded.ToString("F" + digits, CultureInfo.InvariantCulture);
        }
    }

    public class IntegralQualifiedDouble : QualifiedDoubleBase
    {
        public IntegralQualifiedDouble(int value) : base(value)
        {
        }
    }

    public class FullScaleQualifiedDouble : QualifiedDoubleBase
    {
        public FullScaleQualifiedDouble(double value) : base(value)
        {
        }
    }

    public class ValidValidityQualifier
    {
    }

    public class QualifiedDoubleTable
    {
        private readonly List<double[]> rows = new List<double[]>();

        public QualifiedDoubleTable(double[] values, QualifiedDouble qualifier)
        {
            rows.Add(values);
            Qualifier = qualifier;
        }

        public QualifiedDouble Qualifier { get; private set; }

        public int Count
        {
            get { return rows.Count; }
        }

        public double[] this[int row]
        {
            get { return rows[row]; }
        }
    }

    public class QualifiedDoubleVectorCollection
    {
        public QualifiedDoubleVectorCollection(IQualifiedDouble[][] vectors)
        {
            Vectors = vectors;
        }

        public IQualifiedDouble[][] Vectors { get; private set; }
    }

    public interface IDescriptor
    {
    }

    public class Descriptor : IDescriptor
    {
        private readonly string text;

        public Descriptor() : this("")
        {
        }

        public Descriptor(string text)
        {
            this.text = text ?? "";
        }

        public override string ToString()
        {
            return text;
        }

        public override bool Equals(object obj)
        {
            return obj is Descriptor && ((Descriptor)obj).text == text;
        }

        public override int GetHashCode()
        {
            return text.GetHashCode();
        }
    }

    public interface IDescriptorSet
    {
    }

    public class DescriptorSet : List<Descriptor>, IDescriptorSet
    {
    }
}
