using DriveWorksEZ.Base.Serialize;
using DriveWorksEZ.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace DriveWorksEZ.Base
{
	/// <summary>
	/// Runs the drive jobs: connect, download, monitor, write parameters, erase.
	/// </summary>
	[InheritedExport]
	public interface IDriveStateEngine
	{
		event EventHandler<bool> IsConnectedChanged;

		event EventHandler<NotificationPopupType> NotificationPopupEvent;

		event EventHandler<NotificationPopupEventArgs> CustomNotificationPopupEvent;

		event EventHandler<bool> MonitoringModeEnabledChanged;

		event EventHandler<double> CpuLoadUpdated;

		event EventHandler<double> DownloadProgressChanged;

		event EventHandler<DownloadStage> DownloadDescriptionChanged;

		event EventHandler ConnectionLostEvent;

		event EventHandler ConnectionOpenFailedEvent;

		event EventHandler DifferentProgramDetectedEvent;

		event EventHandler DifferentProgramDetectedForMonitoringEvent;

		event EventHandler DifferentRelatedParametersDetectedEvent;

		event EventHandler DwezIsDisabledEvent;

		void Initialize(DriveModel driveModel, Dictionary<string, IParameter> statusRegisters);

		void Deinitialize(bool completeReset = true);

		void Notify(NotificationPopupType type);

		ConnectResult Connect(ConnectionInitializationProperties connectionProperties, List<string> allUsers);

		ConnectResult VerifyConnection(List<string> allUsers, bool connectWithoutProject = false);

		int GetDrivePlatform();

		DriveModel GetDriveModel();

		int RetrieveDwezPlatformFromDrive();

		bool Disconnect();

		DownloadResult Download(DownloadOption option, bool overwriteProgram);

		decimal GetNoOfConnectionParameters();

		decimal GetMaxSupportedConnections();

		void SetRelatedParameters(IEnumerable<ParameterInfo> relatedParameters);

		void SaveCompilationData(CompilationResult compiledResult, IEnumerable<IParameter> relatedParameters);

		void SetSoftwareId(int softwareId);

		int GetSoftwareId();

		void SetPublicProject(bool? isPublicProject);

		void SetUserId(uint userId);

		string ReadUserIdAndCustNo();

		void SetScanTime(ushort scanTime);

		WriteParameterResult ParameterWrite(IParameter parameter, ushort value);

		bool EraseDriveProgram();

		DownloadParameters GetLoadedDownloadParameters();

		bool SetMonitoringMode(bool downloadComplete, List<string> allUsers = null, bool userTriggered = false);

		bool SetIdleMode();

		bool ConnectWhileDriveRunning();

		void SyncParameterValue(IParameter parameter);

		void ImportDownloadParameters(DownloadParameters downloadParameters);

		DownloadParameters ExportDownloadParameters();

		string GetLastCompileTimeString();

		ProjectSpecialParameters GetProjectSpecialParameters();

		bool IsDriveRunning();

		bool ReadPublicProjectRegister(out bool isPublicProject);

		void UpdateDriveStateModel(DriveModel driveModel);

		int GetDefaultScantime();

		bool ResetSpecialParameters();

		bool UploadRelatedParameters();
	}
}
