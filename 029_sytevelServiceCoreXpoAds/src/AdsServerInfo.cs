/*
 * Holds descriptive values for one server as settable properties, such as address, port, name,
 * version, owner, user count, type and uptime; it has no behavior of its own.
 */
using System;

namespace sytevel.Service.Core.Xpo.Ads
{
    public class AdsServerInfo
    {
        public string IP_Address { get; set; }
        public int Port { get; set; }
        public string Multicast_Address { get; set; }
        public string Server_Name { get; set; }
        public string Serial_Number { get; set; }
        public string Version { get; set; }
        public string Owner { get; set; }
        public string Install_Date { get; set; }
        public int User_Count { get; set; }
        public int Server_Type { get; set; }
        public int Up_Time { get; set; }
        public int Operations { get; set; }
        public string More_Info { get; set; }
    }
}
