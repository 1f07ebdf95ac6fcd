/*
 * Handles the programming screen's drive connection and project compilation. ConnectToDrive takes
 * one of two paths. With no project open, it loads database names and platforms from the drive
 * models directory, picks the highest platform, and sets up the database and parameter engines.
 * With a project open, it builds the monitored parameter map and compiles every page. It only
 * calls DriveStateEngine.Connect when the compilation status is CompiledSuccessfully, and if the
 * drive reports an unsupported platform it falls back to one the drive accepts. Compile builds
 * per-page block groups, pre-compiles them, compiles connections and then saves the compiled data
 * with a filtered set of parameters.
 */
using DmcLib.Threading;
using DriveWorksEZ;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;
using DriveWorksEZ.Core;
using DriveWorksEZ.CustomControls;
using DriveWorksEZ.Enums;
using DriveWorksEZ.Models;
using DriveWorksEZ.Popups;
using DriveWorksEZ.UIHelperClasses;
using DriveWorksEZ.Utilities;
using DriveWorksEZ.Utilities.Networking;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using TelerikDocking = Telerik.Windows.Controls;

namespace DriveWorksEZ.Screens
{
    public partial class ProgrammingViewModel : ScreenViewModel
    {
        #region Connection Management

        /// <summary>
        /// The project state is read once and reused for three things: choosing the set-up path,
        /// filling the connection properties, and refusing simulation.
        /// </summary>
        private void ConnectToDrive()
        {
            CommunicationSetupViewModel?.Initialize(); // if it's from menu bar then this won't have been called
            var isProjectClosed = !Session.IsProjectOpen;

            if (isProjectClosed)
            {
                // Each database name found in the drive models directory feeds the platform
                // collection, which is later looked up by drive series.
                Session.DatabaseNames = DatabaseEngine.GetAvailableDatabases(Directories.GetAppDriveModelsDirectoryPath()).ToList();
                Session.PlatformCollection = DatabaseEngine.GetAvailablePlatforms(Session.DatabaseNames, Directories.GetAppDriveModelsDirectoryPath());  // get available platforms from database names

                SelectLatestPlatform();

                InitializeConnectionProperties();    // Currently it just makes calls to support project not being open
            }
            else
            {
                InitializeDriveStateEngine();
                Compile();   // Compile always happens on connection to the drive
            }

            // On the closed-project path this status is set by InitializeConnectionProperties
            // rather than by a compile.
            if (CompilationStatus == CompilationStatus.CompiledSuccessfully)
            {
                ConnectionInitializationProperties properties = new ConnectionInitializationProperties
                {
                    ConnectionMethod = CommunicationSetupViewModel.ConnectionMethod,
                    SelectedComPort = CommunicationSetupViewModel.SelectedComPort,
                    BaudRate = CommunicationSetupViewModel.BaudRate,
                    DeviceAddress = CommunicationSetupViewModel.DeviceAddress,
                    Timeout = CommunicationSetupViewModel.Timeout,
                    DeviceIpAddress = NetworkAdapterInfo.GetAdapterAddress(CommunicationSetupViewModel.DeviceAdapterId),
                    DriveIpAddress = CommunicationSetupViewModel.DriveIpAddress,
                    IsRetry = false,
                    IsProjectClosed = isProjectClosed,
                    DriveSeries = CommunicationSetupViewModel.DriveSeries,
                    Platform = CommunicationSetupViewModel.Platform ?? "1"
                };

                // Simulation needs an open project, so this returns before connecting and leaves
                // IsConnected unchanged.
                if (properties.ConnectionMethod == ConnectionMethod.Simulation && isProjectClosed)   // if simulation is selected and the project is closed
                {
                    Notify(NotificationPopupType.ProjectNotLoadedForSimulation);
                    return;
                }

                ConnectResult connectResult;

                // Only UnauthorizedAccessException and IOException are caught. Both become Failure
                // after showing the exception message, and any other exception propagates to the
                // caller.
                try { connectResult = DriveStateEngine.Connect(properties, AllUsers()); } // everything that should be done to connect to the drive should go here
                catch (UnauthorizedAccessException authEx)
                {
                    connectResult = ConnectResult.Failure;
                    System.Windows.MessageBox.Show(authEx.Message);
                } 
                catch (IOException ioEx)
                {
                    connectResult = ConnectResult.Failure;
                    System.Windows.MessageBox.Show(ioEx.Message);
                }

                // Any result other than Success clears IsConnected, including
                // PlatformNotSupported, which is re-evaluated below.
                IsConnected = connectResult == ConnectResult.Success;

                if (connectResult == ConnectResult.PlatformNotSupported)
                {
                    // After the platform is adjusted, the verification result replaces the
                    // connection state set above.
                    SelectSupportedConnectionPlatform();

                    IsConnected = DriveStateEngine.VerifyConnection(AllUsers(), isProjectClosed) == ConnectResult.Success;
                }

                if(IsConnected && !isProjectClosed)
                {
                    if (CommunicationEngine.IsSimulationActive)
                    {
                        // Parameters are downloaded before the simulated values are written. If a
                        // reset already started the simulation, the start is skipped once and the
                        // flag is cleared, so the next connection starts it again.
                        Download(DownloadOption.ParametersOnly, true);
                        WriteCurrentSimulatedValues();

                        if (!SimulationResetInvoked)
                        {
                            SimulationStart();
                        }
                        else
                        {
                            SimulationResetInvoked = false;
                        }
                    }

                    // The engine's returned value becomes the monitoring state.
                    MonitorActive = DriveStateEngine.SetMonitoringMode(false, AllUsers(), false); // wait until success and check if monitoring is already active

                    if(DriveStateEngine.IsDriveRunning())
                    {
                        ConnectWhileDriveRunning();
                    }
                }

                FirePropertyChanged(nameof(MemoryUsage));
            }
            else
            {
                Notify(NotificationPopupType.CompilationFailed);
            }
        }

        /// <summary>
        /// When the engine reports it cannot connect to a running drive, this disconnects rather
        /// than staying half-connected.
        /// </summary>
        private void ConnectWhileDriveRunning()
        {
            var result = DriveStateEngine.ConnectWhileDriveRunning();

            if(!result)
            {
                DisconnectFromDrive(); // will show cannot connect if while task is shouldn't be performed
            }
        }

        private void WriteCurrentSimulatedValues()
        {
            // Collects the block models from every page, including unused subroutine pages.
            // Distinct is deferred, so the query is re-run for each template block tested below.
            var shapesInUse = Pages.SelectMany(p => p.GraphSource.InternalItems).OfType<BlockModel>().Distinct();

            // Only template blocks that are placed on some page and are comm ports get a value.
            foreach (var templateblock in TemplateBlocks.Where(tb => shapesInUse.Any(sh => sh.TemplateBlock.Id == tb.Id)).Where(tb => tb.IsCommPort))
            {
                var output = templateblock.OutputPorts.FirstOrDefault();

                if (output != null)
                {
                    // Logic block values are written as integers, while other values are scaled by
                    // 100 first. For example, a simulated value of 12.34 is written as 1234.
                    var valueToWrite = templateblock.IsLogicBlock ? Convert.ToInt32(templateblock.SimulatedValue) : Convert.ToInt32(templateblock.SimulatedValue * 100);
                    CommunicationEngine.SetSimulatedValue(output.Value, valueToWrite);
                }
            }
        }

        /// <summary>
        /// Builds the same monitored parameter map as InitializeConnectionProperties, then hands it
        /// to the drive state engine together with the drive model.
        /// </summary>
        private void InitializeDriveStateEngine()
        {
            var driveModel = DatabaseEngine.GetDriveModelInfo();
            var monitoredParams = new Dictionary<string, IParameter>();

            foreach (var parameter in DatabaseEngine.GetStatusParameterNames())
            {
                // A numeric value is treated as a raw register: "2010" becomes a RegularParameter
                // with RegisterNumber 2010. Any other value is looked up by name through
                // ParameterEngine.
                if (int.TryParse(parameter.Value, out int reg))
                {
                    monitoredParams.Add(parameter.Key, new RegularParameter { RegisterNumber = reg });
                }
                else
                {
                    monitoredParams.Add(parameter.Key, ParameterEngine.GetParameterInfo(parameter.Value));
                }
            }

            DriveStateEngine.Initialize(driveModel, monitoredParams);            
        }

        private void SelectLatestPlatform()
        {
            Session.PlatformCollection.TryGetValue(CommunicationSetupViewModel.DriveSeries, out var validPlatforms); // try to obtain valid platforms list, if fails use previously selected platform

            // MaxBy(int.Parse) compares the platforms as numbers, so from "9" and "10" it picks
            // "10". A string comparison would have picked "9".
            CommunicationSetupViewModel.Platform = validPlatforms?.MaxBy(int.Parse) ?? CommunicationSetupViewModel.Platform;   // get latest valid platform
        }

        /// <summary>
        /// Finds the newest platform that is not above the drive's own platform. For example, with
        /// valid platforms "3", "5" and "7" and a drive platform of 6, the descending list 7, 5, 3
        /// yields 5.
        /// </summary>
        private void SelectSupportedConnectionPlatform()
        {
            var drivePlatform = DriveStateEngine.RetrieveDwezPlatformFromDrive();
            var currentDriveVersion = DriveStateEngine.GetDriveModel();
            var originalSelectedPlatform = CommunicationSetupViewModel.Platform;

            Session.PlatformCollection.TryGetValue(CommunicationSetupViewModel.DriveSeries, out var validPlatforms);  // try to obtain valid platforms list, if fails use previously selected platform

            var platforms = validPlatforms?.Select(s => Convert.ToInt32(s)).OrderByDescending(s => s).ToList();  // get latest valid platform

            // When a list exists but nothing qualifies, FirstOrDefault yields 0 rather than null.
            var platform = platforms?.FirstOrDefault(a => a <= drivePlatform);    // first platform compatible with the drive's platform

            // A platform of 0 or null keeps the user's original selection in the setup view.
            CommunicationSetupViewModel.Platform = (platform ?? 0) > 0 ? platform.ToString() : originalSelectedPlatform;   // get latest valid platform
            // The drive model still records 0 when no match was found, even though the setup view
            // keeps its original platform.
            currentDriveVersion.DwezPlatform = platform ?? 0; // the platform will be set to the first one in the platform list that is at or below the drive's platforms.

            // The updated model reaches the engine before the caller runs VerifyConnection.
            DriveStateEngine.UpdateDriveStateModel(currentDriveVersion);
        }

        /// <summary>
        /// Used on the no-project path. It initializes the database engine for the chosen series
        /// and platform, then the parameter engine with the model's parameter DLL. Setting
        /// CompiledSuccessfully is what lets ConnectToDrive go on to connect. If either
        /// initialization fails, it shows a notification and leaves the status untouched.
        /// </summary>
        private void InitializeConnectionProperties()
        {
            CommunicationSetupViewModel.Initialize(); // if it's from menu bar then this won't have been called

            if (DatabaseEngine.Initialize(Directories.GetAppDriveModelsDirectoryPath(), CommunicationSetupViewModel.DriveSeries, CommunicationSetupViewModel.Platform))
            {
                var driveModelInfo = DatabaseEngine.GetDriveModelInfo();

                // If there is no model info, a null DLL name is passed.
                if (ParameterEngine.Initialize(DatabaseEngine.GetDriveModelDirectory(), driveModelInfo?.ParameterDllName))
                {
                    var monitoredParams = new Dictionary<string, IParameter>();

                    foreach(var parameter in DatabaseEngine.GetStatusParameterNames())
                    {
                        if(int.TryParse(parameter.Value, out int reg))
                        {
                            monitoredParams.Add(parameter.Key, new RegularParameter {  RegisterNumber = reg});
                        }
                        else
                        {
                            monitoredParams.Add(parameter.Key, ParameterEngine.GetParameterInfo(parameter.Value));
                        }
                    }

                    DriveStateEngine.Initialize(driveModelInfo, monitoredParams);

                    CompilationStatus = CompilationStatus.CompiledSuccessfully;
                }
                else
                {
                    Notify(NotificationPopupType.ConnectionCantConnectToHardAndSoftParameters);
                }
            }
            else
            {
                Notify(NotificationPopupType.ConnectionCantConnectToHardAndSoftParameters);
            }
        }

        /// <summary>
        /// Returns the simulation DLL only when the selected connection method is listed for the
        /// model and is Simulation. An unlisted method falls back to ParameterDllName.
        /// </summary>
        private string GetDllName(DriveModel driveModelInfo)
        {
            var activeConnectionDllName = driveModelInfo.ConnectionMethods.FirstOrDefault(cm => cm.ConnectionMethod == CommunicationSetupViewModel.ConnectionMethod);
            var isSimulation = activeConnectionDllName?.ConnectionMethod == ConnectionMethod.Simulation;
            return isSimulation ? driveModelInfo.ParameterSimulationDllName : driveModelInfo.ParameterDllName;
        }

        private List<string> AllUsers()
        {
            // Union removes duplicates and keeps the secondaries first. For example, secondaries A
            // and B with primary A give A and B, while primary C gives A, B and C.
            return new List<string>(
                (new List<string>(SecondaryUserNames.ToList()).Union(new List<string> { PrimaryUserName })).ToList());
        }

        /// <summary>
        /// Retries the connection with IsRetry set and the project assumed open. DriveSeries and
        /// Platform are not set here, so they keep the property object's defaults. The simulation
        /// is only restarted if it was already Running.
        /// </summary>
        private void ReverifyConnectionToDrive()
        {
            ConnectionInitializationProperties properties = new ConnectionInitializationProperties
            {
                ConnectionMethod = CommunicationSetupViewModel.ConnectionMethod,
                SelectedComPort = CommunicationSetupViewModel.SelectedComPort,
                BaudRate = CommunicationSetupViewModel.BaudRate,
                DeviceAddress = CommunicationSetupViewModel.DeviceAddress,
                Timeout = CommunicationSetupViewModel.Timeout,
                DeviceIpAddress = NetworkAdapterInfo.GetAdapterAddress(CommunicationSetupViewModel.DeviceAdapterId),
                DriveIpAddress = CommunicationSetupViewModel.DriveIpAddress,
                IsRetry = true,
                IsProjectClosed = false,
            };

            IsConnected = DriveStateEngine.Connect(properties, AllUsers()) == ConnectResult.Success;

            if (IsConnected)
            {
                if (CommunicationEngine.IsSimulationActive && SimulationStatus == SimulationStatus.Running)
                {
                    SimulationStart();
                }

                MonitorActive = DriveStateEngine.SetMonitoringMode(false, AllUsers(), false); // wait until success and check if monitoring is already active
            }

            FirePropertyChanged(nameof(MemoryUsage));
        }

        private void DisconnectFromDrive()
        {
            // Disconnect returning true means the link is down. MonitorActive follows IsConnected,
            // so both become true only when the disconnect fails.
            IsConnected = !DriveStateEngine.Disconnect();
            MonitorActive = IsConnected;
        }

        #endregion

        #region Compilation

        private void Compile()
        {
            // Errors and console text from the previous compile are cleared first.
            CompilationErrors.Clear();
            OutputConsole.Clear();

            var blockGroups = new List<BlockGroup>();

            foreach (var p in Pages)
            {
                // Unused subroutine pages are left out of the block groups entirely.
                if (p is SubroutinePage && !IsSubroutineInUse((SubroutinePage)p))
                    continue; // skip compilation for subroutines that are not in use

                var blocks = p.GraphSource.InternalItems.OfType<BlockModel>().ToList(); // (including duplicates just in case, since sets cannot contain duplicates)
                // Links are ordered by their target's position, top to bottom and then left to
                // right. A target at (50,10) comes before one at (10,20).
                var blockLinks = p.GraphSource.InternalLinks.OrderBy(l => l.Target.Position.Y).ThenBy(l => l.Target.Position.X); // sort based on order of execution

                // Each distinct template block on the page is refreshed once before the group is
                // built.
                var blockParameters = blocks.Select(b => b.TemplateBlock).Distinct();

                foreach (var param in blockParameters)
                {
                    UpdateTemplateBlockParameters(param);
                }

                blockGroups.Add(new BlockGroup(p.ID, p is SubroutinePage, blocks, blockLinks));
            }

            OutputConsole.Print(CultureManager.GetLocalizedString("Compile_PreCompile"));
            var compilationErrors = CompilationEngine.PreCompile(blockGroups).ToList();

            // Pre-compile errors stop the run before connection compilation and switch the console
            // to the error tab.
            if (compilationErrors.Any())
            {
                CompilationStatus = CompilationStatus.CompiledWithErrors;
                OutputConsole.Print(string.Format(CultureManager.GetLocalizedString("Compile_PreCompile_Error"), compilationErrors.Count));
                AddCompilationErrors(compilationErrors);
                ConsoleExpanded = true;
                ConsoleSelectedTabIndex = 1;  // set to error tab

                return;
            }

            // The compiler mode falls back to 0 when the session, the project info or its
            // properties are missing.
            var result = CompilationEngine.CompileConnections(blockGroups, MaxAllowedConnections, SelectedScanTime, Session?.ProjectInfo?.Properties?.CompilerMode ?? 0);

            if (result.Successful)
            {
                // Connectors are counted in pairs, so 14 compiled connectors give 7 connections.
                NumConnections = result.CompiledConnectors.Count() / 2;

                CompilationStatus = CompilationStatus.CompiledSuccessfully;
                OutputConsole.Print(CultureManager.GetLocalizedString("Compile_Success"));
                ConsoleExpanded = true;
                ConsoleSelectedTabIndex = 0;

                // The console is only enlarged, never shrunk, to at least 200.
                if (ConsoleHeight.Value < 200) // set to a small default of 200 height if it wasn't expanded
                {
                    ConsoleHeight = new GridLength(200);
                }
            }
            else
            {
                // A failed result can still carry connectors, so the count is updated whenever
                // they are present. The console output tab is shown rather than the error list.
                if(result.CompiledConnectors != null)
                {
                    NumConnections = result.CompiledConnectors.Count() / 2;
                }

                var errorMessage = GetCompliationErrorMessage(result.CompilationErrorType);
                CompilationStatus = CompilationStatus.CompiledWithErrors;
                OutputConsole.Print($"{CultureManager.GetLocalizedString("Compile_Failed")} {errorMessage}");    
                ConsoleExpanded = true;
                ConsoleSelectedTabIndex = 0; // set to console output tab

                return;
            }

            // Gathers the RegularParameters of blocks on every page, including subroutine pages
            // skipped above, and deduplicates them with ParameterEqualityComparer.
            var parameters = Pages.SelectMany(p => p.GraphSource.InternalItems.OfType<BlockModel>()).SelectMany(b => b.TemplateBlock.Parameters.OfType<RegularParameter>()).Distinct(new ParameterEqualityComparer());

            var analogOuputs = DatabaseEngine.GetAnalogOutputs().Where(a => IsAnalogOutputInUse(a.SelectValueString)); // gets a list of analog outputs that are ACTUALLY in use, not all that are defined in the libraries (might not be in use, but still defined)
            // These are the relationships whose analog output parameter does not belong to any
            // in-use analog output.
            var parametersToIgnore = DatabaseEngine.GetAnalogOutputParameterRelationships().Where(a => !analogOuputs.Any(ao => ao.ParameterId == a.AnalogOutputParameterId));

            // A parameter named on either side of an ignored relationship is dropped, unless it is
            // an in-use analog output's own ParameterId. For example, with a relationship of P1 to
            // AO1 where AO1 is unused, both P1 and AO1 are removed.
            parameters = parameters.Where(r => !parametersToIgnore.Any(p => p.ParameterId == r.Name || p.AnalogOutputParameterId == r.Name) || analogOuputs.Any(ao => ao.ParameterId == r.Name));

            OutputConsole.Print(CultureManager.GetLocalizedString("Compile_Saving"));
            // Compilation data is saved only after both compile stages have succeeded.
            DriveStateEngine.SaveCompilationData(result, parameters);
            OutputConsole.Print(CultureManager.GetLocalizedString("Compile_Complete"));

            FirePropertyChanged(nameof(MemoryUsage));
        }

        #endregion
    }
}
