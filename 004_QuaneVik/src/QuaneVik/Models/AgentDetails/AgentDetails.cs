/*
 * Holds a remote agent's identity, platform, capability and hardware details as bindable
 * properties for the UI, filled from two separate sources. HandleAgentConnectionUp copies fields
 * from a connection JSON object, parses the feature list, derives the platform flags and display
 * name, and then raises AgentDetailsUpdated. Device details arrive later: the constructor
 * registers the object with the protocol handler for FWD_DEVICE_DETAILS, and HandleProtocol passes
 * that payload to UpdateDeviceDetails, which parses it and sets IsDetailsUpdated. Some setters
 * derive combined values (IpAddressAndLocation, Model) from paired fields, so the order in which
 * each pair is set shapes the result. The constructor and each handler method catch exceptions and
 * pass them to the crash handler instead of throwing.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.JsonUtils;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using CSharpUtils.Logger;
using System;

using Newtonsoft.Json.Linq;
using QuaneVik.Resources;
using System.Net;
using System.Collections.Generic;
using QuaneVik.ViewModels;

namespace QuaneVik.Models.AgentDetails
{
	/// <summary>
	/// Only properties with a backing field raise change notifications. Auto-properties such as
	/// OsVersion, SerialNumber or AgentType raise none, so a binding to them shows only what was
	/// present when it was first read.
	/// </summary>
	public class AgentDetails : ViewModelBase, IProtocolConsumer
	{
		#region Notification Events

		/// <summary>
		/// Raised only at the end of HandleAgentConnectionUp. UpdateDeviceDetails does not raise
		/// it, so code waiting on device data has to check IsDetailsUpdated or the notifying
		/// properties.
		/// </summary>
		public event Action AgentDetailsUpdated;

		#endregion

		#region Variables

		/// <summary>
		/// Starts as WaitingForConfirmation and changes only through UpdateSharingStatus, without a
		/// change notification.
		/// </summary>
		public SharingStatus SharingStatus { get; private set; }

		private IProtocolHandler ProtocolHandler { get; }

		/// <summary>
		/// Stays false until a device-details payload is processed to its last step. Nothing in
		/// this class resets it afterwards.
		/// </summary>
		public bool IsDetailsUpdated { get; set; }

		private bool _IsAgentUp;
		public bool IsAgentUp
		{
			get
			{
				return _IsAgentUp;
			}
			set
			{
				// Notifies only on a real change, so setting the same value again raises nothing.
				if(_IsAgentUp != value)
				{
					_IsAgentUp = value;
					OnPropertyChanged("IsAgentUp");
				}
			}
		}

		private string _DisplayName;
		public string DisplayName
		{
			get
			{
				return _DisplayName;
			}
			set
			{
				if (_DisplayName != value)
				{
					_DisplayName = value;
					OnPropertyChanged("DisplayName");
				}
			}
		}

		private string _AgentName;
		public string AgentName
		{
			get
			{
				return _AgentName;
			}
			set
			{
				if (_AgentName != value)
				{
					_AgentName = value;
					OnPropertyChanged("AgentName");
				}
			}
		}

		private string _AgentEmail;
		public string AgentEmail
		{
			get
			{
				return _AgentEmail;
			}
			set
			{
				if (_AgentEmail != value)
				{
					_AgentEmail = value;
					OnPropertyChanged("AgentEmail");
				}
			}
		}

		private string _AgentLocation;
		public string AgentLocation
		{
			get
			{
				return _AgentLocation;
			}
			set
			{
				if (_AgentLocation != value)
				{
					_AgentLocation = value;
					IpAddressAndLocation = _AgentIP + " - " + _AgentLocation;
					OnPropertyChanged("AgentLocation");
				}
			}
		}

		private string _AgentIP;

		public string AgentIP
		{
			get
			{
				return _AgentIP;
			}
			set
			{
				if (_AgentIP != value)
				{
					_AgentIP = value;
									
					if (AgentLocation?.Length > 0)
					{
						IpAddressAndLocation = _AgentIP + " - " + _AgentLocation;
					}
					else
					{
						IpAddressAndLocation = _AgentIP;
					}

					OnPropertyChanged("AgentIP");
				}					
			}
		}

		private string _IpAddressAndLocation;
		public string IpAddressAndLocation
		{
			get
			{
				return _IpAddressAndLocation;
			}
			set
			{
				if (_IpAddressAndLocation != value)
				{
					_IpAddressAndLocation = value;
					OnPropertyChanged("IpAddressAndLocation");
				}
			}
		}

		public string AgentDeviceName { get; set; }
		public string AgentType { get; set; }
		/// <summary>
		/// Passed as the fallback when c_tech is read, so an agent that sends no technology is
		/// classed as Windows.
		/// </summary>
		public string AgentTechnology { get; set; } = "ACTIVEX"; // Default agent technology is Activex
		public string AgentClientID { get; set; }
		public string AgentOS { get; set; }
		public string AgentOSVersion { get; set; }
		public string AgentModule { get; set; }
		/// <summary>
		/// Decides whether DisplayName comes from the device name (true) or the agent name (false).
		/// </summary>
		private bool IsSessionURS { get; set; }
		public string AgentOSArchitecture { get; set; }
		public bool IsDebian { get; set; }

		private string _OsName;
		public string OsName
		{
			get
			{
				return _OsName;
			}
			set
			{
				if(_OsName != value)
				{
					_OsName = value;
					OnPropertyChanged("OsName");
				}
			}
		}

		public string OsVersion { get; set; }
		public string SerialNumber { get; set; }
		public string ServicePack { get; set; }

		public string OsFullName { get; set; }
		public string ComputerFullName { get; set; }

		private string _ComputerName;
		public string ComputerName
		{
			get
			{
				return _ComputerName;
			}
			set
			{
				if (_ComputerName != value)
				{
					_ComputerName = value;
					OnPropertyChanged("ComputerName");
				}
			}
		}

		/// <summary>
		/// Starts as "-" so a placeholder shows until a manufacturer or product name arrives. If
		/// both stay empty, Model keeps its previous value.
		/// </summary>
		private string _Model = "-";
		public string Model
		{
			get
			{
				return _Model;
			}
			set
			{
				if (_Model != value)
				{
					_Model = value;
					OnPropertyChanged("Model");
				}
			}
		}

		private string _ManufacturerName;
		public string ManufacturerName
		{
			get
			{
				return _ManufacturerName;
			}
			set
			{
				if (_ManufacturerName != value)
				{
					_ManufacturerName = value;

					// The product name leads when present. For example, with product "X1" already
					// set, manufacturer "Acme" gives "X1, Acme"; with no product, it gives "Acme".
					if (_ManufacturerProductName?.Length > 0)
					{
						Model = _ManufacturerProductName + ", " + _ManufacturerName;
					}
					else if (_ManufacturerName?.Length > 0)
					{
						Model = _ManufacturerName;
					}

					OnPropertyChanged("ManufacturerName");
				}
			}
		}

		private string _ManufacturerProductName;
		public string ManufacturerProductName
		{
			get
			{
				return _ManufacturerProductName;
			}
			set
			{
				if (_ManufacturerProductName != value)
				{
					_ManufacturerProductName = value;

					// Mirrors the manufacturer setter and yields the same "product, manufacturer"
					// form whichever of the two is set last.
					if (_ManufacturerName?.Length > 0)
					{
						Model = _ManufacturerProductName + ", " + _ManufacturerName;
					}
					else if (_ManufacturerProductName?.Length > 0)
					{
						Model = _ManufacturerProductName;
					}

					OnPropertyChanged("ManufacturerProductName");
				}
			}
		}

		private string _DomainName;
		public string DomainName
		{
			get
			{
				return _DomainName;
			}
			set
			{
				if (_DomainName != value)
				{
					_DomainName = value;
					OnPropertyChanged("DomainName");
				}
			}
		}	
    
		public string DomainControllerName { get; set; }

		private string _Processor;
		public string Processor
		{
			get
			{
				return _Processor;
			}
			set
			{
				if (_Processor != value)
				{
					_Processor = value;
					OnPropertyChanged("Processor");
				}
			}
		}

		private string _LastBootTime;
		public string LastBootTime
		{
			get
			{
				return _LastBootTime;
			}
			set
			{
				if (_LastBootTime != value)
				{
					_LastBootTime = value;
					OnPropertyChanged("LastBootTime");
				}
			}
		}

		private string _MacAddress;
		public string MacAddress
		{
			get
			{
				return _MacAddress;
			}
			set
			{
				if (_MacAddress != value)
				{
					_MacAddress = value;
					OnPropertyChanged("MacAddress");
				}
			}
		}

		private string _IpAddress;
		public string IpAddress
		{
			get
			{
				return _IpAddress;
			}
			set
			{
				if (_IpAddress != value)
				{
					_IpAddress = value;
					OnPropertyChanged("IpAddress");
				}
			}
		}
		public string SubnetMask { get; set; }
		public string DefaultGateway { get; set; }
		public string DhcpServer { get; set; }
		public bool IsDesktop { get; set; }

		private bool _IsWindowsAgent;
		public bool IsWindowsAgent
		{
			get
			{
				return (_IsWindowsAgent);
			}
			set
			{
				if (_IsWindowsAgent != value)
				{
					_IsWindowsAgent = value;
					OnPropertyChanged("IsWindowsAgent");
				}
			}
		}

		private bool _IsMacAgent;
		public bool IsMacAgent
		{
			get
			{
				return (_IsMacAgent);
			}
			set
			{
				if (_IsMacAgent != value)
				{
					_IsMacAgent = value;
					OnPropertyChanged("IsMacAgent");
				}
			}
		}

		private bool _IsLinuxAgent;
		public bool IsLinuxAgent
		{
			get
			{
				return (_IsLinuxAgent);
			}
			set
			{
				if (_IsLinuxAgent != value)
				{
					_IsLinuxAgent = value;
					OnPropertyChanged("IsLinuxAgent");
				}
			}
		}
		/// <summary>
		/// These flags are only ever set to true. A later feature list that omits a feature does
		/// not clear its flag.
		/// </summary>
		public bool isNewKeyboardProtocolSupported { get; private set; }
		public bool isRemoteAudioSupported { get; private set; }
		public bool isMonitorPopoutSupported { get; private set; }
		public bool isViewerCredentialsForRunAsServiceSupported { get; private set; }
		public bool isOnDemandSessionRecordingSupported { get; private set; }
		public bool isVirtualMonitorSupported { get; private set; }
		/// <summary>
		/// Maps script name to file extension. It is created empty in the constructor and refilled
		/// only when a script_executor_v1 entry carries supported_scripts.
		/// </summary>
		public Dictionary<string, string> SupportedScripts { get; private set; }
		/// <summary>
		/// Stays null until a QuickLaunch feature arrives, so readers must handle null.
		/// </summary>
		public List<string> LinuxSupportedQuickLaunchFeatures { get; private set; }
		public bool IsWayland { get; private set; }
		
		/// <summary>
		/// This property will hold true for Chromebook, Android and iPad Agents
		/// </summary>
		public bool IsMobileAgent { get; private set; }
		#endregion

		/// <summary>
		/// Windows is the default platform until HandleAgentConnectionUp reads c_tech.
		/// RegisterHandlers runs last because it calls through ProtocolHandler, which must be
		/// assigned first. A registration failure is caught inside RegisterHandlers and leaves the
		/// object unregistered.
		/// </summary>
		public AgentDetails(IProtocolHandler ProtocolHandler, bool IsSessionURS)
		{
			try
			{
				IsDetailsUpdated = false;
				IsWindowsAgent = true;
				IsLinuxAgent = false;
				IsMacAgent = false;
				this.IsSessionURS = IsSessionURS;
				SharingStatus= SharingStatus.WaitingForConfirmation;
				IsAgentUp = false;				
				
				SupportedScripts = new Dictionary<string, string>();

				this.ProtocolHandler = ProtocolHandler;

				RegisterHandlers();
			}
			catch (Exception e)
			{
				CrashHandlerUtil.Instance?.HandleCrash(e);
			}
		}

		public void HandleAgentConnectionUp(JObject AgentDetailsJson)
		{
			try
			{
				// Set before any parsing, so if a later read throws, the agent still shows as up
				// while the remaining fields keep their old values.
				IsAgentUp = true;

				// Each read passes the property's current value as the default argument.
				AgentDeviceName			= JsonUtils.ReadJsonStringValue(AgentDetailsJson, "c_devicename", AgentDeviceName);
				AgentIP					= JsonUtils.ReadJsonStringValue(AgentDetailsJson, "c_ip", AgentIP);
				AgentClientID			= JsonUtils.ReadJsonStringValue(AgentDetailsJson, "c_id", AgentClientID);
				AgentOS					= JsonUtils.ReadJsonStringValue(AgentDetailsJson, "c_os_type", AgentOS);
				AgentOSVersion			= JsonUtils.ReadJsonStringValue(AgentDetailsJson, "CP_OS_VERSION", AgentOSVersion);
				AgentModule				= JsonUtils.ReadJsonStringValue(AgentDetailsJson, "c_module", AgentModule);
				AgentOSArchitecture		= JsonUtils.ReadJsonStringValue(AgentDetailsJson, "CP_ARCH", AgentOSArchitecture);
				AgentName				= WebUtility.UrlDecode(JsonUtils.ReadJsonStringValue(AgentDetailsJson, "c_name", AgentName));
				AgentEmail				= WebUtility.UrlDecode(JsonUtils.ReadJsonStringValue(AgentDetailsJson, "c_email", AgentEmail));
				// The default is empty, so when the key is missing, ParseCPFeatures logs an error
				// instead of parsing anything.
				string CPFeatures		= JsonUtils.ReadJsonStringValue(AgentDetailsJson, "CP_FEATURES_SUPPORTED", string.Empty);
				ParseCPFeatures(CPFeatures);
				AgentTechnology			= JsonUtils.ReadJsonStringValue(AgentDetailsJson, "c_tech", AgentTechnology);
				// Exact, case-sensitive matches. A technology outside this list leaves all three
				// platform flags false, and IsMobileAgent is checked independently.
				IsLinuxAgent			= AgentTechnology.Equals("GO_LANG");
				IsMacAgent				= AgentTechnology.Equals("OBJECTIVEC");
				IsWindowsAgent			= AgentTechnology.Equals("ACTIVEX");
				IsMobileAgent			= AgentTechnology.Equals("CHROMEBOOK") || 
										  AgentTechnology.Equals("JAVA") ||
										  AgentTechnology.Equals("IPAD");
				// Technology plus version, for example "GO_LANG" and "2.1" give "GO_LANG 2.1".
				// Trim drops the trailing space when the version is missing, giving "GO_LANG".
				AgentType				= (AgentTechnology + " " + JsonUtils.ReadJsonStringValue(AgentDetailsJson, "c_version", string.Empty)).Trim();
				IsDebian				= JsonUtils.ReadJsonBoolValue(AgentDetailsJson, "CP_ISDEBIAN", IsDebian);
				IsWayland				= JsonUtils.ReadJsonBoolValue(AgentDetailsJson, "CP_ISWAYLAND", IsWayland);
				// The property assignments above ran first, so DisplayName sees this message's
				// values.
				if (IsSessionURS)
				{
					DisplayName = AgentDeviceName;
				}
				else
				{
					DisplayName = AgentName;
				}

				AgentDetailsUpdated?.Invoke();

			}
			catch (Exception e)
			{
				CrashHandlerUtil.Instance?.HandleCrash(e);
			}
		}
	
		private void ParseCPFeatures(string CPFeatures)
		{
			try
			{
				if (!string.IsNullOrEmpty(CPFeatures))
				{
					// JArray.Parse throws on text that is not an array. An exception partway
					// through the loop keeps the flags set by earlier entries and skips all later
					// ones.
					foreach(var feature in JArray.Parse(CPFeatures))
					{
						// An entry without a name gives null here and falls to the default branch.
						var featureName = feature["name"]?.ToString();
						switch (featureName)
						{
							case "new_keyboard":
								isNewKeyboardProtocolSupported = true;
							break;

							case "remote_audio":
								isRemoteAudioSupported = true;
							break;

							case "script_executor_v1":
								// Clear makes the new list replace the old one rather than merge
								// with it. Add throws on a duplicate script name, which ends the
								// whole feature loop through the catch below.
								if (feature.GetType().Equals(typeof(JObject)) && ((JObject)feature).ContainsKey("supported_scripts"))
								{
									SupportedScripts.Clear();
									foreach (var script in (JArray)feature["supported_scripts"])
									{
										SupportedScripts.Add(script["script_name"].ToString(), script["script_extension"].ToString());
									}
								}							
							break;

							case "monitor_popout":
								isMonitorPopoutSupported = true;
							break;

							case "run_as_service":
								// Only the presence of the key is checked, so even a false value
								// enables the flag.
								if(feature["viewer_credentials_supported"] != null)
								{
									isViewerCredentialsForRunAsServiceSupported = true;
								}							
							break;

							case "on_demand_session_recording":
								isOnDemandSessionRecordingSupported = true;
							break;

							case "QuickLaunch":
								// Replaced with a new list each time. If subFeatures is missing,
								// the cast yields null and the foreach throws, which ends the
								// loop.
								LinuxSupportedQuickLaunchFeatures = new List<string>();
								foreach (var subFeature in (JArray)feature["subFeatures"])
								{
									LinuxSupportedQuickLaunchFeatures.Add(subFeature.ToString());
								}
							break;

							case "virtual_monitor":
								isVirtualMonitorSupported = true;
							break;

							default:
								Logger.Instance?.Debug($"Unhandled CPFeature received {feature}");
							break;
						}
					}
				}
				else
				{
					Logger.Instance?.Error("CPFeatures string is empty");
				}
			}
			catch (Exception e)
			{
				// Logs the raw feature text so the input that failed can be inspected.
				Logger.Instance?.Debug(CPFeatures ?? "");
				CrashHandlerUtil.Instance?.HandleCrash(e);
			}
		}

		private void UpdateDeviceDetails(string DeviceDetails)
		{
			try
			{
				// JObject.Parse throws on a payload that is not a JSON object. The catch then
				// leaves IsDetailsUpdated unchanged.
				JObject DeviceDetailsJson = JObject.Parse(DeviceDetails);

				OsName				= JsonUtils.ReadJsonStringValue(DeviceDetailsJson, "os_name", OsName);
				// Read after os_name, so when os_fullname is present its value overwrites os_name.
				OsName				= JsonUtils.ReadJsonStringValue(DeviceDetailsJson, "os_fullname", OsName);
				OsVersion			= JsonUtils.ReadJsonStringValue(DeviceDetailsJson, "os_version", OsVersion);
				SerialNumber		= JsonUtils.ReadJsonStringValue(DeviceDetailsJson, "serial_number", SerialNumber);
				ServicePack			= JsonUtils.ReadJsonStringValue(DeviceDetailsJson, "service_pack", ServicePack);
				DomainName			= JsonUtils.ReadJsonStringValue(DeviceDetailsJson, "domain_name", DomainName);
				DomainControllerName= JsonUtils.ReadJsonStringValue(DeviceDetailsJson, "domain_controller_name", DomainControllerName);
				Processor			= JsonUtils.ReadJsonStringValue(DeviceDetailsJson, "processor", Processor);
				MacAddress			= JsonUtils.ReadJsonStringValue(DeviceDetailsJson, "mac_address", MacAddress);
				IpAddress			= JsonUtils.ReadJsonStringValue(DeviceDetailsJson, "ip_address", IpAddress);
				SubnetMask			= JsonUtils.ReadJsonStringValue(DeviceDetailsJson, "subnet_mask", SubnetMask);
				DefaultGateway		= JsonUtils.ReadJsonStringValue(DeviceDetailsJson, "default_gateway", DefaultGateway);
				DhcpServer			= JsonUtils.ReadJsonStringValue(DeviceDetailsJson, "dhcp_server", DhcpServer);

				// system_details is optional. The manufacturer is set before the product name, so
				// "Acme" then "X1" leaves Model as "X1, Acme".
				JObject SystemDetails = JsonUtils.ReadJsonObjectValue(DeviceDetailsJson, "system_details", null);
				if (SystemDetails != null)
				{
					ComputerFullName		= JsonUtils.ReadJsonStringValue(SystemDetails, "computer_fullname", ComputerFullName);
					ComputerName			= JsonUtils.ReadJsonStringValue(SystemDetails, "computer_name", ComputerName);
					ManufacturerName		= JsonUtils.ReadJsonStringValue(SystemDetails, "manufacturer_name", ManufacturerName);
					ManufacturerProductName	= JsonUtils.ReadJsonStringValue(SystemDetails, "manufacturer_product_name", ManufacturerProductName);
				}

				// The value is treated as milliseconds since boot and subtracted from the local
				// time now. For example, 3600000 at 10:00 gives 09:00, formatted in 12-hour time
				// with AM/PM under the current culture. long.Parse throws on non-numeric text,
				// which skips IsDesktop and IsDetailsUpdated.
				string LastBootTimeInMs = JsonUtils.ReadJsonStringValue(DeviceDetailsJson, "last_boot_time", string.Empty);
				if (!string.IsNullOrEmpty(LastBootTimeInMs))
				{
					long TimeInMs	= long.Parse(LastBootTimeInMs);
					DateTime ltime	= DateTime.Now;
					ltime			= ltime.AddMilliseconds(-TimeInMs);

					LastBootTime = ltime.ToString("dd MMM yyyy hh:mm tt");
				}	

				IsDesktop		= JsonUtils.ReadJsonBoolValue(DeviceDetailsJson, "is_desktop", IsDesktop);
				// Set only after every earlier step succeeded.
				IsDetailsUpdated = true;
				Logger.Instance?.Info("Successfully parsed Device Details JSON ");

			}
			catch (Exception e)
			{
				CrashHandlerUtil.Instance?.HandleCrash(e);
			}
		}

		#region Implement IProtocolConsumer

		private void RegisterHandlers()
		{
			try
			{
				// FWD_DEVICE_DETAILS is the only protocol registered, so HandleProtocol's else
				// branch only logs.
				ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_DEVICE_DETAILS, this);
			}
			catch (Exception ex)
			{
				Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message);
				CrashHandlerUtil.Instance?.HandleCrash(ex);
			}
		}

		public void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
		{
			try
			{

				// A prefix match. The payload handed on is the remaining text, not Protocol
				// itself.
				if (Protocol.StartsWith(ProtocolDefinitions.FWD_DEVICE_DETAILS))
				{
					UpdateDeviceDetails(RemainingProtocolToBeProcessed);
				}

				else
				{
					Logger.Instance?.Info("Unhandled protocol: \n" + Protocol + "\n");
				}
			}
			catch (Exception e)
			{
				CrashHandlerUtil.Instance?.HandleCrash(e);
			}
		}

		#endregion
	
		public void UpdateSharingStatus(int Status)
		{
			try
			{
				// Casting an int to an enum never throws, so values outside the enum's defined
				// members are stored as they are.
				SharingStatus = (SharingStatus)Status;
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(ex);
			}
		}

	}
}
