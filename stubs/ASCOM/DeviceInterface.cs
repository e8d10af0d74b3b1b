// Stand-in for the ASCOM Platform: the Dome interface version 2 that the driver implements.
using System.Collections;

namespace ASCOM.DeviceInterface
{
    public enum ShutterState
    {
        shutterOpen = 0,
        shutterClosed = 1,
        shutterOpening = 2,
        shutterClosing = 3,
        shutterError = 4
    }

    public interface IDomeV2
    {
        void Dispose();
        bool Connected { get; set; }
        void SetupDialog();
        string Action(string actionName, string actionParameters);
        void CommandBlind(string command, bool raw);
        bool CommandBool(string command, bool raw);
        string CommandString(string command, bool raw);
        string Description { get; }
        string DriverInfo { get; }
        string DriverVersion { get; }
        short InterfaceVersion { get; }
        string Name { get; }
        ArrayList SupportedActions { get; }
        double Altitude { get; }
        bool AtHome { get; }
        bool AtPark { get; }
        double Azimuth { get; }
        bool CanFindHome { get; }
        bool CanPark { get; }
        bool CanSetAltitude { get; }
        bool CanSetAzimuth { get; }
        bool CanSetPark { get; }
        bool CanSetShutter { get; }
        bool CanSlave { get; }
        bool CanSyncAzimuth { get; }
        ShutterState ShutterStatus { get; }
        bool Slaved { get; set; }
        bool Slewing { get; }
        void AbortSlew();
        void CloseShutter();
        void FindHome();
        void OpenShutter();
        void Park();
        void SetPark();
        void SlewToAltitude(double altitude);
        void SlewToAzimuth(double azimuth);
        void SyncToAzimuth(double azimuth);
    }
}
