using System.Net;
using System.Windows.Forms;

namespace gallerex.IPDog
{
	public class Resolver
	{
		// private const
		private const string TX_RESOLVING = "resolving...";
		private const string TX_CANT_RESOLVE = "Address cannot be resolved";
		private const string TX_RESOLVED = "Resolved";
		
		// private ListViewItem which has to be resolved
	   ListViewItem lvi;
	   int colIndexIPAdress;
	   int colIndexHostname;
	   
	   public ListViewItem Lvi 
	   {
		   get 
		   { 
			   return lvi;
		   }
		   set 
		   { 
			   lvi = value;
		   }
	   }
	   
	   public int ColIndexIPAdress
	   {
		   get
		   {
			   return colIndexIPAdress;
		   }
		   set 
		   { 
			   colIndexIPAdress = value;
		   }
	   }
	   
	   public int ColIndexHostname
	   {
		   get
		   {
			   return colIndexHostname;
		   }
		   set
		   {
			   colIndexHostname = value;
		   }
	   }
		
		public Resolver()
		{
		}
		
		/// <summary>
		/// Writes the host name for the IP text of one cell into another cell. Both column indexes
		/// must match the list layout, e.g. 1 and 2 on the connection lists.
		/// </summary>
		public void ResolveIP()
		{	
			// Shown while the lookup below runs.
			lvi.SubItems[colIndexHostname].Text = TX_RESOLVING;
	      
			string iPAddress = lvi.SubItems[colIndexIPAdress].Text;
			IPHostEntry iPHostEntry = new IPHostEntry ();
         iPHostEntry = Dns.Resolve ( iPAddress );
			
			if ( iPHostEntry.HostName == "" )
			{
				lvi.SubItems[colIndexHostname].Text = TX_CANT_RESOLVE;
				return;
			}
			lvi.SubItems[colIndexHostname].Text = iPHostEntry.HostName;
		}
	}
}
