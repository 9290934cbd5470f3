/*
 * Runs a firmware update through a bootloader API wrapper. UpdateFirmware stores the maintenance
 * parameters, builds a wrapper for Ethernet or local access, connects, loads the hex file, erases
 * and programs flash, reads the CRC and jumps to the application, reporting progress after each
 * stage. Each step runs its blocking call on the thread pool and turns a false result into an
 * FWUpdateException tagged with the current step. All steps share static fields, so overlapping
 * calls would overwrite each other's wrapper, parameters and step counter.
 */
using System;
using System.Threading.Tasks;
using MicroChipAPI_DVT;
using Syncfusion.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace IOManager
{
    public static class FWUpdateHelper
    {
        /// <summary>
        /// Created fresh at the start of each update; every step method reads it, so it must be set
        /// before any of them run.
        /// </summary>
        static APIWrapper microChipInst;
        static MaintenanceParams mParams;

        /// <summary>
        /// Step index carried by FWUpdateException: 0 connect, 1 load hex, 2 erase, 3 program, 4
        /// CRC. It is incremented only after a step succeeds, so a failed erase reports 2.
        /// </summary>
        static int updateStep;

        [AddToLog]
        public static async Task<bool> UpdateFirmware(MaintenanceParams mParams_, IProgressDialog progDialog)
        {
            try
            {
                // Reset so a previous run's count does not carry into this update's error codes.
                updateStep = 0;

                mParams = mParams_;

                progDialog.ResetProgress();
                CreateMicroChipInstance();

                progDialog.UpdateProgress(0, "Connecting..");

                await ConnectAsync();
                updateStep++;

                await LoadHexAsync(mParams.updateFilePath);
                updateStep++;
                progDialog.UpdateProgress(20, "Hex file Loaded");

                await EraseFlashAsync();
                updateStep++;
                progDialog.UpdateProgress(20, "Flash erased");

                await ProgramFlashAsync();
                updateStep++;
                progDialog.UpdateProgress(20, "Flash programming complete");

                await ReadCRC_Async();
                updateStep++;
                progDialog.UpdateProgress(20, "Flash Content verified");

                await RunAppAsync();
                await Task.Delay(1000);
                progDialog.UpdateProgress(20, "Firmware Updated");
                return true;
            }
            catch (FWUpdateException ex)
            {
                // Clears any cursor override before the error box, so a busy cursor does not stay
                // over the message.
                Mouse.OverrideCursor = null;
                ML.MLMsgBox.Show(ex.ErrorMessage, ML.MessageBoxType.Error);
                return false;
            }
            catch (PingException)
            {
                return false;
            }
        }

        [AddToLog]
        static void CreateMicroChipInstance()
        {
            // Ethernet access is addressed by IP; otherwise by device type and instance number,
            // which is cast to ushort and so truncates values outside 0 to 65535.
            if (mParams.isEthernet)
            {
                microChipInst = new APIWrapper(mParams.IP);
            }
            else
            {
                microChipInst = new APIWrapper(mParams.deviceType, (ushort)mParams.instanceNum);
            }
        }

        [AddToLog]
        static async Task<bool> ConnectAsync()
        {
            // Task.Run keeps the blocking bootloader call off the awaiting caller's thread.
            bool status = await Task.Run(() => microChipInst.ConnectBootloader());
            if (!status)
            {
                throw new FWUpdateException(updateStep);
            }

            return status;
        }


        [AddToLog]
        static async Task<bool> DumpMemoryAsync(string file)
        {
            return await Task.Run(() => microChipInst.DumpMemory(true, true, file));
        }

        [AddToLog]
        static async Task<bool> BootloadAsync()
        {
            // Fails the same way as the other steps, tagged with the current updateStep.
            var status = await Task.Run(() => microChipInst.Reset_MCU_Boot());

            if (!status)
            {
                throw new FWUpdateException(updateStep);
            }

            return status;
        }


        [AddToLog]
        static async Task<bool> LoadHexAsync(string filePath)
        {
            var status = await Task.Run(() => microChipInst.LoadHexFile(filePath, false));

            if (!status)
            {
                throw new FWUpdateException(updateStep);
            }

            return status;
        }

        [AddToLog]
        static async Task<bool> EraseFlashAsync()
        {
            // A false result becomes an FWUpdateException; the erase, program and CRC steps share
            // this pattern and differ only in the command code.
            var status = await Task.Run(() => microChipInst.SendCommand((char)T_COMMANDS.ERASE_FLASH, 3, 5000));

            if (!status)
            {
                throw new FWUpdateException(updateStep);
            }

            return status;
        }

        [AddToLog]
        static async Task<bool> ProgramFlashAsync()
        {
            var status = await Task.Run(() => microChipInst.SendCommand((char)T_COMMANDS.PROGRAM_FLASH, 3, 5000));

            if (!status)
            {
                throw new FWUpdateException(updateStep);
            }

            return status;
        }

        [AddToLog]
        static async Task<bool> ReadCRC_Async()
        {
            var status = await Task.Run(() => microChipInst.SendCommand((char)T_COMMANDS.READ_CRC, 3, 5000));

            if (!status)
            {
                throw new FWUpdateException(updateStep);
            }

            return status;
        }

        [AddToLog]
        static async Task RunAppAsync()
        {
            await Task.Run(() =>
            {
                // The SendCommand result is not checked, so this step cannot throw
                // FWUpdateException and UpdateFirmware still returns true.
                microChipInst.SendCommand((char)T_COMMANDS.JMP_TO_APP, 1, 10);
            });
        }

        [AddToLog]
        static async Task<PINGRESULT> PingAsync()
        {
            return await Task.Run(() => microChipInst.Ping(mParams.IP));
        }


    }
}
