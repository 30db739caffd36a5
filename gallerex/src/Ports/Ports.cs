/*
 * Reads a semicolon-separated port file into a table keyed by port number and answers lookups by
 * that number. Set PortFilename, call Load, then check Ok and ErrorReason before calling Get.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;

namespace gallerex.Ports
{
	public class Ports
	{
		// private Hashtable
		Hashtable htPorts = new Hashtable ( 2048 );
		
		private bool ok;
		private string errorReason;
		private string portFilename;
		
		// private class properties
		StringCollection sc = new StringCollection();
		
		public Ports()
		{
		}
		
		public bool Ok
		{
		   get 
		   { 
			   return ok; 
		   }
		   set 
		   { 
			   ok = value; 
		   }		  
		}
		public string ErrorReason
		{
     	   get
		   {
			   return errorReason;
		   }
		}
		public string PortFilename
		{
		   get
		   {
			   return portFilename;
		   }
		   set
		   {
			   portFilename = value;
		   }
		}
		   
		public void Load()
		{			
			// Ok becomes true once any line has been read, even if every line was skipped. An
			// empty file leaves it false.
			ok = false;
			errorReason = "";
			string strLine;
			
			if ( File.Exists ( this.portFilename ) )
			{
			   StreamReader sr = null;
				try
				{   
					sr = new StreamReader ( this.portFilename );		
					
					while ( ( strLine = sr.ReadLine() ) != null )
					{   
						string[] strPort = strLine.Split ( new char[] {';'} );

						Port entry;
						
						try
						{							
						   entry = new Port();
						   entry.PortNumber = strPort[0];
						   entry.Type = strPort[1];
						   entry.Keyword = strPort[2];
						   entry.Description = strPort[3];
						   entry.TrojanInfo = strPort[4];
						   // A line with fewer than five fields throws before this point. A port
						   // number that is already present throws here, so the first entry wins.
						   // Both cases are skipped silently, including on a second Load, which
						   // never clears the table.
						   htPorts.Add ( entry.PortNumber, entry );
						}
						catch
						{
							// nothing to do
						}	
						
						ok = true;
					}
			   }
			   catch ( Exception e )
			   {
				   // A read failure partway through keeps the entries loaded so far, and Ok may
				   // already be true.
				   errorReason = e.Message;
			   }
			   finally
			   {
				   if ( sr != null )
				   {
					   sr.Close();
				   }
			   }
			   
			}
			else
			{
			   errorReason = "File " + this.portFilename + " not found!";
			}	    
		}
		
		public Port Get ( string port )
		{
			// Returns null when the number is unknown.
			return (Port) htPorts[port];
		}
	}
}
