/*
 * Starts the driver: it logs into the Web Api, stores the current instance, the API app and three
 * event types on MessagePump, loads the native library, then sends configuration commands in a
 * fixed order before starting the message pump. Each step must succeed before the next runs, and
 * any failure logs and returns false. The pump starts only after the channel command succeeds. The
 * logged-in WebClient is handed to MessagePump.Start. WaitOnAllStateMachines is the shutdown
 * counterpart.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using Dorvevia.ScpdNet.Wrapper;
using Serilog;

namespace Lanmerel.Keep.Dorvevia
{
	/// <summary>
	/// The class responsible for initializing the Dorvevia Driver
	/// </summary>
	public static class EntryPoint
	{
		/// <summary>
		/// The client that is used to communicate with the Web Api
		/// </summary>
		public static Client WebClient { get; set; }

		/// <summary>
		/// The entry method which sets across the configurations of the Dorvevia library and initializes the MessagePump
		/// </summary>
		public static async Task<bool> StartListening(CancellationToken token) 
		{
			Log.Information("Dorvevia Driver Initialized");
			WebClient = new Client(LocalConfig.InstanceUrl, null, $"DorveviaService/{Assembly.GetExecutingAssembly().GetName().Version}");
			// Up to five attempts, but only an exception leads to another one; a login that
			// returns a failure result ends the method at once with false.
			for (var loginAttempts = 0; loginAttempts < 5; loginAttempts++)
			{
				try
				{
					var login = await WebClient.LoginAsync(LocalConfig.InstanceName, LocalConfig.Username, LocalConfig.Password);
					if (login.Item1)
					{
						Log.Information("Dorvevia Service Successfully Connected to Web Api");
						MessagePump.Root = await WebClient.GetCurrentInstanceAsync();
						MessagePump.ApiApp = await WebClient.GetAppByApiKeyAsync(MessagePump.Root, "KeepApi");
						var events = await WebClient.GetEventTypesAsync(MessagePump.ApiApp);
						// SingleOrDefault leaves an event null when no type has that name, and
						// throws if two share it; that throw is caught below and counts as a
						// failed attempt, so login runs again.
						MessagePump.ObjectModifiedEvent = events.SingleOrDefault(x => x.CommonName == "Object Modified");
						MessagePump.MassCardUpdateEvent = events.SingleOrDefault(x => x.CommonName == "Mass Card Update Complete");
						MessagePump.BatchPersonAddCompleteEvent = events.SingleOrDefault(x => x.CommonName == "Batch Person Add Complete");
						break;
					}
					Log.Error("Cannot connect to Web Api, {error} {message}", login.Item2, login.Item3);
					return false;

				}
				catch (Exception e)
				{
					Log.Error(e, "Cannot connect to Web Api");
					// The fifth failure (index 4) gives up; earlier failures go straight to the
					// next pass with no delay.
					if (loginAttempts == 4)
						return false;
				}
			}

			bool Is64 = false;
			// The library must be loaded before any SCPDLL call; a zero handle means loading
			// failed.
			var scpdModule = SCPConfig.LoadLibrary("Scpd_Net.dll");
			if (scpdModule == IntPtr.Zero)
			{
				Log.Fatal("Unable to load Dorvevia Library\nExiting application");
				return false;
			}

			int dllVersion = SCPDLL.scpGetDllVersion();
			string version = $"{dllVersion >> 24 & 255}.{dllVersion >> 16 & 255}.{dllVersion >> 8 & 255}.{dllVersion & 255}";
			Log.Information("Dorvevia DLL version is {dllVersion}, {version}, x64:{Is64}", dllVersion, version, Is64);

			// Ports and controllers both take ControllersMaximumNumber, or 1024 when it is unset;
			// time zones and holidays are set to zero.
			var sys = new CC_SYS { nPorts = (short)(LocalConfig.ControllersMaximumNumber ?? 1024), nScps = (short)(LocalConfig.ControllersMaximumNumber ?? 1024), nTimezones = 0, nHolidays = 0, bDirectMode = 1 };

			var config = new SCPConfig();
			// The later IP client, ID assignment and channel commands are sent only if this system
			// command and each earlier one returned true.
			if (config.scpCfgCmndEx(11, sys))
			{
				Log.Information("Dorvevia System successfully configured 011 {MaxPorts} {Controllers} {TimeZones} {Holidays} {bDirectMode}", sys.nPorts, sys.nScps, sys.nTimezones, sys.nHolidays, sys.bDirectMode);
				var ipClientDefaults = new CC_IP_CLIENT_DEFAULTS
				{
					e_max = 3,
					poll_delay = 5000,
					offline_time = -20536
				};
				if (!config.scpCfgCmndEx(18, ipClientDefaults))
				{
					Log.Fatal("Unsuccessful in setting the default IP Client parameters {ipClientDefault}", ipClientDefaults.ToJson());
					return false;
				}
				Log.Information("Dorvevia System successfully configured IP Client Defaults 018 {ipClientDefault}", ipClientDefaults.ToJson());

				var ipClientIdAssignment = new CC_IP_CLIENT_ID_ASSIGN
				{
					assignmentFlags = 6,
					lowScpID = 1,
					highScpID = 16383,
				};
				if (!config.scpCfgCmndEx(19, ipClientIdAssignment))
				{
					Log.Fatal("Unsuccessful in setting the IP Client ID assignment parameters {ipClientIdAssignment}", ipClientIdAssignment.ToJson());
					return false;
				}
				Log.Information("Dorvevia System successfully configured IP Client ID assignment 019 {ipClientIdAssignment}", ipClientIdAssignment.ToJson());

				var channel = new CC_CHANNEL
				{
					nChannelId = 0,
					cType = 7,
					cPort = 3001,
					baud_rate = 0,
					timer1 = 10000,
					timer2 = 20000,
				};
				if (config.scpCfgCmndEx(12, channel))
				{
					Log.Information("Dorvevia Channel successfully created! 012 {@channel}. Starting Dorvevia MessagePump", channel.ToJson());
					// Start receives the token and the logged-in client, so the pump works with
					// the session set up above.
					MessagePump.Start(token, WebClient);
				}
				else
				{
					Log.Fatal("Unable to Create Channel! {@channel}. Message pump did not start", channel.ToJson());
					return false;
				}
			}
			else
			{
				Log.Fatal("Unsuccessful in setting the system parameters {@sys}", sys.ToJson());
				return false;
			}
			return true;
		}

		/// <summary>
		/// Shutdown order matters: the pump's state machines are awaited before the monitor service
		/// is stopped.
		/// </summary>
		public static void WaitOnAllStateMachines()
		{
			MessagePump.WaitOnAllStateMachines();
			Monitor.MonitorService.Instance.Stop();
		}

	}
}
