/*
 * Controls the image state machine through four latches. A command is written as a byte, and the
 * current state, error code and register address are read back as bytes. LoadImageFromEeprom and
 * SaveImageToEeprom follow the same sequence. If the machine is not idle, they send Abort and wait
 * for idle. They then issue the command and wait for idle again. Finally they read the error code.
 * Waiting polls every 0.06 s with a 5 s timeout. Any timeout or any error other than Error_Okay is
 * logged and the method returns false.
 */
using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
	public class ManzanitaImageApi : LogicalMeasHW
	{
		public Latch ml_ApiCommand;
		public Latch ml_CurrentState;
		public Latch ml_ErrorCode;
		public Latch ml_CurrentRegisterAddress;

		public ManzanitaImageApiStates CurrentState
		{
			get
			{
				// The state is read as a single byte and cast to the enum, so a byte with no named
				// state still produces a value.
				byte state = new byte();
				ml_CurrentState.Get(ref state);
				return (ManzanitaImageApiStates)state;
			}
		}

		public ManzanitaImageApiCommands ApiCommand
		{
			set
			{
				// The command is written as a byte, which is why every command value must fit in 8
				// bits.
				ml_ApiCommand.Set((byte)value);
			}
		}

		public PSoCStandardErrorCodes ErrorStatus
		{
			get
			{
				byte error = new byte();
				ml_ErrorCode.Get(ref error);
				return (PSoCStandardErrorCodes)error;
			}
		}


		public byte CurrentRegisterAddress
		{
			get
			{
				byte address = new byte();
				ml_CurrentRegisterAddress.Get(ref address);
				return address;
			}
		}

		public override void Bind(HardwareManager hardwareManager)
		{
			ml_ApiCommand.Bind(hardwareManager);
			ml_CurrentState.Bind(hardwareManager);
			ml_ErrorCode.Bind(hardwareManager);
			ml_CurrentRegisterAddress.Bind(hardwareManager);
		}

		public bool LoadImageFromEeprom()
		{
			double timeoutSeconds = 5;
			// This timer is used only if an abort is needed, and SetDelay starts it with the 5 s
			// limit.
			DelayTimer timeout = new DelayTimer();

			// Make sure there isn't an operation in progress
			if (CurrentState != ManzanitaImageApiStates.Idle)
			{
				// Abort the current operation and restart the timer
				ApiCommand = ManzanitaImageApiCommands.Abort;
				timeout.SetDelay(timeoutSeconds);
				// Polling every 0.06 s against a 5 s limit gives about 83 state reads before this
				// returns false.
				while (CurrentState != ManzanitaImageApiStates.Idle)
				{
					SystemTimer.Tarry(0.06);
					if (timeout.DelayDone())
					{
						insertError(ReportEnumType.LogicError, "ManzanitaImageApi.LoadImageFromEeprom() - Manzanita image " +
							"state machine failed to reach idle state. Cannot execute load operation");
						return false;
					}
				}
			}

			// Execute the load operation
			ApiCommand = ManzanitaImageApiCommands.LoadImageFromEeprom;
				
			// Wait for the state machine to finish its work before starting the timeout
			SystemTimer.Tarry(0.06);
			// The load gets only 0.06 s before the first check. If it is already idle by then, no
			// timeout loop runs.
			if (CurrentState != ManzanitaImageApiStates.Idle)
			{
				timeout = new DelayTimer(timeoutSeconds);
				while (CurrentState != ManzanitaImageApiStates.Idle)
				{
					SystemTimer.Tarry(0.06);
					if (timeout.DelayDone())
					{
						insertError(ReportEnumType.LogicError, "ManzanitaImageApi.LoadImageFromEeprom() - Load " +
							"operation did not complete successfully. Manzanita image state machine failed to reach " +
							"idle state");
						return false;
					}
				}
			}

			// Check for errors
			PSoCStandardErrorCodes error = ErrorStatus;
			// The error code is read only after the machine is idle. "G" formatting prints the
			// enum name, or the number if the code has no name.
			if (error != PSoCStandardErrorCodes.Error_Okay)
			{
				insertError(ReportEnumType.LogicError, "ManzanitaImageApi.LoadImageFromEeprom() - Load operation did not complete successfully. The following error was reported: " +
					error.ToString("G"));
				return false;
			}

			return true;
		}

		public bool SaveImageToEeprom()
		{
			double timeoutSeconds = 5;
			DelayTimer timeout = new DelayTimer();

			// Make sure there isn't an operation in progress
			if (CurrentState != ManzanitaImageApiStates.Idle)
			{
				// Abort the current operation and restart the timer
				ApiCommand = ManzanitaImageApiCommands.Abort;
				// The abort wait here matches the one in LoadImageFromEeprom.
				timeout.SetDelay(timeoutSeconds);
				while (CurrentState != ManzanitaImageApiStates.Idle)
				{
					SystemTimer.Tarry(0.06);
					if (timeout.DelayDone())
					{
						insertError(ReportEnumType.LogicError, "ManzanitaImageApi.SaveImageToEeprom() - Manzanita image " +
							"state machine failed to reach idle state. Cannot execute save operation");
						return false;
					}
				}
			}

			// Execute the save operation
			ApiCommand = ManzanitaImageApiCommands.CopyImageToEeprom;
			
			// Wait for the state machine to finish its work before starting the timeout
			SystemTimer.Tarry(4);
			if (CurrentState != ManzanitaImageApiStates.Idle)
			{
				timeout = new DelayTimer(timeoutSeconds);
				while (CurrentState != ManzanitaImageApiStates.Idle)
				{
					SystemTimer.Tarry(0.06);
					if (timeout.DelayDone())
					{
						insertError(ReportEnumType.LogicError, "ManzanitaImageApi.SaveImageToEeprom() - Save " +
							"operation did not complete successfully. Manzanita image state machine failed to reach " +
							"idle state");
						return false;
					}
				}
			}

			// Check for errors
			PSoCStandardErrorCodes error = ErrorStatus;
			// The same error check as the load runs once the machine has returned to idle.
			if (error != PSoCStandardErrorCodes.Error_Okay)
			{
				insertError(ReportEnumType.LogicError, "ManzanitaImageApi.SaveImageToEeprom() - Save operation did not complete successfully. The following error was reported: " +
					error.ToString("G"));
				return false;
			}

			return true;
		}

		public enum ManzanitaImageApiCommands
		{
			/// <summary>
			/// These values are written unchanged into ml_ApiCommand as bytes.
			/// </summary>
			Abort = 0x00,
			ReadImageAndComputeHash = 0x01,
			LoadImageFromEeprom = 0x06,
			CopyImageToEeprom = 0x09
		}

		public enum ManzanitaImageApiStates
        {
            /// <summary>
            /// These are the byte values read from ml_CurrentState. Only Idle is tested by the load
            /// and save methods.
            /// </summary>
            Idle = 0x00,
            Start = 0x01,
            Open_Write = 0x02,
            Read_Write = 0x03,
            Close = 0x04,
            Open_Read = 0x05,
            Load = 0x06
        }
	}
}
