/*
 * Holds one entry of a port list as five strings, which Ports.Load fills from one
 * semicolon-separated line in field order. The port number is kept as text and serves as the
 * lookup key.
 */
using System;

namespace gallerex.Ports
{
	public class Port
	{
		private string portNumber;
		private string type;
		private string keyword;
		private string description;
		private string trojanInfo;

		public Port()
		{
		}
		/// <summary>
		/// Lookups compare this text exactly, so "80" and "080" are different keys.
		/// </summary>
		public string PortNumber
		{
			get
			{
				return portNumber;
			}
			set
			{
				portNumber = value;
			}
		}
		public string Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}
		public string Keyword
		{
			get
			{
				return keyword;
			}
			set
			{
				keyword = value;
			}
		}
		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
			}
		}
		public string TrojanInfo
		{
			get
			{
				return trojanInfo;
			}
			set
			{
				trojanInfo = value;
			}
		}
	}
}
