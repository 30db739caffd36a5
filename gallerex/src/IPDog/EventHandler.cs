/*
 * Tallies captured packets into three list views: incoming rows keyed by source address, outgoing
 * rows keyed by destination address, and a ports list keyed by the remote port. Each list view is
 * paired with a StringCollection whose indexes mirror its rows, because new entries go in at
 * position 0 in both, so a lookup in the collection gives the row index directly. New address rows
 * start a background Resolver thread to fill the hostname column. Port rows take keyword and
 * description from formMain.ports. ClearList must be used to empty a list so that the list and its
 * collection stay aligned.
 */
namespace gallerex.IPDog
{
    using System;
    using System.Collections.Specialized;
    using System.Windows.Forms;
    using gallerex.Ports;
    using ReceiveAll;

    public class EventHandler
    {
        /// <summary>
        /// Shown in the keyword and description columns when the port table has no entry for the
        /// port.
        /// </summary>
        private const string TX_UNKNOWN = "<Unbekannt>";

        ListView lvIncoming;
        public ListView LvIncoming
        {
          get { return lvIncoming; }
          set { lvIncoming = value; }
        }

        ListView lvOutgoing;
        public ListView LvOutgoing
        {
          get { return lvOutgoing; }
          set { lvOutgoing = value; }
        }

        ListView lvPorts;
        public ListView LvPorts
        {
          get { return lvPorts; }
          set { lvPorts = value; }
        }

        string myIPAdress;
        public string MyIPAdress
        {
          get { return myIPAdress; }
          set { myIPAdress = value; }
        }

        /// <summary>
        /// Index i here is row i in the matching list view; removing or reordering rows any other
        /// way would put counts on the wrong rows.
        /// </summary>
        StringCollection scIncoming = new StringCollection();
        StringCollection scOutgoing = new StringCollection();
        StringCollection scPorts    = new StringCollection();

        public EventHandler(
          ListView    lvIncoming,
          ListView    lvOutgoing,
          ListView    lvPorts,
          string      myIPAdress)
        {
          this.LvIncoming  = lvIncoming;
          this.LvOutgoing  = lvOutgoing;
          this.LvPorts     = lvPorts;
          this.MyIPAdress  = myIPAdress;
        }

        /// <summary>
        /// Clears one of the three list views together with the address collection that mirrors it.
        /// </summary>
        public void ClearList(ListView lv)
        {
          lv.Items.Clear();
          // Compared by reference: any list view that is neither the incoming nor the outgoing one
          // clears the ports collection.
          if (lv == lvIncoming)
            scIncoming.Clear();
          else if (lv == lvOutgoing)
            scOutgoing.Clear();
          else
            scPorts.Clear();
        }

        /// <summary>
        /// Runs once per captured packet. port and ipAddress are taken from the remote side, the
        /// source for incoming and the destination for outgoing, so the ports list records the
        /// remote endpoint for both directions.
        /// </summary>
        public void Handler(object sender, ReceiveAll.RawSocket.PacketArrivedEventArgs e)
        {
            int      itemIndex;
            string   port, ipAddress;
            ListViewItem     lvItem = null;
            
            // Incoming
            if (e.OriginationAddress != MyIPAdress)
            {
                port = e.OriginationPort;
                ipAddress = e.OriginationAddress;

                itemIndex = scIncoming.IndexOf(e.OriginationAddress);
                if (itemIndex > -1)
                {
                  // Column 0 holds the last-seen time; the milliseconds are appended after a dot
                  // without padding, so 7 ms gives ".7" and 70 ms gives ".70".
                  lvIncoming.Items[itemIndex].SubItems[0].Text = System.DateTime.Now.ToString()+"."+System.DateTime.Now.Millisecond;
                  // Column 3 of an address row holds the hit count, so "4" becomes "5".
                  int count = System.Convert.ToInt32(lvIncoming.Items[itemIndex].SubItems[3].Text);
                  count ++;
                  lvIncoming.Items[itemIndex].SubItems[3].Text = count.ToString();
                }
                else
                {
                    // Exclusion only blocks new rows; an address that is already listed keeps
                    // being counted.
                    if (!Config.htExcludeIncomingIPAdress.ContainsKey(e.OriginationAddress))
                    {

                      // Inserted at 0 together with the list view row below, which keeps the
                      // collection index equal to the row index.
                      scIncoming.Insert(0, e.OriginationAddress);
                      lvItem = new ListViewItem();

                      lvItem.Text = System.DateTime.Now.ToString()+"."+System.DateTime.Now.Millisecond;
                      // Row layout is time, address, hostname, count, port, packet length,
                      // protocol.
                      lvItem.SubItems.Add(e.OriginationAddress);
                      lvItem.SubItems.Add("");  // Hostname
                      lvItem.SubItems.Add("1"); // Count
                      lvItem.SubItems.Add(e.OriginationPort);
                      lvItem.SubItems.Add(e.PacketLength.ToString());
                      lvItem.SubItems.Add(e.Protocol);
                      lvIncoming.BeginUpdate();
                      lvIncoming.Items.Insert(0,lvItem);
                      lvIncoming.EndUpdate();

                      // The resolver gets the row and is told to read the address from column 1
                      // and write the hostname to column 2; on its own thread the handler does not
                      // wait for the lookup.
                      Resolver resolver = new Resolver();
                      resolver.Lvi = lvItem;
                      resolver.ColIndexIPAdress = 1;
                      resolver.ColIndexHostname = 2;
                      System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(resolver.ResolveIP));
                      thread.Start();
                    }
                }
            }
            else // Outgoing
            {
                port = e.DestinationPort;
                ipAddress = e.DestinationAddress;

                // Same steps as the incoming branch, keyed by destination address and filtered by
                // the outgoing exclusion table.
                itemIndex = scOutgoing.IndexOf(e.DestinationAddress);
                if (itemIndex > -1)
                {
                  lvOutgoing.Items[itemIndex].SubItems[0].Text = System.DateTime.Now.ToString()+"."+System.DateTime.Now.Millisecond;
                  int count = System.Convert.ToInt32(lvOutgoing.Items[itemIndex].SubItems[3].Text);
                  count ++;
                  lvOutgoing.Items[itemIndex].SubItems[3].Text = count.ToString();
                }
                else
                {
                    if (!Config.htExcludeOutgoingIPAdress.ContainsKey(e.DestinationAddress))
                    {

                      scOutgoing.Insert(0, e.DestinationAddress);
                      lvItem = new ListViewItem();

                      lvItem.Text = System.DateTime.Now.ToString()+"."+System.DateTime.Now.Millisecond;
                      lvItem.SubItems.Add(e.DestinationAddress);
                      lvItem.SubItems.Add("");  // Hostname
                      lvItem.SubItems.Add("1"); // Count
                      lvItem.SubItems.Add(e.DestinationPort);
                      lvItem.SubItems.Add(e.PacketLength.ToString());
                      lvItem.SubItems.Add(e.Protocol);
                      lvOutgoing.BeginUpdate();
                      lvOutgoing.Items.Insert(0,lvItem);
                      lvOutgoing.EndUpdate();

                      Resolver resolver = new Resolver();
                      resolver.Lvi = lvItem;
                      resolver.ColIndexIPAdress = 1;
                      resolver.ColIndexHostname = 2;
                      System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(resolver.ResolveIP));
                      thread.Start();
                    }
                }
            }

            // Both directions share this lookup, so a port seen incoming and outgoing counts on
            // one row.
            itemIndex = scPorts.IndexOf(port);
            if (itemIndex > -1)
            {
                lvPorts.Items[itemIndex].SubItems[0].Text = System.DateTime.Now.ToString()+"."+System.DateTime.Now.Millisecond;
                // In port rows the count is column 1, not 3, and column 5 is overwritten with the
                // address that used the port most recently.
                int count = System.Convert.ToInt32(lvPorts.Items[itemIndex].SubItems[1].Text);
                count ++;
                lvPorts.Items[itemIndex].SubItems[1].Text = count.ToString();
                lvPorts.Items[itemIndex].SubItems[5].Text = ipAddress;
            }
            else
            {
                // New port rows are filtered by the remote address, not by the port number.
                if (!Config.htExcludePortsIPAdress.ContainsKey(ipAddress))
                {
                
                  scPorts.Insert(0, port);
                  lvItem = new ListViewItem();

                  lvItem.Text = System.DateTime.Now.ToString()+"."+System.DateTime.Now.Millisecond;
                  lvItem.SubItems.Add("1");
                  lvItem.SubItems.Add(port);
                  
                  
                  // If the port table is not Ok, both the keyword and description columns show its
                  // ErrorReason instead.
                  if (formMain.ports.Ok)
                  {
                    Port portEntry = formMain.ports.Get(port);
                    if (portEntry != null)
                    {
                      lvItem.SubItems.Add(portEntry.Keyword);
                      lvItem.SubItems.Add(portEntry.Description);
                    }
                    else
                    {
                      lvItem.SubItems.Add(TX_UNKNOWN);
                      lvItem.SubItems.Add(TX_UNKNOWN);
                    }
                  }
                  else
                  {
                    lvItem.SubItems.Add(formMain.ports.ErrorReason);
                    lvItem.SubItems.Add(formMain.ports.ErrorReason);
                  }
                    
                  // Port row layout is time, count, port, keyword, description, address, protocol,
                  // which is why the address sits at index 5.
                  lvItem.SubItems.Add(ipAddress);
                  lvItem.SubItems.Add(e.Protocol);

                  // Insert
                  lvPorts.BeginUpdate();
                  lvPorts.Items.Insert(0,lvItem);
                  lvPorts.EndUpdate();
                }
            }

        }
    }
}
