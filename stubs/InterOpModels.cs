// Stand-in for the host program's interoperation and object model libraries: remotable and cloneable bases.
using System;

namespace Agilent.B1500.InterOpModels
{
    public class AutoMarshalByRefObject : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}

namespace Agilent.B1500.ObjectModels
{
    [Serializable]
    public class VolatileObject : ICloneable
    {
        public VolatileObject()
        {
        }

        protected VolatileObject(VolatileObject obj)
        {
        }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }
}

namespace Agilent.B1500.Utils
{
    public sealed class UtilsPlaceholder
    {
    }
}
