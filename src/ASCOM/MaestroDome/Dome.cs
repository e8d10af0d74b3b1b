using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Globalization;
using ASCOM;
using ASCOM.DeviceInterface;
using ASCOM.Utilities;
using SocketCom;
using Maestro;
using CommonMembers = Maestro.ASCOM_CommonMembers.CommonMembers;

namespace ASCOM.MaestroDome
{
	//
	// Your driver's DeviceID is ASCOM.MaestroDome.Dome
	//
	// The Guid attribute sets the CLSID for ASCOM.MaestroDome.Dome
	// The ClassInterface/None addribute prevents an empty interface called
	// _MaestroDome from being created and used as the [default] interface
	//
	[Guid("2d344952-669f-4abe-946e-e6d0b05f4858")]
	[ClassInterface(ClassInterfaceType.None)]
	public class Dome : IDomeV2
	{
		private const string driverID = "ASCOM.MaestroDome.Dome";
		private const string driverName = "MaestroDome";
		private const string driverDescription = "Contoso dome control via Maestro";
		private const int interfaceVersion = 2;
		private const string notConnectedString = "Not connected to Maestro or Maestro is not connected to the dome controller.";
		
		private string driverVersion = null;
		private int minSocketServerInterfaceVersion = 1; // the first socket server interface version
		SocketClient socketClient;
		private int firmwareVersion = 0;
		
		private const long clockTicksPerMillisecond = 10000;
		private const int baseStatusLoopLatency = 1250; // about 1.25 sec latency in status loop
		private const int latencyAdderOldFirmware = 500;
		private const int latencyAdderShutterOps = 750;
		private int dynamicStatusLatency = 0;

		private long slewingLatchTimeout = 0;
		private bool slewingFromHW_Was = false;

		private long azimuthSyncLatchTimeout = 0;
		private double azimuthSync = 0;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="MaestroDome"/> class.
		/// Must be public for COM registration.
		/// </summary>
		public Dome()
		{
        	ReadProfile(); // Read device configuration from the ASCOM Profile store

			// Get driver version info
			Version driverVersionObj = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			// Only major and minor are kept, formatted invariantly, e.g. "1.2".
			driverVersion = String.Format(CultureInfo.InvariantCulture, "{0}.{1}", driverVersionObj.Major, driverVersionObj.Minor);

			// Created before InitCommon, which receives it. Every status query in this class goes
			// through this same client.
			socketClient = new SocketClient();
			CommonMembers.InitCommon(socketClient, EnumDevices.Dome);
		}

  		//
		// PUBLIC COM INTERFACE IDomeV2 IMPLEMENTATION
		//
		#region Common properties and methods.

		public void Dispose()
		{
			// Clean up the resources (if any) and disconnect.
			if (CommonMembers.IsConnected)
					Connected = false;
		}

		public bool Connected
		{
			get
			{
				return CommonMembers.IsConnected;
			}
			set
			{
				CommonMembers.CommonConnectedSet(value);
				
				if (CommonMembers.IsConnected)
				{
					// query socket server interface version
					int version = socketClient.QueryStatus_int(EnumDomeStatusID_int.SocketServerInterfaceVersion);
					// Both queries run only after a successful connect. Setting Connected to false
					// before throwing leaves no open connection behind when the server interface
					// is too old.
					if ( version < minSocketServerInterfaceVersion)
					{
						Connected = false;
						throw new ASCOM.DriverException("SocketServerInterfaceVersion is less than minSocketServerInterfaceVersion");
					}
					
					// query firmware version
					firmwareVersion = socketClient.QueryStatus_int(EnumDomeStatusID_int.FirmwareVersion);
					// Firmware 43 and later uses 1250 ms; earlier firmware uses 1250 + 500 = 1750
					// ms. This value sizes every motion and sync latch.
					if (firmwareVersion >= 43)
						dynamicStatusLatency = baseStatusLoopLatency;
					else 
						dynamicStatusLatency = baseStatusLoopLatency + latencyAdderOldFirmware;   // older firmware have a longer poll time
				}
			}
		}

		public void SetupDialog()
		{
			// The form is disposed when the block exits. Settings are written only when the dialog
			// closes with OK, which the OK button returns through its DialogResult; closing the
			// window any other way skips the write.
			using (SetupDialogForm F = new SetupDialogForm(this.DriverVersion))
			{
				if (F.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					this.WriteProfile(); // Persist device configuration values to the ASCOM Profile store
				}
			}
		}

		public string Action(string actionName, string actionParameters)
		{
			throw new ASCOM.MethodNotImplementedException("Action()");
		}

		public void CommandBlind(string command, bool raw)
		{
			throw new ASCOM.MethodNotImplementedException("CommandBlind()");
		}

		public bool CommandBool(string command, bool raw)
		{
			throw new ASCOM.MethodNotImplementedException("CommandBool()");
		}

		public string CommandString(string command, bool raw)
		{
			if (!CommonMembers.IsConnected)
				throw new NotConnectedException(notConnectedString);

			// Only commands starting with 'B' and at least four characters long are checked for
			// the local latency commands; everything else, including other 'B' commands, goes to
			// the shared handler.
			if (command.Length >= 4 && command[0] == 'B') 
			{
				switch (command.Substring(0, 4))
				{
					case "BGdl":  // get dynamic latency
						return dynamicStatusLatency.ToString();
					case "BSdl":  // set dynamic latency
						// The text after the four-letter code is the value in milliseconds, e.g.
						// "BSdl2000" sets 2000. A value outside 500 to 4999, or one that does not
						// parse as an integer, is ignored, and an empty string is returned either
						// way.
						int val;
						if (int.TryParse(command.Substring(4), out val))
						{
							// value must be sufficient to read 18 bytes
							if (val >= latencyAdderOldFirmware  &&  val < 5000)
								dynamicStatusLatency = val;
						}
						return string.Empty;
				}
				
			}
			return CommonMembers.CommonCommandString(command);
		}

		public string Description
		{
			get
			{
				return driverDescription;
			}
		}

		public string DriverInfo
		{
			get
			{
				return "ASCOM driver: " + driverDescription + " - v." + DriverVersion + ". Copyright Contoso Ltd.";
			}
		}

		public string DriverVersion
		{
			get
			{
				return driverVersion;
			}
		}

		public short InterfaceVersion
		{
			get
			{
				return Convert.ToInt16(interfaceVersion);
			}
		}

		public string Name
		{
			get
			{
				return driverName;
			}
		}

		public ArrayList SupportedActions
		{
			get
			{
				return new ArrayList();
			}
		}

		#endregion

		public double Altitude
		{
			get
			{
				throw new ASCOM.PropertyNotImplementedException("Altitude", false);
			}
		}

		public bool AtHome
		{
			get
			{
				bool doThrow = false;
				if (!CommonMembers.IsConnected)
					throw new NotConnectedException(notConnectedString);

				try
				{
					if (socketClient.QueryStatus_int(EnumDomeStatusID_int.HW_Config) != (int)EnumHardwareConfig.OpenClosedDome)  // EnumHardwareConfig.OpenClosedDome = all hardware, including azimuth
						doThrow = true;
					else
						return socketClient.QueryStatus_bool(EnumDomeStatusID_bool.AtHome);
				}
				catch (System.Exception E)
				{
					CommonMembers.SocketsExceptionHandler(E, "AtHome");
				}
				// The not-implemented exception is thrown outside the try so the sockets handler
				// never sees it. Reaching here without it means a socket error the handler did not
				// rethrow, and false is reported.
				if (doThrow)
					throw new ASCOM.PropertyNotImplementedException("AtHome property not supported for shutter-only controllers");
				else 
					return false;
			}
		}

		public bool AtPark
		{
			get
			{
				bool doThrow = false;
				if (!CommonMembers.IsConnected)
					throw new NotConnectedException(notConnectedString);

				try
				{
					if (socketClient.QueryStatus_int(EnumDomeStatusID_int.HW_Config) != (int)EnumHardwareConfig.OpenClosedDome)  // EnumHardwareConfig.OpenClosedDome = all hardware, including azimuth
						doThrow = true;
					else
						return socketClient.QueryStatus_bool(EnumDomeStatusID_bool.AtPark);
				}
				catch (System.Exception E)
				{
					CommonMembers.SocketsExceptionHandler(E, "AtPark");
				}
				if (doThrow)
					throw new ASCOM.PropertyNotImplementedException("AtPark property not supported for shutter-only controllers");
				else 
					return false;
			}
		}
		
		public double Azimuth
		{
			get
			{
				bool doThrow = false;
				if (!CommonMembers.IsConnected)
					throw new NotConnectedException(notConnectedString);

				try
				{
					if (socketClient.QueryStatus_int(EnumDomeStatusID_int.HW_Config) != (int)EnumHardwareConfig.OpenClosedDome)  // EnumHardwareConfig.OpenClosedDome = all hardware, including azimuth
						doThrow = true;
					else
					{
						// Right after a sync the polled azimuth can still hold the old position,
						// so the requested value is returned until the latch expires, one status
						// loop latency (e.g. 1250 ms) after the sync.
						if (azimuthSyncLatchTimeout > DateTime.Now.Ticks)
							return azimuthSync;
						else
							return socketClient.QueryStatus_double(EnumDomeStatusID_double.Azimuth);
					}
				}
				catch (System.Exception E)
				{
					CommonMembers.SocketsExceptionHandler(E, "Azimuth");
				}
				// Same pattern as AtHome; a socket error the handler does not rethrow reports 0
				// degrees.
				if (doThrow)
					throw new ASCOM.PropertyNotImplementedException("Azimuth property not supported for shutter-only controllers");
				else
					return 0;
			}
		}

		public bool CanFindHome
		{
			get
			{
				if (!CommonMembers.IsConnected)
					throw new NotConnectedException(notConnectedString);

				try
				{
					// Every capability that needs azimuth follows the hardware configuration
					// alone. If the query fails and the handler returns, the capability reads
					// false.
					if (socketClient.QueryStatus_int(EnumDomeStatusID_int.HW_Config) == (int)EnumHardwareConfig.OpenClosedDome)  // EnumHardwareConfig.OpenClosedDome = all hardware, including azimuth
						return true;
					else
						return false;
				}
				catch (System.Exception E)
				{
					CommonMembers.SocketsExceptionHandler(E, "CanFindHome");
				}
				return false;
			}
		}

		public bool CanPark
		{
			get
			{
				if (!CommonMembers.IsConnected)
					throw new NotConnectedException(notConnectedString);

				try
				{
					if (socketClient.QueryStatus_int(EnumDomeStatusID_int.HW_Config) == (int)EnumHardwareConfig.OpenClosedDome)  // EnumHardwareConfig.OpenClosedDome = all hardware, including azimuth
						return true;  // NOTE!!  azimuth control is only aspect necessary to support this
					else
						return false;
				}
				catch (System.Exception E)
				{
					CommonMembers.SocketsExceptionHandler(E, "CanPark");
				}
				return false;
			}
		}

		public bool CanSetAltitude
		{
			// Indicates whether the dome altitude can be set
			// This Maestro dome does not control altitude
			get
			{
				if (!CommonMembers.IsConnected)
					throw new NotConnectedException(notConnectedString);

				return false;  // cannot control dome altitude
			}
		}

		public bool CanSetAzimuth
		{
			// Indicates whether the dome azimuth can be set
			get
			{
				if (!CommonMembers.IsConnected)
					throw new NotConnectedException(notConnectedString);

				try
				{
					if (socketClient.QueryStatus_int(EnumDomeStatusID_int.HW_Config) == (int)EnumHardwareConfig.OpenClosedDome)  // EnumHardwareConfig.OpenClosedDome = all hardware, including azimuth
						return true;
					else
						return false;
				}
				catch (System.Exception E)
				{
					CommonMembers.SocketsExceptionHandler(E, "CanSetAzimuth");
				}
				return false;
			}
		}

		public bool CanSetPark
		{
			get
			{
				if (!CommonMembers.IsConnected)
					throw new NotConnectedException(notConnectedString);

				try
				{
					if (socketClient.QueryStatus_int(EnumDomeStatusID_int.HW_Config) == (int)EnumHardwareConfig.OpenClosedDome)  // EnumHardwareConfig.OpenClosedDome = all hardware, including azimuth
						return true;
					else
						return false;
				}
				catch (System.Exception E)
				{
					CommonMembers.SocketsExceptionHandler(E, "CanSetPark");
				}
				return false;
			}
		}
			
		public bool CanSetShutter
		{
			// Unlike the other capability getters, the shutter query is not wrapped, so a socket
			// error propagates without passing through the sockets handler.
			get
			{
				if (!CommonMembers.IsConnected)
					throw new NotConnectedException(notConnectedString);

				// check if optional shutter controller is absent
				if (socketClient.QueryStatus_int(EnumDomeStatusID_int.ShutterStatus) == (int)EnumShutterStatus.NotConnected)
					return false;  // it is - can't set it!
				else
					return true;
			}
		}

		public bool CanSlave
		{
			get
			{
				if (!CommonMembers.IsConnected)
					throw new NotConnectedException(notConnectedString);

				try
				{
					if (socketClient.QueryStatus_int(EnumDomeStatusID_int.HW_Config) == (int)EnumHardwareConfig.OpenClosedDome)  // EnumHardwareConfig.OpenClosedDome = all hardware, including azimuth
						return true;
					else
						return false;
				}
				catch (System.Exception E)
				{
					CommonMembers.SocketsExceptionHandler(E, "CanSlave");
				}
				return false;
			}
		}
		
		public bool CanSyncAzimuth
		{
			get
			{
				if (!CommonMembers.IsConnected)
					throw new NotConnectedException(notConnectedString);

				try
				{
					if (socketClient.QueryStatus_int(EnumDomeStatusID_int.HW_Config) == (int)EnumHardwareConfig.OpenClosedDome)  // EnumHardwareConfig.OpenClosedDome = all hardware, including azimuth
						return true;
					else
						return false;
				}
				catch (System.Exception E)
				{
					CommonMembers.SocketsExceptionHandler(E, "CanSyncAzimuth");
				}
				return false;
			}
		}
			
		public ShutterState ShutterStatus
		{
			get
			{
				if (!CommonMembers.IsConnected)
					throw new NotConnectedException(notConnectedString);

				try
				{
					switch ((EnumShutterStatus)socketClient.QueryStatus_int(EnumDomeStatusID_int.ShutterStatus))
					{
						case EnumShutterStatus.Opened: return ASCOM.DeviceInterface.ShutterState.shutterOpen;
						case EnumShutterStatus.Closed: return ASCOM.DeviceInterface.ShutterState.shutterClosed;
						case EnumShutterStatus.Opening: return ASCOM.DeviceInterface.ShutterState.shutterOpening;
						case EnumShutterStatus.Closing: return ASCOM.DeviceInterface.ShutterState.shutterClosing;
						default: return ASCOM.DeviceInterface.ShutterState.shutterError;  // includes NotConnected
					}
				}
				catch (System.Exception E)
				{
					CommonMembers.SocketsExceptionHandler(E, "ShutterStatus");
				}
				return ASCOM.DeviceInterface.ShutterState.shutterError;
			}
		}

		public bool Slaved
		{
			get
			{
				if (!CommonMembers.IsConnected)
					throw new NotConnectedException(notConnectedString);

				try
				{
					// A controller without azimuth reports not slaved instead of throwing. This
					// lets FindHome, Park and the azimuth methods get past their Slaved check and
					// reach their own not-supported exception.
					if (socketClient.QueryStatus_int(EnumDomeStatusID_int.HW_Config) != (int)EnumHardwareConfig.OpenClosedDome)  // EnumHardwareConfig.OpenClosedDome = all hardware, including azimuth
						return false;
					else
						return socketClient.QueryStatus_bool(EnumDomeStatusID_bool.Slaved);
				}
				catch (System.Exception E)
				{
					CommonMembers.SocketsExceptionHandler(E, "Slaved/get");
				}
				return false;
			}
			set
			{
				bool doThrow = false;
				if (!CommonMembers.IsConnected)
					throw new NotConnectedException(notConnectedString);

				try
				{
					if (socketClient.QueryStatus_int(EnumDomeStatusID_int.HW_Config) != (int)EnumHardwareConfig.OpenClosedDome)  // do nothing unless azimuth included
						doThrow = true;
					else
					{
						if (value)
							CommonMembers.SendATCL_Command("BSsvOn");
						else
							CommonMembers.SendATCL_Command("BSsvOff");
					}
				}
				catch (System.Exception E)
				{
					CommonMembers.SocketsExceptionHandler(E, "Slaved/set");
				}
				if (doThrow)
					throw new ASCOM.PropertyNotImplementedException("Slaved/set property not supported for shutter-only controllers");
			}
		}

		public bool Slewing
		{
			get
			{
				if (!CommonMembers.IsConnected)
				{
					slewingFromHW_Was = false;
					throw new NotConnectedException(notConnectedString);
				}

				// this method has a flaw -- after motion is complete, you will get a false positive on 
				// subsequent reads, because the motors don't stop "on a dime".  The Maestro driver has 
				// a lot of complicated logic to get around this problem, but it makes the driver 
				// needlessly complicated.  This method implements a "latch" that prevents the false
				// positives indefinitely until a timeout has expired, which is constantly reset when 
				// a motion op is in progress.

				if (slewingLatchTimeout > System.DateTime.Now.Ticks)
					return true;

				bool slewing = false;
				bool useShutterDelta = true;
				try
				{
					// Shutter motion is checked first and counts as slewing on any hardware
					// configuration. Azimuth mode is read only when the shutter is idle and the
					// controller includes azimuth.
					EnumShutterStatus shutter = (EnumShutterStatus)socketClient.QueryStatus_int(EnumDomeStatusID_int.ShutterStatus);
					if (shutter == EnumShutterStatus.Opening || shutter == EnumShutterStatus.Closing)
					{ 
						slewing = true;
						useShutterDelta = true;
					}
					else
					{
						if (socketClient.QueryStatus_int(EnumDomeStatusID_int.HW_Config) == (int)EnumHardwareConfig.OpenClosedDome) // EnumHardwareConfig.OpenClosedDome = all hardware, including azimuth
						{
							switch((EnumAzimuthMoveMode)socketClient.QueryStatus_int(EnumDomeStatusID_int.AzMoveMode))
							{
								// These modes are reported as not slewing, as is any configuration
								// without azimuth; finding home and parking are slewing.
								case EnumAzimuthMoveMode.NoAzMotion:
								case EnumAzimuthMoveMode.Aborting:
									slewing = false;
									break;
								default:
									slewing = true;
									useShutterDelta = false;
									break;
							}
						}
					}
				}
				catch (System.Exception E)
				{
					// A failed read clears the previous state so no latch is armed from a poll
					// whose result is unknown; if the handler returns, slewing stays false.
					slewingFromHW_Was = false;
					CommonMembers.SocketsExceptionHandler(E, "Slewing");
				}
				
				// On the first poll that finds no motion after one that did, report true once more
				// and arm the latch, so motors still coasting to a stop are not reported as
				// stopped. With firmware 43 or later the shutter form gives (1250 + 750) ms ×
				// 10000 = 20,000,000 ticks, two seconds.
				if (slewing == false && slewingFromHW_Was == true)
				{
					// latch time includes a function of status loop latency and possible GOTO latency, plus an adder to cover latency for shutter operations
					if (useShutterDelta)
						slewingLatchTimeout = System.DateTime.Now.Ticks + ((dynamicStatusLatency + latencyAdderShutterOps) * clockTicksPerMillisecond);
					else
						slewingLatchTimeout = System.DateTime.Now.Ticks + (dynamicStatusLatency * clockTicksPerMillisecond); // latch time is a function of status loop latency and possible GOTO latency
					slewingFromHW_Was = false;
					return true;
				}
				// Remember this poll's raw result. The latch branch above always clears it, so
				// each stop arms the latch only once.
				slewingFromHW_Was = slewing;
				return slewing;
			}
		}

		public void AbortSlew()
		{
			if (!CommonMembers.IsConnected)
				throw new NotConnectedException(notConnectedString);

			try
			{
				// Both stops share one try: if sending the shutter stop fails, the azimuth stop is
				// not sent.
				CommonMembers.SendATCL_Command("DXxs"); // stop shutter motion
				CommonMembers.SendATCL_Command("DXxa"); // stop azimuth motion
			}
			catch (System.Exception E)
			{
				CommonMembers.SocketsExceptionHandler(E, "AbortSlew");
			}
		}

		public void CloseShutter()
		{
			if (!CommonMembers.IsConnected)
				throw new NotConnectedException(notConnectedString);

			// check if optional shutter controller is absent
			if (socketClient.QueryStatus_int(EnumDomeStatusID_int.ShutterStatus) == (int)EnumShutterStatus.NotConnected)
				throw new ASCOM.InvalidOperationException("CloseShutter method not allowed since shutter controller is absent");

			// The absent-controller check above runs outside this try, so its socket errors bypass
			// the handler.
			try
			{
				CommonMembers.SendATCL_Command("DSsc");
				// Arming the latch here makes Slewing report true at once, before the status loop
				// reports Opening or Closing.
				slewingLatchTimeout = System.DateTime.Now.Ticks + ((dynamicStatusLatency + latencyAdderShutterOps) * clockTicksPerMillisecond); // latch time includes a function of status loop latency and possible GOTO latency, plus an adder to cover latency for shutter operations
			}
			catch (System.Exception E)
			{
				CommonMembers.SocketsExceptionHandler(E, "CloseShutter");
			}
		}

		public void FindHome()
		{
			bool doThrow = false;
			if (!CommonMembers.IsConnected)
				throw new NotConnectedException(notConnectedString);

			// Slaved is read before the configuration check and makes its own queries; on a
			// shutter-only controller it returns false, so this falls through to the not-supported
			// exception below.
			if (Slaved)
				throw new ASCOM.SlavedException("FindHome method not allowed when Slaved is set");

			try
			{
				if (socketClient.QueryStatus_int(EnumDomeStatusID_int.HW_Config) != (int)EnumHardwareConfig.OpenClosedDome)  // EnumHardwareConfig.OpenClosedDome = all hardware, including azimuth
					doThrow = true;
				else
				{
					CommonMembers.SendATCL_Command("DSah");
					// No shutter adder here because only azimuth moves. Arming the latch right
					// after the command makes Slewing true before the status loop reports motion.
					slewingLatchTimeout = System.DateTime.Now.Ticks + (dynamicStatusLatency * clockTicksPerMillisecond); // latch time includes a function of status loop latency and possible GOTO latency
				}
			}
			catch (System.Exception E)
			{
				CommonMembers.SocketsExceptionHandler(E, "FindHome");
			}
			if (doThrow)
				throw new ASCOM.MethodNotImplementedException("FindHome method not supported for shutter-only controllers");
		}

		public void OpenShutter()
		{
			if (!CommonMembers.IsConnected)
				throw new NotConnectedException(notConnectedString);

			// check if optional shutter controller is absent
			if (socketClient.QueryStatus_int(EnumDomeStatusID_int.ShutterStatus) == (int)EnumShutterStatus.NotConnected)
				throw new ASCOM.InvalidOperationException("OpenShutter method not allowed since shutter controller is absent");

			try
			{
				CommonMembers.SendATCL_Command("DSso");
				// Same latch as CloseShutter, with the shutter adder.
				slewingLatchTimeout = System.DateTime.Now.Ticks + ((dynamicStatusLatency + latencyAdderShutterOps) * clockTicksPerMillisecond); // latch time includes a function of status loop latency and possible GOTO latency, plus an adder to cover latency for shutter operations
			}
			catch (System.Exception E)
			{
				CommonMembers.SocketsExceptionHandler(E, "OpenShutter");
			}
		}

		public void Park()
		{
			bool doThrow = false;
			if (!CommonMembers.IsConnected)
				throw new NotConnectedException(notConnectedString);

			if (Slaved)
				throw new ASCOM.SlavedException("Park method not allowed when Slaved is set");

			try
			{
				if (socketClient.QueryStatus_int(EnumDomeStatusID_int.HW_Config) != (int)EnumHardwareConfig.OpenClosedDome)  // EnumHardwareConfig.OpenClosedDome = all hardware, including azimuth
					doThrow = true;
				else
				{
					CommonMembers.SendATCL_Command("DSgp");
					slewingLatchTimeout = System.DateTime.Now.Ticks + (dynamicStatusLatency * clockTicksPerMillisecond); // latch time includes a function of status loop latency and possible GOTO latency
				}
			}
			catch (System.Exception E)
			{
				CommonMembers.SocketsExceptionHandler(E, "Park");
			}
			if (doThrow)
				throw new ASCOM.MethodNotImplementedException("Park method not supported for shutter-only controllers");
		}

		public void SetPark()
		{
			bool doThrow = false;
			if (!CommonMembers.IsConnected)
				throw new NotConnectedException(notConnectedString);

			try
			{
				if (socketClient.QueryStatus_int(EnumDomeStatusID_int.HW_Config) != (int)EnumHardwareConfig.OpenClosedDome)  // EnumHardwareConfig.OpenClosedDome = all hardware, including azimuth
					doThrow = true;
				else
				{
					int az = socketClient.QueryStatus_int(EnumDomeStatusID_int.AzimuthPosition);
					// The park position is sent as the current raw position count, with no
					// conversion through degrees.
					CommonMembers.SendATCL_Command("DSpa" + SocketUtil.ConvertNumToATCL_Hex(az));
				}
			}
			catch (System.Exception E)
			{
				CommonMembers.SocketsExceptionHandler(E, "SetPark");
			}
			if (doThrow)
				throw new ASCOM.MethodNotImplementedException("SetPark method not supported for shutter-only controllers");
		}

		public void SlewToAltitude(double altitude)
		{
			throw new ASCOM.MethodNotImplementedException("SlewToAltitude");
		}

		public void SlewToAzimuth(double azimuth)
		{
			bool doThrow = false;
			if (!CommonMembers.IsConnected)
				throw new NotConnectedException(notConnectedString);

			if (Slaved)
				throw new ASCOM.SlavedException("SlewToAzimuth method not allowed when Slaved is set");

			// Both 0 and 360 are accepted; targetString sends 360 as count 0.
			if (azimuth > 360.0  ||  azimuth < 0.0)
				throw new ASCOM.InvalidValueException("SlewToAzimuth was > 360.0 or < 0.0");

			try
			{
				if (socketClient.QueryStatus_int(EnumDomeStatusID_int.HW_Config) != (int)EnumHardwareConfig.OpenClosedDome)  // EnumHardwareConfig.OpenClosedDome = all hardware, including azimuth
					doThrow = true;
				else
				{
					CommonMembers.SendATCL_Command("DSgo" + targetString(azimuth));
					slewingLatchTimeout = System.DateTime.Now.Ticks + (dynamicStatusLatency * clockTicksPerMillisecond); // latch time includes a function of status loop latency and possible GOTO latency
				}
			}
			catch (System.Exception E)
			{
				CommonMembers.SocketsExceptionHandler(E, "SlewToAzimuth");
			}
			if (doThrow)
				throw new ASCOM.MethodNotImplementedException("SlewToAzimuth method not supported for shutter-only controllers");
		}

		public void SyncToAzimuth(double azimuth)
		{
			bool doThrow = false;
			if (!CommonMembers.IsConnected)
				throw new NotConnectedException(notConnectedString);

			if (Slaved)
				throw new ASCOM.SlavedException("SyncToAzimuth method not allowed when Slaved is set");

			if (azimuth > 360.0  ||  azimuth < 0.0)
				throw new ASCOM.InvalidValueException("SyncToAzimuth was > 360.0 or < 0.0");

			try
			{
				if (socketClient.QueryStatus_int(EnumDomeStatusID_int.HW_Config) != (int)EnumHardwareConfig.OpenClosedDome)  // EnumHardwareConfig.OpenClosedDome = all hardware, including azimuth
					doThrow = true;
				else
				{
					CommonMembers.SendATCL_Command("DSca" + targetString(azimuth));
					
					// Stored as requested, so a sync to 360.0 reads back as 360 during the latch
					// although count 0 was sent.
					azimuthSync = azimuth;
					azimuthSyncLatchTimeout = System.DateTime.Now.Ticks + (dynamicStatusLatency * clockTicksPerMillisecond); // latch time includes a function of status loop latency and possible GOTO latency
				}
			}
			catch (System.Exception E)
			{
				CommonMembers.SocketsExceptionHandler(E, "SyncToAzimuth");
			}
			if (doThrow)
				throw new ASCOM.MethodNotImplementedException("SyncToAzimuth method not supported for shutter-only controllers");
		}

		#region ASCOM Registration

		// Register or unregister driver for ASCOM. This is harmless if already
		// registered or unregistered. 
		//
		/// <summary>
		/// Register or unregister the driver with the ASCOM Platform.
		/// This is harmless if the driver is already registered/unregistered.
		/// </summary>
		/// <param name="bRegister">If <c>true</c>, registers the driver, otherwise unregisters it.</param>
		private static void RegUnregASCOM(bool bRegister)
		{
			using (var P = new ASCOM.Utilities.Profile())
			{
				P.DeviceType = "Dome";
				if (bRegister)
				{
					P.Register(driverID, driverDescription);
				}
				else
				{
					P.Unregister(driverID);
				}
			}
		}

		/// <summary>
		/// This function registers the driver with the ASCOM Chooser and
		/// is called automatically whenever this class is registered for COM Interop.
		/// </summary>
		/// <param name="t">Type of the class being registered, not used.</param>
		/// <remarks>
		/// This method typically runs in two distinct situations:
		/// <list type="numbered">
		/// <item>
		/// In Visual Studio, when the project is successfully built.
		/// For this to work correctly, the option <c>Register for COM Interop</c>
		/// must be enabled in the project settings.
		/// </item>
		/// <item>During setup, when the installer registers the assembly for COM Interop.</item>
		/// </list>
		/// This technique should mean that it is never necessary to manually register a driver with ASCOM.
		/// </remarks>
		[ComRegisterFunction]
		public static void RegisterASCOM(Type t)
		{
			RegUnregASCOM(true);
		}

		/// <summary>
		/// This function unregisters the driver from the ASCOM Chooser and
		/// is called automatically whenever this class is unregistered from COM Interop.
		/// </summary>
		/// <param name="t">Type of the class being registered, not used.</param>
		/// <remarks>
		/// This method typically runs in two distinct situations:
		/// <list type="numbered">
		/// <item>
		/// In Visual Studio, when the project is cleaned or prior to rebuilding.
		/// For this to work correctly, the option <c>Register for COM Interop</c>
		/// must be enabled in the project settings.
		/// </item>
		/// <item>During uninstall, when the installer unregisters the assembly from COM Interop.</item>
		/// </list>
		/// This technique should mean that it is never necessary to manually unregister a driver with ASCOM.
		/// </remarks>
		[ComUnregisterFunction]
		public static void UnregisterASCOM(Type t)
		{
			RegUnregASCOM(false);
		}
		#endregion

		/// <summary>
		/// Returns the profile from persistent storage.
		/// </summary>
		internal void ReadProfile()
		{
			using (ASCOM.Utilities.Profile driverProfile = new ASCOM.Utilities.Profile())
			{
				driverProfile.DeviceType = "Dome";
			}
		}

		/// <summary>
		/// Saves the profile to persistent storage.
		/// </summary>
		internal void WriteProfile()
		{
			using (ASCOM.Utilities.Profile driverProfile = new ASCOM.Utilities.Profile())
			{
				driverProfile.DeviceType = "Dome";
				// nothing required
			}
		}

		/// <summary>
		/// Converts degrees to controller position counts in ATCL hex, using the controller's
		/// counts per revolution, which is queried on every call.
		/// </summary>
		private string targetString(double azimuth)
		{
			int azCPR = socketClient.QueryStatus_int(EnumDomeStatusID_int.AzimuthCPR);
			// Math.Round rounds halves to even. With 1000 counts per revolution, 90.0 degrees
			// gives 250, 0.18 degrees gives 0.5 and rounds to 0, and 0.54 gives 1.5 and rounds to
			// 2.
			int posTarget = (int)Math.Round(azimuth / 360.0 * azCPR);
			// A full turn wraps to zero: 360.0 gives 1000, and 359.9 also rounds to 1000, so both
			// are sent as 0.
			if (posTarget >= azCPR)
				posTarget = 0;
			return SocketUtil.ConvertNumToATCL_Hex(posTarget);
		}
	}
}
