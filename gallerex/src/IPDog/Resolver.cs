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
			SetHostname ( TX_RESOLVING );
	      
			string iPAddress = lvi.SubItems[colIndexIPAdress].Text;
			IPHostEntry iPHostEntry = Dns.Resolve ( iPAddress );
			
			if ( iPHostEntry.HostName == "" )
			{
				SetHostname ( TX_CANT_RESOLVE );
				return;
			}
			SetHostname ( iPHostEntry.HostName );
		}

		private delegate void SetHostnameHandler ( string text );

		/// <summary>
		/// ResolveIP runs on its own thread, so the text is handed to the thread that owns the list
		/// view; a row that is no longer in a list is written directly.
		/// </summary>
		private void SetHostname ( string text )
		{
			ListView lv = lvi.ListView;
			if ( lv != null && lv.InvokeRequired )
				lv.BeginInvoke ( new SetHostnameHandler ( SetHostname ), new object[] { text } );
			else
				lvi.SubItems[colIndexHostname].Text = text;
		}
	}
}
