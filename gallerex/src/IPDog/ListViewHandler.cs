/*
 * Adds fixed column headers to three WinForms list views for incoming traffic, outgoing traffic
 * and ports, and switches each to detail view with whole-row selection. The incoming and outgoing
 * layouts match except that the second and third columns show the source or the destination
 * address and host. The ports list has its own seven-column order. Only the static SetupListViews
 * does any work, and it appends columns, so calling it twice on the same views doubles every
 * header.
 */
using System.Windows.Forms;

namespace gallerex.IPDog
{
	public class ListViewHandler
	{
		/// <summary>
		/// Header captions; the same caption constant can appear in more than one list.
		/// </summary>
		private const string TX_LASTACCESS = "Last Access";
		private const string TX_FROMIP = "From IP-Addr.";
		private const string TX_TOIP = "To IP-Addr.";
		private const string TX_LASTIP = "Last IP-Addr.";
		private const string TX_FROMHOSTNAME = "From Host";
		private const string TX_TOHOSTNAME = "To Host";
		private const string TX_HOSTNAME = "Hostname";
		private const string TX_NOFACCESS = "#Accesses";
		private const string TX_LASTPORT = "Last Port";
		private const string TX_PACKETLENGTH = "Packetlength";
		private const string TX_PROTOCOL = "Protocol";
		private const string TX_PORTNUMBER = "Port#";
		private const string TX_PORTNAME = "Port-Name";
		private const string TX_PORTDESCRIPTION = "Port-Description";

		public ListViewHandler()
		{
		}
		
		/// <summary>
		/// Call this before rows are added, because each row's sub-item positions follow this
		/// column order: in the incoming list index 0 is the access time, 1 the address and 2 the
		/// host. Widths are in pixels.
		/// </summary>
		public static void SetupListViews ( ListView lvIncoming, ListView lvOutgoing, ListView lvPorts )
      {   
			lvIncoming.Columns.Add ( TX_LASTACCESS, 135, HorizontalAlignment.Left );
			lvIncoming.Columns.Add ( TX_FROMIP, 100, HorizontalAlignment.Left );
			lvIncoming.Columns.Add ( TX_FROMHOSTNAME, 130, HorizontalAlignment.Left );
			// Numeric columns are right-aligned so that digits line up.
			lvIncoming.Columns.Add ( TX_NOFACCESS, 60, HorizontalAlignment.Right );
			lvIncoming.Columns.Add ( TX_LASTPORT, 80, HorizontalAlignment.Right );
			lvIncoming.Columns.Add ( TX_PACKETLENGTH, 80, HorizontalAlignment.Right );
			lvIncoming.Columns.Add ( TX_PROTOCOL, 60, HorizontalAlignment.Left );
			// Column headers are shown only in Details view.
			lvIncoming.View = View.Details;
			lvIncoming.FullRowSelect = true;
			
			lvOutgoing.Columns.Add ( TX_LASTACCESS, 135, HorizontalAlignment.Left );
			lvOutgoing.Columns.Add ( TX_TOIP, 100, HorizontalAlignment.Left );
			lvOutgoing.Columns.Add ( TX_TOHOSTNAME, 130, HorizontalAlignment.Left );
			lvOutgoing.Columns.Add ( TX_NOFACCESS, 60, HorizontalAlignment.Right );
			lvOutgoing.Columns.Add ( TX_LASTPORT, 80, HorizontalAlignment.Right );
			lvOutgoing.Columns.Add ( TX_PACKETLENGTH, 80, HorizontalAlignment.Right );
			lvOutgoing.Columns.Add ( TX_PROTOCOL, 60, HorizontalAlignment.Left );
			lvOutgoing.View = View.Details;
			lvOutgoing.FullRowSelect = true;
			
			// The count comes before the port number here, unlike the traffic lists where the
			// count is fourth.
			lvPorts.Columns.Add ( TX_LASTACCESS, 135, HorizontalAlignment.Left );
			lvPorts.Columns.Add ( TX_NOFACCESS, 60, HorizontalAlignment.Right );
			lvPorts.Columns.Add ( TX_PORTNUMBER, 60, HorizontalAlignment.Right ); 
			lvPorts.Columns.Add ( TX_PORTNAME, 100, HorizontalAlignment.Left ); 
			lvPorts.Columns.Add ( TX_PORTDESCRIPTION, 200, HorizontalAlignment.Left );
			lvPorts.Columns.Add ( TX_LASTIP, 100, HorizontalAlignment.Left );
			lvPorts.Columns.Add ( TX_PROTOCOL, 60, HorizontalAlignment.Left );
			lvPorts.View = View.Details;
			lvPorts.FullRowSelect = true;
      }
	}
}
