/*
 * Event arguments that carry one settable DateTime value.
 */
using System;

namespace Microscopic_Traffic_Simulator___Model.CellularTopologyObjects
{
	public class DateTimeEventArgs : EventArgs
	{
		public DateTime DateTime { get; set; }
	}
}
