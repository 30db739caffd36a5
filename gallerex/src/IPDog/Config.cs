/*
 * Holds fixed program, version and caption strings plus static settings shared across the program,
 * including three exclusion tables checked by key.
 */
namespace gallerex.IPDog
{
    using System.Collections;

    public class Config
    {
        public const string PROGRAM = "IPDog";
        public const string PROJECT = "IPDog";
        public const string IVERSION = "1.0.0Dev";
        public const string XVERSION = "1.0.2";
        public const string COPYRIGHT1 = "Copyright 2004 by <gallerex/>";
        public const string COPYRIGHT2 = "All Rights Reserved";
        public const string TX_MAIN_CAPTION = "IPDog 1.0.2";
        public static bool TopMost;
        public static bool Opacity;
        /// <summary>
        /// Only the keys of these tables are checked by the packet handler; their values are never
        /// read there.
        /// </summary>
        public static Hashtable htExcludeIncomingIPAdress = new Hashtable(16);
        public static Hashtable htExcludeOutgoingIPAdress = new Hashtable(16);
        public static Hashtable htExcludePortsIPAdress    = new Hashtable(16);

        public Config()
        {
        }
    }
}
