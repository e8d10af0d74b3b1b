// Stand-in for the ASCOM Platform: the driver registrations of the ASCOM Chooser, kept in the
// registry under CurrentUser (Mono keeps that in files).
using System;
using Microsoft.Win32;

namespace ASCOM.Utilities
{
    public class Profile : IDisposable
    {
        public string DeviceType { get; set; }

        private string DriverKey(string driverID)
        {
            return @"Software\ASCOM\" + DeviceType + @" Drivers\" + driverID;
        }

        public void Register(string driverID, string description)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DriverKey(driverID)))
            {
                key.SetValue("", description);
            }
        }

        public void Unregister(string driverID)
        {
            Registry.CurrentUser.DeleteSubKeyTree(DriverKey(driverID), false);
        }

        public void Dispose()
        {
        }
    }
}
