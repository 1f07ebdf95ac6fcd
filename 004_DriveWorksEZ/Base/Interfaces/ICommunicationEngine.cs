using DriveWorksEZ.Base.Enums;
using System;
using System.ComponentModel.Composition;

namespace DriveWorksEZ.Base
{
	/// <summary>
	/// Reads and writes the registers of a drive, or of the simulated drive.
	/// </summary>
	[InheritedExport]
	public interface ICommunicationEngine
	{
		/// <summary>
		/// Raised when the list of devices can no longer be read.
		/// </summary>
		event EventHandler CmServerDeviceListNoUnavailableEvent;

		bool IsSimulationActive { get; }

		CommunicationInitializeResult Initialize(ConnectionInitializationProperties connectionProperties);

		void Deinitialize();

		bool Connect(ConnectionInfo connectionInfo);

		bool Disconnect();

		bool GetIsConnected();

		bool GetRegisterValue(int registerAddress, bool isConnectionParameter, out ushort value, bool suppressComErrors);

		bool SetRegisterValue(int registerNumber, bool isConnectionParameter, ushort value);

		bool GetParameterValue(ParameterInfo parameter, bool isConnectionParameter, out ushort value);

		bool SetParameterValue(ParameterInfo parameter, bool isConnectionParameter, ushort value);

		bool GetContinuousRegisterValues(int registerAddress, bool areConnectionParameters, uint noOfRegisters, out byte[] data);

		bool SetContinuousRegisterValues(int startRegisterAddress, bool areConnectionParameters, byte[] data);

		bool StartSimulation(uint numSteps, uint simulationInterval);

		bool StopSimulation();

		bool StepSimulation(uint numSteps, uint simulationInterval);

		void SetSimulatedValue(int portValue, int value);
	}
}
