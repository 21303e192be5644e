/*
 * Reads memory and operating-system details from Microsoft.VisualBasic.Devices.ComputerInfo. Every
 * call creates a new ComputerInfo, so each value is a fresh reading. Memory figures are whole
 * mebibytes. The percentage is derived from two such readings taken one after the other.
 */
namespace sytevel.Common.Core.ComputerInfo
{
    using System;
    using Microsoft.VisualBasic.Devices;

    public static class ComputerInfoHelper
    {
        public static double GetAvailablePhysicalMemory()
        {
            var myComputer = new Microsoft.VisualBasic.Devices.ComputerInfo();
            // The byte count is an unsigned integer and both divisions are integer divisions
            // before the result widens to double, so the fraction is dropped: 1,572,864 bytes (1.5
            // MiB) become 1536 and then 1, returned as 1.0.
            return myComputer.AvailablePhysicalMemory / 1024 / 1024;
        }

        public static double GetTotalPhysicalMemory()
        {
            var myComputer = new Microsoft.VisualBasic.Devices.ComputerInfo();
            return myComputer.TotalPhysicalMemory / 1024 / 1024;
        }

        public static Double GetAvailablePhysicalMemoryInPercent()
        {
            double availablePhysicalMemoryInPercent = 0;
            try
            {

                var availablePhysicalMemory = ComputerInfoHelper.GetAvailablePhysicalMemory();
                var totalPhysicalMemory = ComputerInfoHelper.GetTotalPhysicalMemory();
                // Both inputs are already truncated to whole MiB: 2048 available of 8192 total
                // gives 0.25 times 100, which is 25.
                availablePhysicalMemoryInPercent = (availablePhysicalMemory / totalPhysicalMemory) * 100;
            }
            catch (Exception)
            {

                throw;
            }

            return availablePhysicalMemoryInPercent;
        }

        /// <summary>
        /// Der Name des aktuellen Betriebssystems
        /// </summary>
        /// <returns></returns>
        public static string GetOSFullName()
        {
            var myComputer = new Microsoft.VisualBasic.Devices.ComputerInfo();
            return myComputer.OSFullName;
        }

        /// <summary>
        /// Die Plattform des aktuellen Betriebssystems
        /// </summary>
        /// <returns></returns>
        public static string GetOSPlatform()
        {
            var myComputer = new Microsoft.VisualBasic.Devices.ComputerInfo();
            return myComputer.OSPlatform;
        }

        /// <summary>
        /// Die Version des aktuellen Betriebssystems
        /// </summary>
        /// <returns></returns>
        public static string GetOSVersion()
        {
            var myComputer = new Microsoft.VisualBasic.Devices.ComputerInfo();
            return myComputer.OSVersion;
        }
    }
}
