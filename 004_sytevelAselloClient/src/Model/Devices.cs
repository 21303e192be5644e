/*
 * Wraps a list of Device under Value, which starts empty rather than null.
 */
using System.Collections.Generic;

namespace sytevel.Asello.Client.Model
{
    public class Devices
    {
        public List<Device> Value { get; set; } = new List<Device>();
    }
}
