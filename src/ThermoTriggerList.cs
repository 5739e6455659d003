/*
 * Function module that wraps a list of ThermoTrigger entries, which starts empty. The list is
 * exposed directly without copying, so callers change the stored list in place.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using System.Collections.Generic;

namespace Agilent.B1500.Test.Bench
{
	[FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
	[XmlRoot("ThermoTriggerList", Namespace = "Agilent.B1500.Test.Bench")]
	[Guid("9A03D8CD-CCBA-431d-8C85-87DB404ECF67")]
	public class ThermoTriggerList : FunctionModule, IThermoTriggerList
	{
		private List<ThermoTrigger> triggers;

		public ThermoTriggerList()
		{
			triggers = new List<ThermoTrigger>();
		}

		#region Value
		public List<ThermoTrigger> ThermoTriggers
		{
			get
			{
				return triggers;
			}
			// Stores the given list itself, including null, so later changes to that list show up
			// here.
			set
			{
				triggers = value;
			}
		}
		#endregion
	}
}
