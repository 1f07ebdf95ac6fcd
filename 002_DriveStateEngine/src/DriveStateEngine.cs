/*
 * Tracks the connection to one drive and moves it between the Uninitialized, Offline, Idle and
 * MonitoringDrive states. Initialize starts a background thread that polls every 100 ms, and
 * Deinitialize stops it. Connect and VerifyConnection open the link through CommunicationEngine,
 * check the product code, platform and enable register, and then call SetMonitoringMode, which
 * compares the drive's stored checksum, user id and public flag with the compiled project.
 * SaveCompilationData stores the compiled connectors, checksum and CONMON mapping. Download writes
 * them in a fixed order ending with an enter command, and the polling loop reads them back as live
 * percentages. StatusRegisters, looked up by fixed key names, supplies the register numbers for
 * the status reads and writes, and two in-progress flags drive SuppressNotifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DmcLib.Events;
using DmcLib.Logging;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.CustomExceptions;
using DriveWorksEZ.Base.Serialize;
using DriveWorksEZ.Enums;
using Enums = DriveWorksEZ.Base.Enums;

namespace DriveState.Engine
{
    using DriveState = DriveWorksEZ.Base.DriveState;

    public class DriveStateEngine : IDriveStateEngine
    {
        /// <summary>
        /// Byte length that SetCompiledCheckSum enforces on the compiled checksum; the code also
        /// uses it as the 16-bit shift when two register words are joined into one monitor value.
        /// </summary>
        private const int CHECK_SUM_BYTES = 16;
        /// <summary>
        /// Poll period of RunStateMachine in milliseconds; the download progress code also uses
        /// this 100 as the total that related and connection parameters share.
        /// </summary>
        private const int STATE_MACHINE_INTERVAL = 100;

        /// <summary>
        /// Backing field for MonitoringModeEnabled; writes go through the property so that
        /// MonitoringModeEnabledChanged fires.
        /// </summary>
        private bool _MonitoringModeEnabled;

        /// <summary>
        /// Stays -1 until VerifyConnection fills it from GetNoOfSupportedConnections, and
        /// GetMaxSupportedConnections returns it unchanged.
        /// </summary>
        private int NoOfSupportedConnections { get; set; } = -1;
        /// <summary>
        /// Set true by a successful VerifyConnection with a project and false after a successful
        /// download, so DownloadInternal checks the checksum and public flag only before the first
        /// download of a connection.
        /// </summary>
        private bool IsFirstDownloadForConnection { get; set; } = true;
        /// <summary>
        /// Maps key names such as SWID, CHKSUM or CONMONn to drive parameters; indexing a missing
        /// key throws KeyNotFoundException, which some methods catch and others let through.
        /// </summary>
        private Dictionary<string, IParameter> StatusRegisters { get; set; } = new Dictionary<string, IParameter>();
        /// <summary>
        /// Compiled connector values written by WriteConnectionParameters; SaveCompilationData and
        /// Deinitialize replace the list, while SetConnectionParameters appends to it.
        /// </summary>
        private List<CompiledConnector> ConnectionParameters { get; set; } = new List<CompiledConnector>();
        /// <summary>
        /// Project parameters that MatchRelatedParameters compares against the drive and that a
        /// download writes or uploads.
        /// </summary>
        private List<IParameter> RelatedParameters { get; set; } = new List<IParameter>();
        /// <summary>
        /// Register ranges built from LiveDataMonitor by SetDriveStateMonitoring and read block by
        /// block in the MonitoringDrive tick.
        /// </summary>
        private List<RegisterGroup> MonitoringRegisterGroups { get; set; } = new List<RegisterGroup>();
        /// <summary>
        /// Links each compiled connection's block link to its CONMONn status register; the key's
        /// LiveData string receives the polled percentage or the xxx.xx% placeholder.
        /// </summary>
        private Dictionary<IBlockLink, IParameter> LiveDataMonitor { get; set; } = new Dictionary<IBlockLink, IParameter>();

        [Import] private IParameterEngine ParameterEngine { get; set; }

        [Import] private ICommunicationEngine CommunicationEngine { get; set; }

        [Import] private IOutputConsole OutputConsole { get; set; }

        /// <summary>
        /// Null when no polling thread runs; Initialize and Deinitialize start and join it under a
        /// lock on stop, so at most one thread exists at a time.
        /// </summary>
        private Thread stateMachineThread;
        /// <summary>
        /// Manual reset, so it stays signalled after Deinitialize until Initialize calls Reset;
        /// while signalled, the loop's WaitOne returns at once instead of after a full interval.
        /// </summary>
        private readonly EventWaitHandle stop = new EventWaitHandle(false, EventResetMode.ManualReset);

        /// <summary>
        /// True while Download runs; during that time the state machine skips connection checks and
        /// live reads in Idle and MonitoringDrive.
        /// </summary>
        private bool _downloadInProgress;
        /// <summary>
        /// True for the whole of WriteEnterCommand, including its sleeps.
        /// </summary>
        private bool _writeEnterCommandInProgress;

        /// <summary>
        /// Current state, written both by the public methods and by the polling thread;
        /// RunStateMachine switches on it on every tick.
        /// </summary>
        private DriveState driveState { get; set; }
        /// <summary>
        /// Last state handled by the polling loop, so the Idle case can tell that it has just left
        /// MonitoringDrive and blank the live values.
        /// </summary>
        private DriveState previousDriveState { get; set; }

        /// <summary>
        /// True while either a download or an enter command is running.
        /// </summary>
        public bool SuppressNotifications => _writeEnterCommandInProgress || _downloadInProgress;

        public event EventHandler<bool> IsConnectedChanged;

        public event EventHandler<NotificationPopupType> NotificationPopupEvent;

        public event EventHandler<NotificationPopupEventArgs> CustomNotificationPopupEvent;

        /// <summary>
        /// Every set raises MonitoringModeEnabledChanged, even when the value does not change.
        /// </summary>
        private bool MonitoringModeEnabled
        {
            get { return _MonitoringModeEnabled; }

            set
            {
                _MonitoringModeEnabled = value;
                EventHelper.FireEvent(this, MonitoringModeEnabledChanged, value);
            }
        }

        public event EventHandler<bool> MonitoringModeEnabledChanged;

        public event EventHandler<double> CpuLoadUpdated;

        public event EventHandler<double> DownloadProgressChanged;

        public event EventHandler<DownloadStage> DownloadDescriptionChanged;

        public event EventHandler ConnectionLostEvent;

        public event EventHandler ConnectionOpenFailedEvent;

        public event EventHandler DifferentProgramDetectedEvent;

        public event EventHandler DifferentProgramDetectedForMonitoringEvent;

        public event EventHandler DifferentRelatedParametersDetectedEvent;

        public event EventHandler DwezIsDisabledEvent;

        /// <summary>
        /// Raised from MonitorConnectionStatus and from a failed monitor block read.
        /// </summary>
        private void NotifyConnectionLost()
        {
            ConnectionLostEvent?.Invoke(this, null);
        }

        /// <summary>
        /// Changes only the state; it does not disconnect, clear live data or stop the polling
        /// thread.
        /// </summary>
        public void SetDriveStateOffline()
        {
            driveState = DriveState.Offline;
        }

        private DriveModel DriveModel { get; set; }

        /// <summary>
        /// Register name supplied by the compilation result; ExportDownloadParameters adds it with
        /// value 0 when it is set.
        /// </summary>
        private string NextAvailableRegister { get; set; }

        /// <summary>
        /// Download parameters imported from a file; ExportDownloadParameters falls back to them
        /// when no compiled data is held.
        /// </summary>
        private DownloadParameters LoadedDownloadParameters { get; set; }

        /// <summary>
        /// Initialize fills it with zeros, and SetCompiledCheckSum or SaveCompilationData replace
        /// it; TruncateChecksum copies its first DriveModel.ChecksumLength bytes.
        /// </summary>
        private byte[] CompiledCheckSum { get; set; }

        /// <summary>
        /// Exported in UTC by GetLastCompileTimeString as the download parameter timestamp.
        /// </summary>
        private DateTime LastCompileTime { get; set; }

        private int SoftwareId { get; set; }

        /// <summary>
        /// Split into the USERID and CUSTNO registers as UserId / 100000 and UserId % 100000.
        /// </summary>
        private uint UserId { get; set; }

        private ushort ScanTime { get; set; }

        private string ProductCode { get; set; }

        /// <summary>
        /// DWEZPLTFRM value read from the drive, or the model's platform after
        /// UpdateDriveStateModel; 0 until either sets it.
        /// </summary>
        private int Platform { get; set; }

        /// <summary>
        /// Null is treated as false when the public bit is compared or written.
        /// </summary>
        private bool? IsPublicProject { get; set; }

        /// <summary>
        /// Resets the compiled data for a new model and starts the polling thread unless one is
        /// already running. The model and status registers must be set before Connect, because
        /// drive accesses look up register numbers in StatusRegisters and DriveModel.
        /// </summary>
        public void Initialize(DriveModel driveModel, Dictionary<string, IParameter> statusRegisters)
        {
            DriveModel = driveModel;
            StatusRegisters = statusRegisters;
            ConnectionParameters = new List<CompiledConnector>();
            RelatedParameters = new List<IParameter>();
            LiveDataMonitor = new Dictionary<IBlockLink, IParameter>();
            CompiledCheckSum = new byte[CHECK_SUM_BYTES];
            ProductCode = null;
            Platform = 0;
            LastCompileTime = DateTime.Now;
            LoadedDownloadParameters = null;

            // The lock stops two Initialize calls, or an Initialize racing a Deinitialize, from
            // starting a second thread.
            lock (stop)
            {
                if (stateMachineThread == null)
                {
                    stop.Reset();
                    stateMachineThread = new Thread(RunStateMachine);
                    stateMachineThread.Start();
                }
            }
        }

        /// <summary>
        /// With completeReset false, as Disconnect uses it, the model and status registers survive
        /// so that a later Connect can reuse them. The checksum, user id, software id and drive
        /// state are not touched in either case.
        /// </summary>
        public void Deinitialize(bool completeReset = true)
        {
            if (completeReset)
            {
                DriveModel = new DriveModel();
                StatusRegisters = new Dictionary<string, IParameter>();
            }
            RelatedParameters = new List<IParameter>();
            ConnectionParameters = new List<CompiledConnector>();
            LiveDataMonitor = new Dictionary<IBlockLink, IParameter>();
            ProductCode = null;
            Platform = 0;
            lock (stop)
            {
                // Signalling before Join makes the loop's WaitOne return true, so the thread exits
                // after its current tick, and Join waits for that tick to finish.
                stop.Set();
                if (stateMachineThread != null)
                {
                    stateMachineThread.Join();
                    stateMachineThread = null;
                }
            }
        }

        public void Notify(NotificationPopupType type)
        {
            NotificationPopupEvent?.Invoke(this, type);
        }

        public void Notify(NotificationPopupEventArgs e)
        {
            CustomNotificationPopupEvent?.Invoke(this, e);
        }

        private void RunStateMachine()
        {
            // WaitOne returns false after each 100 ms timeout, so the body runs about ten times a
            // second until stop is set.
            while (!stop.WaitOne(STATE_MACHINE_INTERVAL))
            {
                // If we are not connected to the drive, stays in an offline IDLE state.
                switch (driveState)
                {

                    case DriveState.Offline:
                        // While the state is Offline and the link reports connected,
                        // IsConnectedChanged fires on every tick until another method changes the
                        // state.
                        if (CommunicationEngine.GetIsConnected())
                        {
                            EventHelper.FireEvent(this, IsConnectedChanged, CommunicationEngine.GetIsConnected());
                        }
                        previousDriveState = DriveState.Offline;
                        break;
                    // If we are connected to the drive, but not monitoring it
                    case DriveState.Idle:
                        // On the first Idle tick after monitoring, the stale percentages are
                        // replaced by the placeholder.
                        if (previousDriveState == DriveState.MonitoringDrive)
                            ClearLiveDataMonitor();

                        // During a download the CPU load and status reads are skipped, so
                        // MonitorConnectionStatus cannot mark the drive offline in the middle of
                        // it.
                        if (!_downloadInProgress)
                        {
                            MonitorConnectionStatus(DriveState.Idle);
                        }
                        previousDriveState = DriveState.Idle;
                        break;

                    // If we are connected to drive and DriveWorksEZ reading register values.
                    case DriveState.MonitoringDrive:

                        // Check if monitoring mode is enabled
                        if (!MonitoringModeEnabled)
                        {
                            driveState = DriveState.Idle; // Disable monitoring mode
                            break;
                        }

                        if (!_downloadInProgress)
                        {
                            // This call may switch the state to Offline and disconnect, which the
                            // following state check catches.
                            MonitorConnectionStatus(DriveState.MonitoringDrive);
                            // If we are still applicable to monitor the drives are the status hasn't changed.
                            if (driveState == DriveState.MonitoringDrive)
                            {
                                // Group results are joined in group order; GetRegisterGroups
                                // returns groups sorted by start register, so the result runs in
                                // ascending register order.
                                var allValues = new int[0];
                                //Iterate through each register group and retrieve monitoring data  
                                foreach (var group in MonitoringRegisterGroups)
                                {
                                    var readData = ReadLiveMonitoringRegisterGroupData(group);

                                    // A failed group read returns zeros and sets the state to
                                    // Offline; the zeros are still appended, but the state check
                                    // in the loop below stops them being shown.
                                    if (readData.Length != 0)
                                        allValues = allValues.Concat(readData).ToArray();
                                }

                                // An empty result, as with no monitored connections, leaves the
                                // live strings untouched.
                                if (allValues.Length != 0)
                                {
                                    // Order on monitor register numbers just in case
                                    var values = LiveDataMonitor.OrderBy(l => l.Value.RegisterNumber).ToArray();

                                    // Values are paired with LiveDataMonitor entries by position,
                                    // so the counts must agree; two monitors that share one
                                    // register, for example, give one group value for two entries
                                    // and end monitoring.
                                    if (allValues.Length == values.Length)
                                    {
                                        for (var i = 0; i < values.Length; i++)
                                        {
                                            if (driveState != DriveState.MonitoringDrive)
                                                break;

                                            // Raw values are in hundredths: 1234 / 100 formatted
                                            // with two decimals in the invariant culture shows as
                                            // "12.34%", and 50 shows as "0.50%".
                                            values[i].Key.LiveData = (allValues[i] / (double)100).ToString("F2", CultureInfo.InvariantCulture) + "%";
                                        }
                                    }
                                    else if (driveState != DriveState.Offline)
                                    {
                                        // After a failed group read the state is already Offline,
                                        // so no popup appears in that case.
                                        Notify(NotificationPopupType.MonitorError);
                                        MonitoringModeEnabled = false;
                                        break;
                                    }
                                }

                            }
                        }
                        previousDriveState = DriveState.MonitoringDrive;
                        break;
                    // Before DWEZ is connect to drive.
                    case DriveState.Uninitialized:
                        // Connect, Disconnect and ExitDriveStateMonitoring use Uninitialized as a
                        // hold state, during which the loop does nothing.
                        break;
                }
            }
        }

        /// <summary>
        /// Opens and checks a connection and returns a ConnectResult for each failure point. On a
        /// retry, the communication setup and link open are skipped and only the product and
        /// project checks run again.
        /// </summary>
        public ConnectResult Connect(ConnectionInitializationProperties connectionProperties, List<string> allUsers)
        {
            if (!connectionProperties.IsRetry)
            {
                // Uninitialized keeps the polling loop idle while the link is set up.
                driveState = DriveState.Uninitialized;
                var communicationInitializeResult = CommunicationEngine.Initialize(connectionProperties);
                if (communicationInitializeResult == Enums.CommunicationInitializeResult.HARDWARE_DONGLE_DETECTED)
                {
                    Notify(NotificationPopupType.HardwareDongle);
                    driveState = DriveState.Offline;
                    return ConnectResult.HardwareDonglePresent;
                }
                if (communicationInitializeResult == Enums.CommunicationInitializeResult.SIMULATION_ENGINE_INIT_FAILURE)
                {
                    driveState = DriveState.Offline;
                    return ConnectResult.SimulationEngineInitFailure;
                }

                // This return leaves the state at Uninitialized.
                if (communicationInitializeResult == Enums.CommunicationInitializeResult.BEIJER_LICENSE_FAILURE)
                {
                    return ConnectResult.BeijerLicenseFailure;
                }

                //Special hack for ML connections to allow the sim to fully start up
                if ((int) connectionProperties.ConnectionMethod != 999)
                    Thread.Sleep(3000);

                // Opens the link with the drive's IP address, device address and timeout; a
                // failure raises ConnectionOpenFailedEvent and sets the state Offline.
                if (!CommunicationEngine.Connect(new ConnectionInfo(
                                                connectionProperties.DriveIpAddress,
                                                connectionProperties.DeviceAddress,
                                                connectionProperties.Timeout)))
                {
                    ConnectionOpenFailedEvent?.Invoke(this, null);
                    driveState = DriveState.Offline;
                    return ConnectResult.OpenConnectionFailed;
                }
            }
            // With no project open, a product mismatch is reported as the license-failure result
            // before VerifyConnection runs. CheckProductSupport reads the product code and
            // platform from the drive as a side effect.
            if (connectionProperties.IsProjectClosed && !CheckProductSupport())
            {
                return ConnectResult.BeijerLicenseFailure;
            }
            return VerifyConnection(allUsers, connectionProperties.IsProjectClosed);
        }

        /// <summary>
        /// Confirms that the drive answers, matches the loaded model and, with a project open, has
        /// its program enabled, then starts monitoring. The checks run in this order, and each
        /// failure returns before the next check.
        /// </summary>
        public ConnectResult VerifyConnection(List<string> allUsers, bool connectWithoutProject = false)
        {
            // A drive that cannot return its CPU load counts as not connected and is disconnected.
            if (!CheckDriveConnection())
            {
                CommunicationEngine.Disconnect();
                ConnectionOpenFailedEvent?.Invoke(this, null);
                driveState = DriveState.Offline;
                return ConnectResult.OpenConnectionFailed;
            }
            // CheckProductSupport refreshes ProductCode and Platform from the drive. The branches
            // below compare them to pick the message: a null model, a different product code, a
            // model platform above the drive's, a model with a database name, or else the generic
            // open failure.
            if (!CheckProductSupport())
            {
                if (DriveModel == null)
                    ConnectionOpenFailedEvent?.Invoke(this, null);
                else if (DriveModel.ProductCode != ProductCode)
                    Notify(NotificationPopupType.ConnectionDriveModelMismatch);
                else if (DriveModel.DwezPlatform > Platform && !connectWithoutProject)
                    Notify(NotificationPopupType.ConnectionPlatformMismatch);
                else if (DriveModel.DatabaseName != null)
                    Notify(NotificationPopupType.DriveCommunicationNotSupported);
                else
                    ConnectionOpenFailedEvent?.Invoke(this, null);
                CommunicationEngine.Disconnect();
                driveState = DriveState.Offline;
                return ConnectResult.ProductNotSupported;
            }
            if (!connectWithoutProject)
            {
                // In simulation the enable register is written instead of only read, so a
                // simulated drive is enabled on connect.
                var dwezEnabled = GetDwezEnabled();
                if(CommunicationEngine.IsSimulationActive)
                {
                    dwezEnabled = EnableDwez();
                }
                // A disabled drive stays connected and in its current state; only the event and
                // the result report the problem.
                if (!dwezEnabled)
                {
                    DwezIsDisabledEvent?.Invoke(this, null);
                    return ConnectResult.DriveWorksNotEnabled;
                }

                // Monitoring starts with downloadComplete set to true. On hardware this waits 2 s,
                // and it enables monitoring even if related parameters differ, provided the
                // checksum, user id and public flag match.
                SetMonitoringMode(true, allUsers);
                NoOfSupportedConnections = GetNoOfSupportedConnections();
                IsFirstDownloadForConnection = true;
                driveState = DriveState.Idle;
            }
            else
            {
                // Without a project there is nothing to compare, so the drive goes straight to
                // Idle.
                driveState = DriveState.Idle;
            }
            return ConnectResult.Success;
        }

        public DriveModel GetDriveModel()
        {
            return DriveModel;
        }

        public int GetDrivePlatform()
        {
            return Platform;
        }

        /// <summary>
        /// Returns 1 when StatusRegisters has no DWEZPLTFRM entry and 0 on a timeout. Otherwise it
        /// returns the monitor value read, which is -1 when the parameter engine has no monitor
        /// register for it.
        /// </summary>
        public int RetrieveDwezPlatformFromDrive()
        {
            var dwezPlatform = 1;
            //Check if DWEZPLTFRM exists, it should after the version is updated.
            if (StatusRegisters.ContainsKey("DWEZPLTFRM"))
            {
                try
                {
                    ReadLiveMonitorParameterValue(StatusRegisters["DWEZPLTFRM"], out dwezPlatform);
                }
                catch (ConnectionTimeoutException)
                {
                    return 0;
                }
            }
            return dwezPlatform;
        }

        /// <summary>
        /// Holds the state at Uninitialized during the call so that the loop neither polls nor
        /// reports. On success it clears monitoring and stops the polling thread but keeps the
        /// model. On failure it restores the old state if the drive still answers; otherwise it
        /// reports success anyway.
        /// </summary>
        public bool Disconnect()
        {

            var tempDriveState = driveState;
            driveState = DriveState.Uninitialized;
            var disconnected = CommunicationEngine.Disconnect();
            if (disconnected)
            {
                driveState = DriveState.Offline;
                // Setting the property raises MonitoringModeEnabledChanged before the live data is
                // blanked.
                MonitoringModeEnabled = false;
                ClearLiveDataMonitor();
                // completeReset false keeps DriveModel and StatusRegisters; the polling thread is
                // joined here, so Initialize must run again before polling resumes.
                Deinitialize(false);
            }
            else if (CheckDriveConnection())
            {
                driveState = tempDriveState;
            }
            else
            {
                //Set to true for certain simulations, i.e. Modbus tcp, where the tcp connection already disconnected.
                disconnected = true;
            }
            return disconnected;
        }

        /// <summary>
        /// The flag is cleared in finally, so an exception from the download still releases the
        /// polling loop and SuppressNotifications.
        /// </summary>
        public DownloadResult Download(DownloadOption option, bool overwriteProgram)
        {
            _downloadInProgress = true;

            try
            {
                return DownloadInternal(option, overwriteProgram);
            }
            finally
            {
                _downloadInProgress = false;
            }
        }

        /// <summary>
        /// Enables monitoring and sets Idle. The Idle tick never moves to MonitoringDrive, so live
        /// values resume only when SetMonitoringMode calls SetDriveStateMonitoring.
        /// </summary>
        public void AbortDownload()
        {
            Notify(NotificationPopupType.DownloadAborted);
            MonitoringModeEnabled = true;
            driveState = DriveState.Idle;
        }

        /// <summary>
        /// Reads the load only in Idle or MonitoringDrive and raises CpuLoadUpdated with it; in
        /// other states, or after a logged non-timeout error, it raises 0. The raw monitor value is
        /// divided by 10000, so 12500 becomes 1.25. A timeout returns 0 without raising the event.
        /// </summary>
        public double GetCpuLoad()
        {
            // Ensure that we are still connected before reading live data
            if (driveState == DriveState.Idle || driveState == DriveState.MonitoringDrive)
            {
                try
                {
                    double cpuLoad = ReadCpuLoad() / 10000.0;
                    EventHelper.FireEvent(this, CpuLoadUpdated, cpuLoad);
                    return cpuLoad;
                }
                catch (ConnectionTimeoutException) { return 0; }
                catch (Exception e) { EventLog.LogError("Failed to read cpu load on drive. Exception:{0}", e); }
            }
            EventHelper.FireEvent(this, CpuLoadUpdated, 0.0);
            return 0;
        }

        public decimal GetNoOfConnectionParameters()
        {
            return ConnectionParameters?.Count ?? 0;
        }

        /// <summary>
        /// Returns -1 before the first successful connection with a project.
        /// </summary>
        public decimal GetMaxSupportedConnections()
        {
            return NoOfSupportedConnections;
        }

        /// <summary>
        /// Appends, so calling it twice without a reset duplicates the connectors.
        /// </summary>
        public void SetConnectionParameters(IEnumerable<CompiledConnector> compiledConnections)
        {
            ConnectionParameters.AddRange(compiledConnections);
        }

        /// <summary>
        /// Appends to the list, whereas SaveCompilationData replaces it.
        /// </summary>
        public void SetRelatedParameters(IEnumerable<DriveWorksEZ.Base.ParameterInfo> relatedParameters)
        {
            RelatedParameters.AddRange(relatedParameters);
        }

        /// <summary>
        /// Rejects null and any length other than 16 bytes; the caller's array itself is kept, so
        /// later changes to it show here.
        /// </summary>
        public void SetCompiledCheckSum(byte[] checkSum)
        {
            if (checkSum == null)
            {
                throw new ArgumentNullException("checkSum");
            }

            if (checkSum.Length != CHECK_SUM_BYTES)
            {
                throw new ArgumentOutOfRangeException("checkSum",
                                                      string.Format("Check Sum for compiled connections must be exactly {0} bytes.", CHECK_SUM_BYTES));
            }

            CompiledCheckSum = checkSum;
        }

        /// <summary>
        /// Replaces the compiled data and rebuilds LiveDataMonitor. Each compiled connection and
        /// each temporary-register connection is linked to the status register named CONMON plus
        /// its source connection number, or to null when no such register exists. Dictionary.Add
        /// throws if a link appears twice.
        /// </summary>
        public void SaveCompilationData(CompilationResult compiledResult, IEnumerable<IParameter> relatedParameters)
        {
            ConnectionParameters = compiledResult.CompiledConnectors.ToList();
            CompiledCheckSum = compiledResult.CheckSum;
            NextAvailableRegister = compiledResult.NextAvailableRegister;
            RelatedParameters = relatedParameters.ToList();
            LiveDataMonitor = new Dictionary<IBlockLink, IParameter>();
            // Regex.IsMatch searches anywhere in the key, so any key that contains CONMON followed
            // by digits is a candidate.
            var monitoringRegisters = StatusRegisters.Where(s => Regex.IsMatch(s.Key, @"CONMON[0-9]+")).ToList();
            foreach (var compiledConnection in compiledResult.CompiledConnections)
            {
                LiveDataMonitor.Add(compiledConnection.Link, monitoringRegisters.FirstOrDefault(m => m.Key == "CONMON" + compiledConnection.SourceConnector.ConnectionNumber).Value);
            }
            foreach (var tempRegisterConnection in compiledResult.TempRegisterConnections)
            {
                LiveDataMonitor.Add(tempRegisterConnection.Link, monitoringRegisters.FirstOrDefault(m => m.Key == "CONMON" + tempRegisterConnection.SourceConnector.ConnectionNumber).Value);
            }
            LastCompileTime = DateTime.Now;
        }

        public void SetSoftwareId(int softwareId)
        {
            SoftwareId = softwareId;
        }

        /// <summary>
        /// Reads SWID through the connection register path; after a timeout the result is 0.
        /// </summary>
        public int GetSoftwareId()
        {
            ushort value;
            ReadLiveRegisterValue(StatusRegisters["SWID"].RegisterNumber, true, out value);
            return value;
        }

        public void SetPublicProject(bool? isPublicProject)
        {
            IsPublicProject = isPublicProject;
        }

        public void SetUserId(uint userId)
        {
            UserId = userId;
        }

        /// <summary>
        /// Returns null when either register is missing. Otherwise the parts are padded to 3 and 5
        /// digits and joined, so USERID 123 and CUSTNO 45678 give "12345678", the reverse of the
        /// split used when UserId is written.
        /// </summary>
        public string ReadUserIdAndCustNo()
        {
            if (!StatusRegisters.ContainsKey("USERID") || !StatusRegisters.ContainsKey("CUSTNO"))
            {
                return null;
            }
            ushort userIdBigPart;
            ReadLiveRegisterValue(StatusRegisters["USERID"].RegisterNumber, true, out userIdBigPart);
            ushort userIdCustomerPart;
            ReadLiveRegisterValue(StatusRegisters["CUSTNO"].RegisterNumber, true, out userIdCustomerPart);
            return userIdBigPart.ToString("D3") + userIdCustomerPart.ToString("D5");
        }

        public void SetScanTime(ushort scanTime)
        {
            ScanTime = scanTime;
        }

        public WriteParameterResult ParameterWrite(IParameter parameter, ushort value)
        {
            return ParameterWrite(parameter.RegisterNumber, value);

        }

        /// <summary>
        /// Both write overloads refuse when the drive's checksum or public bit differs from the
        /// compiled project. The public check is made first and reads the drive in every case. A
        /// blank name fails without a write, and this overload writes without an enter command.
        /// </summary>
        public WriteParameterResult ParameterWrite(string parameterName, ushort value)
        {
            var publicProjectMatch = MatchPublicProject();
            if (!MatchCompileMd5() || !publicProjectMatch)
            {
                return WriteParameterResult.DriveMd5Mismatch;
            }
            return parameterName == null || parameterName.Trim() == "" ? WriteParameterResult.WriteFailed : WriteParameterValue(parameterName, false, value);
        }

        public WriteParameterResult ParameterWrite(int registerNumber, ushort value)
        {
            var publicProjectMatch = MatchPublicProject();
            if (!MatchCompileMd5() || !publicProjectMatch)
            {
                return WriteParameterResult.DriveMd5Mismatch;
            }
            // A register number of zero or less fails without a write; a valid one is followed by
            // an enter command with the 2 s delay.
            return registerNumber <= 0 ? WriteParameterResult.WriteFailed : WriteParameterValue(registerNumber, false, value, true);
        }

        /// <summary>
        /// Writes the model's enable value to DWEZEN followed by an enter command; a failed write,
        /// a missing register or any exception shows the enable-failed popup and returns false.
        /// </summary>
        public bool EnableDwez()
        {
            try
            {
                if (WriteParameterValue(StatusRegisters["DWEZEN"], false, DriveModel.EnableValue, true) != WriteParameterResult.Success)
                {
                    Notify(NotificationPopupType.DwezEnableFailed);
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                Notify(NotificationPopupType.DwezEnableFailed);
                return false;
            }
        }

        /// <summary>
        /// Chains the steps with non-short-circuit &amp;, so each step runs even after an earlier
        /// one fails, and the result is true only if all succeed. It saves the password and access
        /// level, writes the factory values, writes the init code between enter commands, restores
        /// the saved values with an enter after each, and writes the password once more at the end.
        /// </summary>
        public bool EraseDriveProgram()
        {
            ushort passWord, accessLevel;
            // Not using localized commands from drive state engine as we don't want to notify the user.
            return (ReadLiveParameterValue(StatusRegisters["DRVPASS"], false, out passWord) &
                    WriteParameterValue(StatusRegisters["DRVPASS"], false, (ushort)DriveModel.Password) == WriteParameterResult.Success &
                    ReadLiveParameterValue(StatusRegisters["ACCESSLVL"], false, out accessLevel) &
                    WriteParameterValue(StatusRegisters["ACCESSLVL"], false, (ushort)DriveModel.FactoryAccessLevel) == WriteParameterResult.Success &
                    WriteEnterCommand(Enums.WriteEnterDelay.Delay2000Ms) &
                    WriteParameterValue(StatusRegisters["DRVINIT"], false, (ushort)DriveModel.DriveInitCode) == WriteParameterResult.Success &
                    WriteEnterCommand(Enums.WriteEnterDelay.Delay5000Ms) &
                    WriteParameterValue(StatusRegisters["DRVPASS"], false, passWord) == WriteParameterResult.Success &
                    WriteEnterCommand(Enums.WriteEnterDelay.Delay2000Ms) &
                    WriteParameterValue(StatusRegisters["ACCESSLVL"], false, accessLevel) == WriteParameterResult.Success &
                    WriteEnterCommand(Enums.WriteEnterDelay.Delay2000Ms) &
                    WriteParameterValue(StatusRegisters["DRVPASS"], false, passWord) == WriteParameterResult.Success &
                    WriteEnterCommand(Enums.WriteEnterDelay.Delay2000Ms));
        }

        public DownloadParameters GetLoadedDownloadParameters()
        {
            return LoadedDownloadParameters;
        }

        /// <summary>
        /// Decides whether the drive still holds the compiled project and, if it does, switches to
        /// MonitoringDrive. It returns true when the checksum, user id and public flag match, even
        /// if related parameters differ and monitoring is not started.
        /// </summary>
        public bool SetMonitoringMode(bool downloadComplete, List<string> allUsers = null, bool userTriggered = false)
        {
            // After a download on hardware, the 2 s wait comes before the registers below are
            // read.
            if (downloadComplete && !CommunicationEngine.IsSimulationActive) //no need to add delays if simulation is running
                Thread.Sleep(2000); // Give DriveWorksEZ time to write to internal registers

            var userIdAndCustNoString = ReadUserIdAndCustNo();
            // The user lock counts as satisfied when no user list is given, when the registers are
            // missing, when the id starts with 0, or when allUsers contains the id.
            bool userIdMatch = allUsers == null || string.IsNullOrWhiteSpace(userIdAndCustNoString)
                               || userIdAndCustNoString.StartsWith("0") || userIdAndCustNoString.Length == 7
                               || allUsers.Contains(userIdAndCustNoString); // if registerValue is null, it means that the register isn't present, thus userId lock is disabled.
            
            // A user-triggered call in simulation forces a real checksum comparison, which
            // MatchCompileMd5 otherwise skips in simulation; a mismatch returns false without
            // raising any event.
            if(userTriggered)
                if(CommunicationEngine.IsSimulationActive)
                {
                        if(!MatchCompileMd5(true))
                        {
                        return false;
                        }
                }

            // This MatchCompileMd5 call still skips the comparison in simulation.
            if (MatchCompileMd5() && userIdMatch && MatchPublicProject())
            {
                var raltedParameterMatch = MatchRelatedParameters();
                // When downloadComplete is set, a related-parameter mismatch does not block
                // monitoring.
                if (raltedParameterMatch || downloadComplete)
                {
                    MonitoringModeEnabled = true;
                    SetDriveStateMonitoring();
                }
                else
                {
                    DifferentRelatedParametersDetectedEvent?.Invoke(this, null);
                }
                return true;
            }
            // A mismatch right after a download disables monitoring without an event; otherwise
            // listeners are told the drive holds a different program.
            if (downloadComplete)
            {
                MonitoringModeEnabled = false;
            }
            else
            {
                DifferentProgramDetectedForMonitoringEvent?.Invoke(this, null);
            }
            return false;
        }

        /// <summary>
        /// Always returns true; the state passes through Uninitialized while the placeholders are
        /// written and ends at Idle.
        /// </summary>
        public bool SetIdleMode()
        {
            ExitDriveStateMonitoring();
            return true;
        }

        /// <summary>
        /// A checksum or public-flag mismatch shows the drive-running popup and returns false; a
        /// related-parameter mismatch only raises its event and still returns true.
        /// </summary>
        public bool ConnectWhileDriveRunning()
        {
            var publicProjectMatch = MatchPublicProject();
            if (!MatchCompileMd5() || !publicProjectMatch)
            {
                Notify(NotificationPopupType.DriveRunningWhileWriteAction);
                return false;
            }
            var relatedParameterMatch = MatchRelatedParameters();
            if (!relatedParameterMatch)
                DifferentRelatedParametersDetectedEvent?.Invoke(this, null);

            return true;
        }

        /// <summary>
        /// Updates the first related parameter with that name; returns false when no name matches.
        /// </summary>
        public bool SetRelatedParameterValue(string name, int value)
        {
            var matchedParam = RelatedParameters.FirstOrDefault(r => r.Name == name);
            if (matchedParam != null)
            {
                matchedParam.CurrentValue = value;
            }
            else { return false; }
            return true;
        }

        #region Parameter Syncing
        /// <summary>
        /// Compares the drive's value with CurrentValue only in Idle or MonitoringDrive, and
        /// returns false on a failed read. Signed and decimal types compare the 16-bit value as
        /// signed, so 0xFFFF matches -1; decimal allows a 0.01 tolerance.
        /// </summary>
        public bool CheckParameterSyncStatus(IParameter parameter)
        {
            if (driveState == DriveState.MonitoringDrive || driveState == DriveState.Idle)
            {
                ushort valueInt;
                if (ReadLiveParameterValue(parameter, false, out valueInt))
                {
                    if (parameter.ValueDisplayType == ValueDisplayType.Signed)
                    {
                        if (Convert.ToInt16((short)valueInt) == parameter.CurrentValue)
                            return true;
                    }
                    else if (parameter.ValueDisplayType == ValueDisplayType.Decimal)
                    {
                        if (Math.Abs(Convert.ToInt16((short)valueInt) - parameter.CurrentValue) < 0.01)
                            return true;
                    }
                    else
                    {

                        if (valueInt == parameter.CurrentValue)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// When the drive's value differs from CurrentValue, using the same comparison as
        /// CheckParameterSyncStatus, the value is copied into the parameter engine and
        /// CurrentValue. The value stored is the ushort as read.
        /// </summary>
        public void SyncParameterValue(IParameter parameter)
        {
            if (driveState == DriveState.MonitoringDrive || driveState == DriveState.Idle)
            {
                ushort value;
                if (ReadLiveParameterValue(parameter, false, out value))
                {
                    if (parameter.ValueDisplayType == ValueDisplayType.Signed)
                    {
                        if (Convert.ToInt16((short)value) == parameter.CurrentValue)
                            return;
                    }
                    else if (parameter.ValueDisplayType == ValueDisplayType.Decimal)
                    {
                        if (Math.Abs(Convert.ToInt16((short)value) - parameter.CurrentValue) < 0.01)
                            return;
                    }
                    else
                    {

                        if (value == parameter.CurrentValue)
                            return;
                    }
                }
                else
                {
                    // A failed read leaves the parameter unchanged.
                    return;
                }
                ParameterEngine.SetParameterValue(parameter.Name, value);
                parameter.CurrentValue = value;
            }
        }
        #endregion
        #region GetName For csv download
        public void ImportDownloadParameters(DownloadParameters downloadParameters)
        {
            LoadedDownloadParameters = downloadParameters;
        }

        /// <summary>
        /// Builds the parameter set for a file download from the compiled data, or from the
        /// imported set when no compiled data is held. Extra registers are appended after the
        /// project's connectors; an exception while adding them is logged, and the partly filled
        /// list is still returned.
        /// </summary>
        public DownloadParameters ExportDownloadParameters()
        {
            // Save the values from the last download if available, in case we are in simulation mode.
            // The last download may have incorrect register info if the user disables the connection
            // header and related parameters, so just reaffirm the original values each time.
            var relatedParameters = RelatedParameters.Select(p => new SerialParameter(p)).ToList();
            // Each connector is exported with its parameter id as address, the register number
            // resolved by the parameter engine and its value cast to 16 bits.
            var connectionParameters = ConnectionParameters.Select(p => new SerialParameter
            {
                Address = p.ParameterId,
                Register = ParameterEngine.GetParameterInfo(p.ParameterId).RegisterNumber,
                Value = (ushort)p.RegisterValue
            }).ToList();
            // If nothing was compiled or imported, both lists end up null.
            if (relatedParameters.Count == 0 && connectionParameters.Count == 0)
            {
                relatedParameters = LoadedDownloadParameters?.RelatedParameters;
                connectionParameters = LoadedDownloadParameters?.ConnectionParameters;
            }
            else
            {
                //Add extra connection parameters that don't belong to the user project
                try
                {
                    if (NextAvailableRegister != null)
                    {
                        connectionParameters.Add(new SerialParameter
                        {
                            Address = NextAvailableRegister,
                            Register = ParameterEngine.GetParameterInfo(NextAvailableRegister).RegisterNumber,
                            Value = 0
                        });
                    }
                    if (StatusRegisters.ContainsKey("USERID") && StatusRegisters.ContainsKey("CUSTNO"))
                    {
                        // UserId 12345678 is exported as USERID 123 and CUSTNO 45678.
                        connectionParameters.Add(new SerialParameter(StatusRegisters["USERID"]) { Value = (ushort)(UserId / 100000) });
                        connectionParameters.Add(new SerialParameter(StatusRegisters["CUSTNO"]) { Value = (ushort)(UserId % 100000) });
                    }
                    // SWID is added unconditionally; a missing key throws, is caught below, and
                    // skips the remaining entries.
                    connectionParameters.Add(new SerialParameter(StatusRegisters["SWID"]) { Value = (ushort)SoftwareId });
                    if (DriveModel.IsScantimeEnabled)
                    {
                        connectionParameters.Add(new SerialParameter(StatusRegisters["SCANTIME"]) { Value = ScanTime });
                    }
                    // Add the checksum (may not be aligned to the drive) if applicable
                    var checksumStartRegister = StatusRegisters["CHKSUM"];
                    // The name is split at the dash, so a name of the form NAME-00 gives the
                    // prefix NAME and the starting number 0; the eight words then get names
                    // NAME-00 to NAME-07 and consecutive register numbers starting at CHKSUM's. A
                    // name without a dash throws here and is caught below.
                    var regName = checksumStartRegister.Name.Split(new[] { '-' });
                    var regNameStartPart = regName[0];
                    var regNameNumStartPart = 0;

                    //checksum parameter name (between CHECKSUM-00 to CHECKSUM-07). The register number
                    // is stored in the parameter file for each connection.
                    if (int.TryParse(regName[1], out regNameNumStartPart))
                    {
                        // Pairs of checksum bytes become big-endian words, so bytes 0x12 and 0x34
                        // give 0x1234; the 16 bytes become eight words.
                        var bigEndianCheckSum = new ushort[8];
                        for (var i = 0; i < CHECK_SUM_BYTES; i += 2)
                        {
                            ushort j = CompiledCheckSum[i + 0];
                            bigEndianCheckSum[i / 2] = (ushort)((j << 8) | CompiledCheckSum[i + 1]);
                        }
                        connectionParameters.AddRange(Enumerable.Range(0, 8).Select(i => new SerialParameter { Address = regNameStartPart + "-" + (i + regNameNumStartPart).ToString("D2"), Register = checksumStartRegister.RegisterNumber + i, Value = bigEndianCheckSum[i] }));
                    }
                    //Add the project access register separate from other files
                    var converted = Convert.ToUInt16(IsPublicProject);
                    // Convert.ToUInt16 on the boxed flag gives 1 for true and 0 for false or null.
                    connectionParameters.Add(new SerialParameter(StatusRegisters["VERCTRL12"]) { Value = converted });
                }
                catch (Exception ex)
                {
                    EventLog.LogError(String.Format("An error occurred while saving: {0}", ex));
                }
            }

            return new DownloadParameters
            {
                Timestamp = GetLastCompileTimeString(),
                RelatedParameters = relatedParameters,
                ConnectionParameters = connectionParameters
            };
        }

        /// <summary>
        /// Uses the "u" pattern, yyyy-MM-dd HH:mm:ssZ, after converting to UTC.
        /// </summary>
        public string GetLastCompileTimeString()
        {
            return LastCompileTime.ToUniversalTime().ToString("u");
        }

        /// <summary>
        /// The platform and drive status entries take their register numbers from the parameter
        /// engine's monitor registers rather than from the status register itself; the platform
        /// entry is null when StatusRegisters has no DWEZPLTFRM.
        /// </summary>
        public ProjectSpecialParameters GetProjectSpecialParameters()
        {
            var parameters = new ProjectSpecialParameters
            {
                ProductCode = new SerialSpecialParameter(StatusRegisters["PRODCODE"]) { Value = DriveModel.ProductCode },
                DwezEnable = new SerialSpecialParameter(StatusRegisters["DWEZEN"]),
                DwezPlatform = StatusRegisters.ContainsKey("DWEZPLTFRM") ? new SerialSpecialParameter(StatusRegisters["DWEZPLTFRM"]) { Register = ParameterEngine.GetMonitorParameterRegister(StatusRegisters["DWEZPLTFRM"].Name) } : null,
                ProgramEnable = new SerialSpecialParameter(StatusRegisters["PROGEN"]),
                RomEnter = new SerialSpecialParameter(StatusRegisters["ROMENTER"]),
                DriveStatus = new SerialSpecialParameter(StatusRegisters["DRVSTAT"]) { Register = ParameterEngine.GetMonitorParameterRegister(StatusRegisters["DRVSTAT"].Name) }
            };
            return parameters;
        }
        #endregion

        /// <summary>
        /// Runs the download as a chain of steps, announcing a DownloadStage before most of them;
        /// the first failing step returns its result. The order is: verify, disable the running
        /// program, handle related parameters per option, write connector blocks, program id, user
        /// id, public flag, scan time and checksum, and finish with an enter command.
        /// </summary>
        private DownloadResult DownloadInternal(DownloadOption option, bool overwriteProgram)
        {
            // Clears the in-progress flag before the popup, so SuppressNotifications reads false
            // while listeners handle it.
            void NotifyDownloadInternal(NotificationPopupType popupType)
            {
                _downloadInProgress = false;
                Notify(popupType);
            }

            // The checksum and public-flag check runs only for the first download after a connect,
            // and not when overwriteProgram is set.
            if (!overwriteProgram)
            {
                if (IsFirstDownloadForConnection)
                {
                    DownloadDescriptionChanged?.Invoke(this, DownloadStage.Verifying);
                    var publicProjectMatch = MatchPublicProject();
                    if (!MatchCompileMd5() || !publicProjectMatch)
                    {
                        DifferentProgramDetectedEvent?.Invoke(this, null);
                        return DownloadResult.DifferentProjectDetected;
                    }
                }
            }
            DownloadDescriptionChanged?.Invoke(this, DownloadStage.DeleteProgram);
            // Disable DWEZ so that DriveWorksEZ will resume when new program is downloaded
            if (IsDwezEnabled())
            {
                // PROGEN is cleared and saved with an enter command before anything else is
                // written; IsDwezEnabled reports true on an exception, so an unreadable flag also
                // leads here.
                var programDisabled = DisableDwezProgram();
                if (programDisabled)
                {
                    programDisabled = WriteEnterCommand(Enums.WriteEnterDelay.Delay2000Ms);
                }

                if (!programDisabled)
                {
                    Notify(NotificationPopupType.DwezDisableFailed);
                    return DownloadResult.DisableDeviceFailed;
                }
            }

            bool success;
            switch (option)
            {
                // All writes no related parameters here, and WriteConnectionParameters is told to
                // leave them out of its progress share.
                case DownloadOption.All:
                    success = true;//RelatedParameters may be empty, so set success = true regardless of the result of WriteRelatedParameters().
                    break;

                case DownloadOption.ControlHeaderOnly:
                    success = WriteRelatedParameters();
                    break;

                case DownloadOption.ConnectionHeaderOnly:
                case DownloadOption.ParametersOnly:
                    if (MatchRelatedParameters())
                    {
                        DownloadDescriptionChanged?.Invoke(this, DownloadStage.Parameters);
                        success = WriteRelatedParameters();
                    }
                    else
                    {
                        _downloadInProgress = false;
                        DifferentRelatedParametersDetectedEvent?.Invoke(this, null);
                        return DownloadResult.RelatedParamMismatch;
                    }
                    break;

                case DownloadOption.ControlAndConnectionHeader:
                    DownloadDescriptionChanged?.Invoke(this, DownloadStage.Parameters);
                    success = WriteRelatedParameters();
                    break;

                // UploadOnly reads the related parameters from the drive instead of writing them,
                // then still writes the connectors and program data below.
                case DownloadOption.UploadOnly:
                    DownloadDescriptionChanged?.Invoke(this, DownloadStage.Upload);
                    success = UploadRelatedParameters();
                    break;

                default:
                    return DownloadResult.WrongOption;
            }
            if (!success)
            {
                return DownloadResult.RelatedParamError;
            }

            DownloadDescriptionChanged?.Invoke(this, DownloadStage.Connector);

            if (!WriteConnectionParameters(option == DownloadOption.All))
            {
                NotifyDownloadInternal(NotificationPopupType.ConnectionParametersWriteFailed);
                return DownloadResult.ConnectionParamError;
            }

            DownloadDescriptionChanged?.Invoke(this, DownloadStage.Program);
            // Write the new program to the drive
            if (!WriteProgramId())
            {
                NotifyDownloadInternal(NotificationPopupType.ProgramIdWriteFailed);
                return DownloadResult.WriteFailed;
            }

            if (!WriteUserIdAndCustNo())
            {
                NotifyDownloadInternal(NotificationPopupType.UserIdWriteFailed);
                return DownloadResult.WriteUserIdCustNoFailed;
            }

            // This failure raises the popup directly, so _downloadInProgress stays set until
            // Download's finally block runs.
            if (!WritePublicProject(IsPublicProject))
            {
                EventHelper.FireEvent(this, NotificationPopupEvent, NotificationPopupType.WritePublicProjFailed);
                return DownloadResult.WritePublicProjectFailed;
            }

            if (DriveModel.IsScantimeEnabled && !WriteScanTime())
            {
                NotifyDownloadInternal(NotificationPopupType.ScanTimeWriteFailed);
                return DownloadResult.WriteScanTimeFailed;
            }

            // The checksum is written after the program data and just before the final enter, so
            // it is the last value changed before the drive saves.
            if (!WriteCompileMd5())
            {
                NotifyDownloadInternal(NotificationPopupType.MD5WriteFailed);
                return DownloadResult.WriteCompileFailed;
            }

            // Save all changes by performing a ROM-ENTER
            if (!WriteEnterCommand(Enums.WriteEnterDelay.Delay5000Ms))
            {
                NotifyDownloadInternal(NotificationPopupType.EnterCommandWriteFailed);
                return DownloadResult.ParamSaveError;
            }

            IsFirstDownloadForConnection = false;
            MonitoringModeEnabled = true;
            return DownloadResult.Success;
        }

        /// <summary>
        /// Reads VERCTRL12 and changes only bit 0: with 0x0006 on the drive, a public project
        /// writes 0x0007; with 0x0007, a non-public or null flag writes 0x0006. After a timeout the
        /// read gives 0 as the base.
        /// </summary>
        private bool WritePublicProject(bool? isPublicProject)
        {
            ushort originalVerctrl1_2;
            ReadLiveRegisterValue(StatusRegisters["VERCTRL12"].RegisterNumber, false, out originalVerctrl1_2);

            ushort newControl;
            newControl = (ushort)(isPublicProject.GetValueOrDefault() == true ? (originalVerctrl1_2 | 0x0001) : (originalVerctrl1_2 & 0xFFFE));
            return WriteRegisterValue(StatusRegisters["VERCTRL12"].RegisterNumber, false, newControl);
        }

        /// <summary>
        /// The parameter shadows the field: it is the state the caller was in, and the field
        /// changes only if it still equals that state. The drive counts as lost when the status bit
        /// is clear and the load is 0.001 or less; GetCpuLoad gives 0 after a failed read, so a
        /// failed read also counts as no load.
        /// </summary>
        private void MonitorConnectionStatus(DriveState driveState)
        {
            var cpuLoad = GetCpuLoad();
            if (!GetDriveStatus() && cpuLoad <= 0.001)
            {
                // Only change drive state if we are still in the same state. If this isn't the case,
                // we may have just disconnected.
                if (this.driveState == driveState)
                {
                    this.driveState = DriveState.Offline;
                    // The link is dropped only on this path; the monitoring flag and live data are
                    // reset below in either case.
                    CommunicationEngine.Disconnect();
                    NotifyConnectionLost();
                }
                MonitoringModeEnabled = false;
                ClearLiveDataMonitor();
            }
        }
        private WriteParameterResult WriteParameterValue(IParameter parameter, bool isConnectionParameter, ushort value, bool writeEnter = false)
        {
            return WriteParameterValue(parameter.RegisterNumber, isConnectionParameter, value, writeEnter);
        }
        private WriteParameterResult WriteParameterValue(string parameterName, bool isConnectionParameter, ushort value, bool writeEnter = false)
        {
            return WriteParameterValue(ParameterEngine.GetParameterInfo(parameterName).RegisterNumber, isConnectionParameter, value, writeEnter);
        }

        /// <summary>
        /// The enter command runs even when the write failed, and its failure is reported first:
        /// RomEnterError is returned before WriteFailed is checked. Connection registers get the 5
        /// s enter delay and other registers 2 s.
        /// </summary>
        private WriteParameterResult WriteParameterValue(int registerNumber, bool isConnectionParameter, ushort value, bool writeEnter = false)
        {
            var writeSuccess = CommunicationEngine.SetRegisterValue(registerNumber, isConnectionParameter, value);
            if (writeEnter)
            {
                if (!WriteEnterCommand(isConnectionParameter ? Enums.WriteEnterDelay.Delay5000Ms : Enums.WriteEnterDelay.Delay2000Ms))
                {
                    return WriteParameterResult.RomEnterError;
                }
            }
            if (!writeSuccess)
            {
                return WriteParameterResult.WriteFailed;
            }

            return WriteParameterResult.Success;
        }

        /// <summary>
        /// Looks up the monitor register for the parameter's name; a lookup result of -1 means
        /// there is none, giving value -1 and false. Otherwise a single 16-bit register is read and
        /// widened to int.
        /// </summary>
        private bool ReadLiveMonitorParameterValue(IParameter parameter, out int value)
        {
            var registerNumber = ParameterEngine.GetMonitorParameterRegister(parameter.Name);
            if (registerNumber != -1)
            {
                // Added new workaround here for having the data type passed through.
                ushort readValue;
                var success = ReadLiveRegisterValue(registerNumber, false, out readValue);
                // The ushort is widened without sign extension, so 0xFFFF becomes 65535.
                value = readValue;
                return success;
            }
            value = -1;
            return false;
        }

        /// <summary>
        /// A blank name reads by the stored register number; otherwise the parameter engine
        /// resolves the name.
        /// </summary>
        private bool ReadLiveParameterValue(IParameter parameter, bool isConnectionParameter, out ushort value)
        {
            return (parameter.Name == null || parameter.Name.Trim() == "") ? ReadLiveRegisterValue(parameter.RegisterNumber, isConnectionParameter, out value) : ReadLiveParameterValue(parameter.Name, isConnectionParameter, out value);
        }

        /// <summary>
        /// A timeout becomes false with value 0; other exceptions reach the caller.
        /// </summary>
        private bool ReadLiveParameterValue(string parameterName, bool isConnectionParameter, out ushort value)
        {
            try
            {
                return CommunicationEngine.GetParameterValue(ParameterEngine.GetParameterInfo(parameterName),
                                                         isConnectionParameter, out value);
            }
            catch (ConnectionTimeoutException)
            {
                value = 0;
                return false;
            }
        }

        /// <summary>
        /// A timeout becomes false with value 0. suppressComErrors is passed through, and
        /// GetNoOfSupportedConnections sets it while probing registers that may not exist.
        /// </summary>
        private bool ReadLiveRegisterValue(int registerAddress, bool isConnectionParameter, out ushort value, bool suppressComErrors = false)
        {
            try
            {
                return CommunicationEngine.GetRegisterValue(registerAddress, isConnectionParameter, out value, suppressComErrors);
            }
            catch (ConnectionTimeoutException)
            {
                value = 0;
                return false;
            }
        }

        /// <summary>
        /// A timeout gives an empty array and false.
        /// </summary>
        private bool ReadContinuousLiveRegisterValues(int registerAddress, bool areConnectionParameters, uint noOfRegisters, out byte[] data)
        {
            try
            {
                return CommunicationEngine.GetContinuousRegisterValues(registerAddress, areConnectionParameters,
                                                                   noOfRegisters, out data);
            }
            catch (ConnectionTimeoutException)
            {
                data = new byte[0];
                return false;
            }
        }

        /// <summary>
        /// Joins two consecutive registers into one value with the first as the high word, so
        /// 0x0001 and 0x0002 give 65538; the shift of 16 comes from CHECK_SUM_BYTES.
        /// </summary>
        private bool ReadLiveMonitorValue(int registerAddress, out int value)
        {
            // Combine values
            ushort value1;
            ushort value2;
            if (ReadLiveRegisterValue(registerAddress, false, out value1)
            && ReadLiveRegisterValue(registerAddress + 1, false, out value2))
            {
                value = (value1 << CHECK_SUM_BYTES) + value2;
                return true;
            }
            value = -1;
            return false;
        }

        /// <summary>
        /// Requests two registers per monitor and expects four bytes per monitor, high word first
        /// and high byte first within each word, so bytes 00 01 00 02 give 65538. More bytes than
        /// expected returns false with zeros. Fewer bytes leave the trailing monitors at 0 and
        /// still return true.
        /// </summary>
        private bool ReadContinuousLiveMonitorValues(int registerAddress, int noOfMonitors, out int[] values)
        {
            byte[] monitorData;
            int[] monitorValues = new int[noOfMonitors];
            if (ReadContinuousLiveRegisterValues(registerAddress, false, noOfMonitors * 2 > 0 ? (uint) noOfMonitors*2: 0, out monitorData))
            {
                if (monitorData.Length > noOfMonitors * 4)
                {
                    values = monitorValues;
                    return false;
                }

                // Combine values
                for (var i = 0; i < monitorData.Length; i += 4)
                {
                    if (monitorData.Length > i + 3)
                    {
                        // Each word is assembled high byte first from the raw buffer, independent
                        // of host byte order.
                        ushort value1 = (ushort)((monitorData[i] << 8) + monitorData[i + 1]);
                        ushort value2 = (ushort)((monitorData[i + 2] << 8) + monitorData[i + 3]);
                        monitorValues[i / 4] = (value1 << CHECK_SUM_BYTES) + value2;
                    }
                }
                values = monitorValues;
                return true;
            }
            values = monitorValues;
            return false;
        }

        /// <summary>
        /// Simulation counts as active; otherwise bit 5 of the DRVSTAT monitor value is tested, and
        /// any exception counts as inactive.
        /// </summary>
        private bool GetDriveStatus()
        {
            if(CommunicationEngine.IsSimulationActive)
            {
                return true;//DWSIM will run when the program is compiled
            }
            try
            {
                int returnedValue;
                if (ReadLiveMonitorParameterValue(StatusRegisters["DRVSTAT"], out returnedValue) && (((returnedValue >> 5) & 1) > 0))
                {
                    // Bit #5 is set - indicates that MCU is running, so the processor must be active
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Tests bit 0 of the same DRVSTAT value; simulation reports not running.
        /// </summary>
        public bool IsDriveRunning()
        {
            //always return false for simulation.
            if (CommunicationEngine.IsSimulationActive)
            {
                return false;
            }
            try
            {
                int returnedValue;
                if (ReadLiveMonitorParameterValue(StatusRegisters["DRVSTAT"], out returnedValue) && ((returnedValue & 1) == 1))
                {
                    // Bit #0 is set - indicates that drive has been started
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns 0 when the monitor read fails.
        /// </summary>
        private int ReadCpuLoad()
        {
            int cpuLoadValue;
            return ReadLiveMonitorParameterValue(StatusRegisters["DRVCPULOAD"], out cpuLoadValue) ? cpuLoadValue : 0;
        }

        /// <summary>
        /// A failed read of VERCTRL12 counts as a match; otherwise bit 0 must equal the flag, with
        /// null read as false.
        /// </summary>
        private bool MatchPublicProject()
        {
            bool actualMonitorRegister;
            if (ReadPublicProjectRegister(out actualMonitorRegister))
            {
                if (actualMonitorRegister != IsPublicProject.GetValueOrDefault())
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the public project bit from the verctrl1_2 register
        /// </summary>
        /// <returns>Returns true if the drive supports the verctrl1_2 register</returns>
        public bool ReadPublicProjectRegister(out bool isPublicProject)
        {
            ushort valueInt;
            var success = ReadLiveRegisterValue(StatusRegisters["VERCTRL12"].RegisterNumber, false, out valueInt);
            // Only bit 0 is examined, and the out value is set whether or not the read succeeded.
            isPublicProject = (valueInt & 0x0001) == 1;
            return success;
        }

        /// <summary>
        /// Reads ChecksumLength / 2 connection registers starting at CHKSUM and compares their
        /// bytes with the first ChecksumLength bytes of the compiled checksum, so a ChecksumLength
        /// of 8 compares four registers. In simulation the comparison is skipped unless
        /// userTriggered is set.
        /// </summary>
        private bool MatchCompileMd5(bool userTriggered = false)
        {
            if (CommunicationEngine.IsSimulationActive && !userTriggered)
            {
                return true;//don't check for compile md5 in simulation 
            }
            byte[] driveChecksum;
            return (ReadContinuousLiveRegisterValues(StatusRegisters["CHKSUM"].RegisterNumber, true, DriveModel.ChecksumLength / 2, out driveChecksum)
                        && driveChecksum.SequenceEqual(TruncateChecksum()));
        }

        /// <summary>
        /// A successful CPU load read counts as connected. A missing DRVCPULOAD key, a timeout or
        /// an index error counts as not connected, and other exceptions reach the caller.
        /// </summary>
        private bool CheckDriveConnection()
        {
            // Try reading live value, read may fail because of COM Error if comm cable is disconnected
            if (StatusRegisters.ContainsKey("DRVCPULOAD"))
            {
                try
                {
                    int value;
                    return ReadLiveMonitorParameterValue(StatusRegisters["DRVCPULOAD"], out value);
                }
                catch (ConnectionTimeoutException) { }
                catch(IndexOutOfRangeException) { }
            }
            return false;
        }

        /// <summary>
        /// Reads ProductCodeLength registers from PRODCODE as two ASCII characters per register,
        /// high byte first, so a register holding 0x4142 gives "AB". ProductCode and Platform
        /// change only when every register read succeeds, and the platform defaults to 1 when
        /// DWEZPLTFRM is absent. Errors are logged and leave both values unchanged.
        /// </summary>
        private void LoadProductCodeAndPlatform()
        {
            try
            {
                var drivePlatform = 1;
                if (StatusRegisters.ContainsKey("DWEZPLTFRM"))
                {
                    ReadLiveMonitorParameterValue(StatusRegisters["DWEZPLTFRM"], out drivePlatform);
                }

                var successReadProdCode = true;
                var productCode16Bit = new ushort[DriveModel.ProductCodeLength];
                var startAddress = StatusRegisters["PRODCODE"].RegisterNumber;

                for (int i = 0; i < DriveModel.ProductCodeLength; i++)
                {
                    successReadProdCode &= ReadLiveRegisterValue(startAddress + i, false, out productCode16Bit[i]);
                }

                if (successReadProdCode)
                {
                    byte[] productCode16BitAsBytes = new byte[(productCode16Bit.Length) * 2];
                    Buffer.BlockCopy(productCode16Bit, 0, productCode16BitAsBytes, 0, productCode16BitAsBytes.Length);

                    // Buffer.BlockCopy keeps the host byte order, so on a little-endian host each
                    // pair is swapped to put the high byte first.
                    if (BitConverter.IsLittleEndian)
                    {
                        for (int i = 0; i < productCode16BitAsBytes.Length; i += 2)
                        {
                            byte temp = productCode16BitAsBytes[i];
                            productCode16BitAsBytes[i] = productCode16BitAsBytes[i + 1];
                            productCode16BitAsBytes[i + 1] = temp;
                        }
                    }

                    // ASCII decoding turns any byte above 127 into '?'.
                    ProductCode = Encoding.ASCII.GetString(productCode16BitAsBytes);
                    Platform = drivePlatform;
                }
            }
            catch (Exception ex)
            {
                EventLog.LogError(string.Format("An error occurred while retrieving the product code and platform version from the drive: {0}", ex));
            }
        }

        /// <summary>
        /// The model replaces the current one only when its product code equals the code read from
        /// the drive; Platform takes the model's value in both cases.
        /// </summary>
        public void UpdateDriveStateModel(DriveModel driveModel)
        {
            if (driveModel.ProductCode == ProductCode)
            {
                DriveModel = driveModel;
            }
            Platform = driveModel.DwezPlatform;
        }

        /// <summary>
        /// Simulation passes without a read. Otherwise the product codes must be equal and the
        /// model's platform must not be above the drive's: model 2 on drive 3 passes, and model 3
        /// on drive 2 fails.
        /// </summary>
        public bool CheckProductSupport()
        {
            if (CommunicationEngine.IsSimulationActive)
            {
                //can always connect to simulations
                return true;
            }
            // Load product code and platform version from device, before checking product support.
            LoadProductCodeAndPlatform();

            return DriveModel.ProductCode == ProductCode && DriveModel.DwezPlatform <= Platform;
        }

        /// <summary>
        /// True only when DWEZEN holds the model's enable value; a missing key or any other
        /// exception gives false.
        /// </summary>
        private bool GetDwezEnabled()
        {
            try
            {
                ushort dwezEnableValue;
                ReadLiveParameterValue(StatusRegisters["DWEZEN"], false, out dwezEnableValue);
                return DriveModel.EnableValue == dwezEnableValue;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Any non-zero PROGEN value counts as enabled, and so does an exception, in which case the
        /// download still tries to disable the program.
        /// </summary>
        private bool IsDwezEnabled()
        {
            // Check if DWPROGEN is enabled
            try
            {
                ushort dwProgRunningValue = 0;
                ReadLiveParameterValue(StatusRegisters["PROGEN"], false, out dwProgRunningValue);
                return dwProgRunningValue != 0;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Writes 0 to PROGEN without an enter command; DownloadInternal sends the enter itself.
        /// </summary>
        private bool DisableDwezProgram()
        {
            try
            {
                return WriteParameterValue(StatusRegisters["PROGEN"], false, 0) == WriteParameterResult.Success;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool WriteRegisterValue(int register, bool isConnectionParameter, ushort value)
        {
            // Write new value to drive
            return CommunicationEngine.SetRegisterValue(register, isConnectionParameter, value);
        }

        /// <summary>
        /// The length is in bytes and must be non-zero and equal to data.Length; otherwise nothing
        /// is written.
        /// </summary>
        private bool WriteContinuousRegisterValues(int startRegisterAddress, uint length, bool areConnectionParameters, byte[] data)
        {
            if (length == 0 || data.Length != length)
                return false;
            return CommunicationEngine.SetContinuousRegisterValues(startRegisterAddress, areConnectionParameters, data);
        }

        /// <summary>
        /// Sends 0 to ROMENTER up to four times until a write succeeds. Except in simulation, it
        /// sleeps after each attempt for the enum value taken as milliseconds, so the 5000 ms delay
        /// can hold the caller for up to 20 s.
        /// </summary>
        private bool WriteEnterCommand(Enums.WriteEnterDelay delay)
        {
            _writeEnterCommandInProgress = true;

            var success = false;
            try
            {
                // Retry write enter multiple times until we get a successful write enter
                for (int i = 0; i <= 3 && !success; i++)
                {
                    success = WriteRegisterValue(StatusRegisters["ROMENTER"].RegisterNumber, false, 0);
                    if (!CommunicationEngine.IsSimulationActive)
                        Thread.Sleep((int)delay);
                }
                return success;
            }
            finally
            {
                _writeEnterCommandInProgress = false;
            }
        }

        /// <summary>
        /// A null or empty list matches, and a failed read is a mismatch. A hidden parameter
        /// matches when the drive holds its hidden value or its current value read as signed. A
        /// visible one matches on the unsigned or the signed reading, so a current value of -1
        /// matches 0xFFFF.
        /// </summary>
        private bool MatchRelatedParameters()
        {
            if (RelatedParameters == null || RelatedParameters.Count == 0)
                return true;
            foreach (var parameter in RelatedParameters)
            {
                ushort value;
                if (ReadLiveRegisterValue(parameter.RegisterNumber, false, out value))
                {
                    if (parameter.IsHidden)
                    {
                        if ((parameter.HiddenSetValue != value) && (parameter.CurrentValue != (short)value))
                            return false;
                    }
                    else if (parameter.CurrentValue != value)
                    {
                        if (parameter.CurrentValue != (short)value)
                            if (parameter.CurrentValue != value)
                                return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Throws if StatusRegisters has no SCANTIME entry.
        /// </summary>
        public int GetDefaultScantime()
        {
            return StatusRegisters["SCANTIME"].DefaultValue;
        }

        /// <summary>
        /// Copies the drive's CTRLMTD and REGION values into the parameter engine. It returns false
        /// if either register is missing from StatusRegisters or if either engine update fails; the
        /// value left by each read is used whether or not the read succeeded.
        /// </summary>
        public bool ResetSpecialParameters()
        {
            var success = true;

            // Checks to make sure the default values are loaded
            StatusRegisters.TryGetValue("CTRLMTD", out IParameter controlMethod);
            if (controlMethod == null)
                return false;

            ushort controlMethodValue;
            ReadLiveParameterValue(controlMethod, false, out controlMethodValue);
            success &= ParameterEngine.SetParameterValue(controlMethod.Name, controlMethodValue);

            StatusRegisters.TryGetValue("REGION", out IParameter region);
            if (region == null)
                return false;

            ushort regionValue;
            ReadLiveParameterValue(region, false, out regionValue);
            success &= ParameterEngine.SetParameterValue(region.Name, regionValue);

            return success;
        }

        /// <summary>
        /// Reads the related parameters in parallel and stores each value in CurrentValue and the
        /// parameter engine; a failed read or store makes the result false. Progress: 3 related and
        /// 7 connection parameters give a share of 100 * 3 / 10 = 30, and each read raises 30 / 3 =
        /// 10.
        /// </summary>
        public bool UploadRelatedParameters()
        {
            double downloadProgressFraction = ((double)STATE_MACHINE_INTERVAL * RelatedParameters.Count)
                                     / ((double)RelatedParameters.Count + ConnectionParameters.Count);
            var uploadSuccess = true;
            // The shared result flag is only ever set to false, so one failure makes the result
            // false whatever the completion order.
            Parallel.ForEach(RelatedParameters, relatedParameter =>
             {
                 ushort value;
                 if (ReadLiveRegisterValue(relatedParameter.RegisterNumber, false, out value))
                 {
                     relatedParameter.CurrentValue = value;

                     if (!ParameterEngine.SetParameterValue(relatedParameter.Name, relatedParameter.CurrentValue))
                     {
                         uploadSuccess = false;
                     }
                     EventHelper.FireEvent(this, DownloadProgressChanged, (1.0 / RelatedParameters.Count) * downloadProgressFraction);
                 }
                 else
                 {
                     uploadSuccess = false;
                 }
             });
            return uploadSuccess;
        }

        /// <summary>
        /// Writes the related parameters one register at a time, using the hidden value for hidden
        /// ones, and stops at the first failure. An invalid parameter is not written; its drive
        /// value is read back into CurrentValue and the parameter engine instead. Progress per
        /// parameter is computed as in UploadRelatedParameters.
        /// </summary>
        private bool WriteRelatedParameters()
        {
            if (RelatedParameters == null)
                return false;
            double downloadProgressFraction = ((double)STATE_MACHINE_INTERVAL * RelatedParameters.Count)
                                     / ((double)RelatedParameters.Count + ConnectionParameters.Count);
            foreach (var parameter in RelatedParameters)
            {
                //If the list has an empty parameter name, do not write to the drive
                if (parameter.IsValid())
                {
                    var value = (parameter.IsHidden ? parameter.HiddenSetValue : parameter.CurrentValue);
                    if (!WriteRegisterValue(parameter.RegisterNumber, false, (ushort)value))
                    {
                        return false;
                    }
                }
                else
                {
                    ushort validValue;
                    ReadLiveRegisterValue(parameter.RegisterNumber, false, out validValue);
                    // The lookup updates the first related parameter with this name.
                    RelatedParameters.First(r => r.Name == parameter.Name).CurrentValue = validValue;
                    if (!ParameterEngine.SetParameterValue(parameter.Name, validValue))
                    {
                        return false;
                    }
                }
                EventHelper.FireEvent(this, DownloadProgressChanged, (1.0 / RelatedParameters.Count) * downloadProgressFraction);
            }
            return true;
        }

        /// <summary>
        /// Resolves the connectors to register/value pairs, writes them in blocks in ascending
        /// register order and then writes the termination registers. Returns false when there are
        /// no connectors or a block write fails; two connectors that resolve to the same register
        /// make Dictionary.Add throw.
        /// </summary>
        private bool WriteConnectionParameters(bool isProgramOnlyDownload)
        {
            if (ConnectionParameters.Count > 0)
            {
                // With isProgramOnlyDownload set, the related parameters get no share, so the
                // connector blocks fill the whole 100.
                double downloadProgressFraction = ((double)STATE_MACHINE_INTERVAL * ConnectionParameters.Count)
                                     / ((double)(isProgramOnlyDownload ? 0 : RelatedParameters.Count)
                                     + ConnectionParameters.Count);

                var allConnectionParameters = new Dictionary<int, ushort>();
                foreach (var connection in ConnectionParameters)
                {
                    allConnectionParameters.Add(ParameterEngine.GetParameterInfo(connection.ParameterId).RegisterNumber, (ushort)connection.RegisterValue);
                }

                allConnectionParameters = allConnectionParameters.OrderBy(t => t.Key).ToDictionary(a => a.Key, a => a.Value);
                // GetRegisterGroups splits the sorted register numbers into the blocks written one
                // at a time below.
                var registerGroups = GetRegisterGroups(allConnectionParameters.Keys.ToList());

                foreach (var group in registerGroups)
                {
                    var groupedParameters = new List<ushort>();
                    // Swap the bytes when adding to list of data to write
                    groupedParameters.AddRange(
                        allConnectionParameters.Where(
                            t => t.Key >= group.StartAddress && t.Key <= group.EndAddress)
                                               .Select(a => a.Value));

                    //Convert 16 bit list to array of bytes with 16 (8 bits but hidden) bits per value each, resulting in half size compared to 8 bits per value.
                    //The array filling starts from the from right to left, but each value uses the bit order from right to left
                    var messageStorage = new byte[0];
                    foreach (var value in groupedParameters)
                    {
                        // BitConverter gives the low byte first on a little-endian host, so
                        // Reverse puts the high byte first: 0x1234 is sent as 12 34.
                        var valueInBytes = BitConverter.GetBytes(value);
                        // Done to get data in correct order, compared to drive internal structure
                        messageStorage = messageStorage.Concat(valueInBytes.Reverse()).ToArray();
                    }
                    // A failed block write fails the whole write.
                    if (!WriteContinuousRegisterValues(group.StartAddress, (uint)messageStorage.Length, true, messageStorage))
                    {
                        return false;
                    }
                    // Each block raises an equal part of the connector share, so 4 blocks with a
                    // share of 70 raise 17.5 each.
                    EventHelper.FireEvent(this, DownloadProgressChanged, (1.0 / registerGroups.Count) * downloadProgressFraction);
                }

                // NOTE: Termination register must be the last value in the list to align with compiled programs on the drive
                return WriteTerminationParameters();
            }
            return false;
        }

        /// <summary>
        /// Writes zero to the two registers after the register of the connector with the highest
        /// connection number, for example 501 and 502 when that connector sits at 500; these writes
        /// send no enter command.
        /// </summary>
        private bool WriteTerminationParameters()
        {
            if (ConnectionParameters.Count > 0)
            {
                // Write termination parameter last
                var lastConnectionParameter = ConnectionParameters.OrderBy(c => c.ConnectionNumber).Last();
                var connectionParamterInfo = ParameterEngine.GetParameterInfo(lastConnectionParameter.ParameterId);
                // The || stops after the first failed write, so the second register is then left
                // untouched.
                if (WriteParameterValue(connectionParamterInfo.RegisterNumber + 1, true, 0) !=
                    WriteParameterResult.Success
                    || WriteParameterValue(connectionParamterInfo.RegisterNumber + 2, true, 0) !=
                    WriteParameterResult.Success)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// SWID is written on the connection register path.
        /// </summary>
        private bool WriteProgramId()
        {
            // Program Id - Write Program Id changes from high to low
            return WriteRegisterValue(StatusRegisters["SWID"].RegisterNumber, true, (ushort)SoftwareId);
        }

        /// <summary>
        /// Succeeds without writing when either register is missing; otherwise CUSTNO is attempted
        /// only after the USERID write succeeds.
        /// </summary>
        private bool WriteUserIdAndCustNo()
        {
            // Write only if project has UserID and CustNo registers
            return (!StatusRegisters.ContainsKey("USERID") || !StatusRegisters.ContainsKey("CUSTNO")
                    || WriteRegisterValue(StatusRegisters["USERID"].RegisterNumber, true, (ushort) (UserId/100000))
                    && WriteRegisterValue(StatusRegisters["CUSTNO"].RegisterNumber, true, (ushort) (UserId%100000)));
        }

        /// <summary>
        /// Succeeds without writing when SCANTIME is missing; the value is written without an enter
        /// command.
        /// </summary>
        private bool WriteScanTime()
        {
            // Write only if scan time register exists
            return !StatusRegisters.ContainsKey("SCANTIME") || WriteParameterValue(StatusRegisters["SCANTIME"], false, ScanTime) == WriteParameterResult.Success;
        }

        /// <summary>
        /// A null checksum skips the write and counts as success. Otherwise ChecksumLength bytes go
        /// to the connection registers starting at CHKSUM, the same range that MatchCompileMd5
        /// reads.
        /// </summary>
        private bool WriteCompileMd5()
        {
            if (CompiledCheckSum != null)
            {
                return WriteContinuousRegisterValues(StatusRegisters["CHKSUM"].RegisterNumber, DriveModel.ChecksumLength, true, TruncateChecksum());
            }
            return true;
        }

        /// <summary>
        /// The groups are built before the state changes, so the next MonitoringDrive tick reads
        /// the new layout.
        /// </summary>
        private void SetDriveStateMonitoring()
        {
            // The register numbers come from the CONMON parameters stored in LiveDataMonitor.
            MonitoringRegisterGroups = GetRegisterGroups(LiveDataMonitor.Values.Select(s => s.RegisterNumber).ToList());
            driveState = DriveState.MonitoringDrive;
        }

        /// <summary>
        /// The brief Uninitialized state keeps the polling loop out of the MonitoringDrive case
        /// while the placeholders are written.
        /// </summary>
        private void ExitDriveStateMonitoring()
        {
            driveState = DriveState.Uninitialized;
            ClearLiveDataMonitor();
            driveState = DriveState.Idle;
        }

        /// <summary>
        /// Determines how many connections the drive supports.
        /// </summary>
        private int GetNoOfSupportedConnections()
        {
            // If the last connection register exists, then the drive supports all connections.
            int tempOut;
            // The largest number in a CONn key becomes the upper bound, and the key's first run of
            // digits is parsed, so CON16 gives 16. If that register reads, the drive supports all
            // connections; otherwise a binary search finds the highest readable one.
            var maxConnectionRegisterNum = StatusRegisters.Where(s => Regex.IsMatch(s.Key, @"CON[0-9]+")).Max(c => { return (int.TryParse(Regex.Match(c.Key, @"\d+").Value, out tempOut)) ? tempOut : 0; });
            ushort value;
            var registerParam = StatusRegisters["CON" + maxConnectionRegisterNum];
            if (ReadLiveRegisterValue(registerParam.RegisterNumber, false, out value, true))
            {
                return maxConnectionRegisterNum;
            }
            return SupportedConnectionsBinarySearch(0, maxConnectionRegisterNum);
        }

        /// <summary>
        /// Finds the highest readable CONn between start and end, relying on registers being
        /// readable up to some number and not beyond it. Each step reads the midpoint and keeps the
        /// upper or lower half; when the midpoint equals end it returns without a read. With CON16
        /// unreadable and CON0 to CON9 readable: (0,16) mid 8 reads, (9,16) mid 12 fails, (9,11)
        /// mid 10 fails, and (9,9) returns 9. An end below start returns 0, and every visited CONn
        /// must exist in StatusRegisters.
        /// </summary>
        public int SupportedConnectionsBinarySearch(int start, int end)
        {
            var midPoint = (start + end) / 2;
            if (end < start) //no connection registers
            {
                return 0;
            }
            ushort value;
            var registerParam = StatusRegisters["CON" + midPoint];


            if (midPoint == end)
            {
                return midPoint;
            }
            if (ReadLiveRegisterValue(registerParam.RegisterNumber, false, out value, true))
            {
                return SupportedConnectionsBinarySearch(midPoint + 1, end);
            }
            return SupportedConnectionsBinarySearch(start, midPoint - 1);
        }

        /// <summary>
        /// Groups the register addresses into contiguous number groups.
        /// </summary>
        private List<RegisterGroup> GetRegisterGroups(List<int> registerList)
        {
            // Sorts the caller's list in place, then starts a new group whenever the next register
            // is more than two past the last one. Registers 10, 12, 14, 20 and 22 give the groups
            // 10 to 14 and 20 to 22; an empty list gives no groups.
            var registerGroups = new List<RegisterGroup>();

            if (registerList.Count > 0)
            {
                registerList.Sort();
                var tempRegisterList = registerList.ToList();

                var lastRegisterAddress = tempRegisterList[0];
                var activeRegisterGroup = new RegisterGroup { StartAddress = tempRegisterList[0], EndAddress = -1 };
                for (int i = 1; i < tempRegisterList.Count; i++)
                {
                    // Monitors take two registers each, so a step of two keeps consecutive
                    // monitors in one group.
                    if (tempRegisterList[i] <= lastRegisterAddress + 2)
                    {
                        lastRegisterAddress = tempRegisterList[i];
                    }
                    else // Split the register into another group
                    {
                        activeRegisterGroup.EndAddress = lastRegisterAddress;
                        registerGroups.Add(new RegisterGroup
                        {
                            StartAddress = activeRegisterGroup.StartAddress,
                            EndAddress = activeRegisterGroup.EndAddress
                        });
                        lastRegisterAddress = tempRegisterList[i];
                        activeRegisterGroup.StartAddress = lastRegisterAddress;
                        activeRegisterGroup.EndAddress = -1;
                    }

                }

                // Last register in app list
                activeRegisterGroup.EndAddress = tempRegisterList[tempRegisterList.Count - 1];
                // The open group is closed with the highest register and added last.
                registerGroups.Add(activeRegisterGroup);
            }
            return registerGroups;
        }

        /// <summary>
        /// Reads one group as monitors of two registers each: start 100 and end 104 give (104 - 100
        /// + 2) / 2 = 3 monitors over six registers. A failed read reports connection loss if the
        /// state was MonitoringDrive, disconnects, sets Offline and returns the zero-filled array.
        /// </summary>
        private int[] ReadLiveMonitoringRegisterGroupData(RegisterGroup group)
        {
            var startAddress = group.StartAddress;
            // {0,1} {2,3} {4,5 } would be 6 registers used, but only 3 monitors
            var noOfMonitors = ((group.EndAddress - startAddress + 2) / 2);
            int[] monitors;
            if (!ReadContinuousLiveMonitorValues(startAddress, noOfMonitors, out monitors))
            {
                // Failed to read monitoring data, set drive to offline and clear all data.
                if (driveState == DriveState.MonitoringDrive)
                {
                    NotifyConnectionLost();
                }
                // The disconnect and the Offline state are applied even when the state had already
                // changed; only the notification depends on it.
                CommunicationEngine.Disconnect();
                driveState = DriveState.Offline;
                MonitoringModeEnabled = false;
                ClearLiveDataMonitor();
            }
            return monitors;
        }

        /// <summary>
        /// Writes the placeholder to every link, including links that never received a value.
        /// </summary>
        private void ClearLiveDataMonitor()
        {
            if (LiveDataMonitor != null)
            {
                foreach (var liveData in LiveDataMonitor)
                {
                    liveData.Key.LiveData = "xxx.xx%";//Previously, the connection would turn empty, now it stays as 0.00% which doesn't look pretty, changed it to xxx.xx% just like how it was before.
                }
            }
        }

        /// <summary>
        /// Copies the first ChecksumLength bytes of the compiled checksum; Array.Copy throws if
        /// ChecksumLength exceeds the stored array's length.
        /// </summary>
        private byte[] TruncateChecksum()
        {
            var truncatedBytes = new byte[DriveModel.ChecksumLength];
            Array.Copy(CompiledCheckSum, truncatedBytes, DriveModel.ChecksumLength);
            return truncatedBytes;
        }
    }
}
