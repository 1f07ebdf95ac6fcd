using DmcLib.Threading;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;
using DriveWorksEZ.Core;
using DriveWorksEZ.Properties;
using DriveWorksEZ.Utilities;
using DriveWorksEZ.Utilities.Networking;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace DriveWorksEZ.Popups
{
    /// <summary>
    /// How the program reaches the drive: drive series and platform, connection method, COM port and baud rate (USB),
    /// drive and computer addresses (Ethernet), device address and timeout. The values stay between connections.
    /// </summary>
    [Export]
    public class CommunicationSetupViewModel : PopupViewModel, IDataErrorInfo
    {
        private string _DriveSeries;
        private string _Platform;
        private ConnectionMethod _ConnectionMethod = ConnectionMethod.USB;
        private SynchronizedObservableCollection<ConnectionMethodInfo> _ConnectionMethods = new SynchronizedObservableCollection<ConnectionMethodInfo>();
        private string _SelectedComPort;
        private int _BaudRate = 9600;
        private int _DeviceAddress = 1;
        private int _Timeout = 1000;
        private string _DriveIpAddress;
        private string _DeviceAdapterId;

        /// <summary>
        /// A database engine of its own, so that reading a drive series' connection methods leaves the project's alone.
        /// </summary>
        [Import(RequiredCreationPolicy = CreationPolicy.NonShared)]
        private IDatabaseEngine DatabaseEngine { get; set; }

        public List<string> DriveSeriesList { get; private set; }

        public string[] ComPorts { get; private set; }

        public int[] BaudRates { get; } = { 9600, 19200, 38400, 57600, 115200 };

        public List<NetworkAdapterInfo> Adapters { get; private set; }

        /// <summary>
        /// The drive model; while a project is open it is the project's. Choosing another drops the platform (its
        /// latest then applies) and reads its connection methods.
        /// </summary>
        public string DriveSeries
        {
            get { return _DriveSeries; }
            set
            {
                if (SetProperty(ref _DriveSeries, value))
                {
                    Platform = null;
                    LoadConnectionMethods();
                }
            }
        }

        public string Platform
        {
            get { return _Platform; }
            set { SetProperty(ref _Platform, value); }
        }

        public ConnectionMethod ConnectionMethod
        {
            get { return _ConnectionMethod; }
            set
            {
                SetProperty(ref _ConnectionMethod, value);
                // The drive IP address is checked only for Ethernet.
                FirePropertyChanged(nameof(DriveIpAddress));
            }
        }

        /// <summary>
        /// The connection methods of the drive series.
        /// </summary>
        public SynchronizedObservableCollection<ConnectionMethodInfo> ConnectionMethods
        {
            get { return _ConnectionMethods; }
            set { SetProperty(ref _ConnectionMethods, value); }
        }

        public string SelectedComPort
        {
            get { return _SelectedComPort; }
            set { SetProperty(ref _SelectedComPort, value); }
        }

        public int BaudRate
        {
            get { return _BaudRate; }
            set { SetProperty(ref _BaudRate, value); }
        }

        public int DeviceAddress
        {
            get { return _DeviceAddress; }
            set { SetProperty(ref _DeviceAddress, value); }
        }

        /// <summary>
        /// Milliseconds.
        /// </summary>
        public int Timeout
        {
            get { return _Timeout; }
            set { SetProperty(ref _Timeout, value); }
        }

        public string DriveIpAddress
        {
            get { return _DriveIpAddress; }
            set { SetProperty(ref _DriveIpAddress, value); }
        }

        /// <summary>
        /// The ID of this computer's network adapter the drive is reached through.
        /// </summary>
        public string DeviceAdapterId
        {
            get { return _DeviceAdapterId; }
            set { SetProperty(ref _DeviceAdapterId, value); }
        }

        public string Error => null;

        /// <summary>
        /// The error of the drive IP address (for Ethernet) or of the timeout; null when the value is right.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                if (propertyName == nameof(DriveIpAddress) && ConnectionMethod == ConnectionMethod.Ethernet && !IsIPv4Address(DriveIpAddress))
                {
                    return CultureManager.GetLocalizedString("CommunicationSetup_InvalidDriveIp");
                }
                if (propertyName == nameof(Timeout) && Timeout <= 0)
                {
                    return CultureManager.GetLocalizedString("CommunicationSetup_InvalidFormat");
                }
                return null;
            }
        }

        /// <summary>
        /// Lists the drive series, COM ports and network adapters, takes the open project's drive series (else the last
        /// new project's) and reads its connection methods; the other choices are kept.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            DriveSeriesList = DatabaseEngine.GetAvailableDatabases(Directories.GetAppDriveModelsDirectoryPath()).ToList();
            ComPorts = SerialPort.GetPortNames();
            Adapters = NetworkAdapterInfo.GetAdapters();
            FirePropertyChanged(nameof(DriveSeriesList));
            FirePropertyChanged(nameof(ComPorts));
            FirePropertyChanged(nameof(Adapters));

            _DriveSeries = _DriveSeries ?? DriveSeriesList.FirstOrDefault(d => d == Settings.Default.DriveModel) ?? DriveSeriesList.FirstOrDefault();
            SelectedComPort = SelectedComPort ?? ComPorts.FirstOrDefault();
            DeviceAdapterId = DeviceAdapterId ?? Adapters.FirstOrDefault()?.Id;
            LoadConnectionMethods();
        }

        /// <summary>
        /// Reads the connection methods of the drive series (the open project's, when one is open) and keeps the
        /// chosen method if the series has it, else takes its first.
        /// </summary>
        public void LoadConnectionMethods()
        {
            if (Session.IsProjectOpen)
            {
                _DriveSeries = Session.ProjectInfo.DriveModel;
                Platform = Session.ProjectInfo.SelectedPlatform;
            }
            FirePropertyChanged(nameof(DriveSeries));

            var methods = DatabaseEngine.Initialize(Directories.GetAppDriveModelsDirectoryPath(), DriveSeries, Platform)
                ? DatabaseEngine.GetDriveModelInfo().ConnectionMethods
                : new List<ConnectionMethodInfo>();
            var connectionMethods = new SynchronizedObservableCollection<ConnectionMethodInfo>();
            connectionMethods.AddRange(methods);
            ConnectionMethods = connectionMethods;
            if (methods.Any() && methods.All(m => m.ConnectionMethod != ConnectionMethod))
            {
                ConnectionMethod = methods[0].ConnectionMethod;
            }
        }

        private static bool IsIPv4Address(string text)
        {
            return IPAddress.TryParse(text, out var address) && address.AddressFamily == AddressFamily.InterNetwork && text.Split('.').Length == 4;
        }
    }
}
