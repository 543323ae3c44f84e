using System;
using Microsoft.Win32.SafeHandles;
using UnityEngine;

public partial class ILSMemoryInterface : MonoBehaviour
{
    /// <summary>
    /// Opens and maps the shared memory of the camera service, checks its size and version and sets
    /// every pointer from the offsets in its header. On failure the reason is left in strErrorText
    /// and nothing stays open.
    /// </summary>
    unsafe bool Attach(string strSharedMemoryName)
    {
        sHandle = OpenFileMapping(FILE_MAP_ALL_ACCESS, false, strSharedMemoryName);
        if (sHandle.IsInvalid)
        {
            strErrorText = "Can not open the shared memory " + strSharedMemoryName + ", is the service running?";
            return false;
        }

        // Zero bytes maps the whole block.
        pucILSAllMemory = MapViewOfFile(sHandle, FILE_MAP_ALL_ACCESS, 0, 0, UIntPtr.Zero);
        pstILSAllMemory = (ILS_ALL_MEMORY*)pucILSAllMemory;
        if (pstILSAllMemory == null || (*pstILSAllMemory).dwSizeOfStructure != ILSCONSTANTS.ILSMEMSTRUCTSIZE || (*pstILSAllMemory).dwVersionOfStructure != ILSCONSTANTS.ILSMEMSTRUCTVERSION)
        {
            if (pstILSAllMemory == null)
                strErrorText = "Can not map the shared memory " + strSharedMemoryName;
            else
                strErrorText = "The shared memory " + strSharedMemoryName + " has size " + (*pstILSAllMemory).dwSizeOfStructure + " and version " + (*pstILSAllMemory).dwVersionOfStructure +
                    ", the game needs size " + ILSCONSTANTS.ILSMEMSTRUCTSIZE + " and version " + ILSCONSTANTS.ILSMEMSTRUCTVERSION;
            UnmapViewOfFile(pucILSAllMemory);
            sHandle.Close();
            // An invalid handle again, so Update and UpdateCommands know that nothing is attached.
            sHandle = new SafeFileHandle(hHandle, true);
            return false;
        }

        pstILSProperties = (ILS_PROPERTIES*)(pucILSAllMemory + (*pstILSAllMemory).dwOfsILS_PROPERTIES);
        pstILSCommandStatus = (ILS_COMMAND_STATUS*)(pucILSAllMemory + (*pstILSAllMemory).dwOfsILS_COMMAND_STATUS);
        for (int i = 0; i < ILSCONSTANTS.ILSMAXCAMS; i++)
        {
            pstFifoC2GXYK[i] = (ILS_FIFO_C2G_POINTER_XYK*)(pucILSAllMemory + (*pstILSAllMemory).dwOfsILS_FIFO_C2G_POINTER_XYK[i]);
            pstFifoG2CPointerCommand[i] = (ILS_FIFO_G2C_POINTER_COMMANDS*)(pucILSAllMemory + (*pstILSAllMemory).dwOfsILS_FIFO_G2C_POINTER_COMMANDS[i]);
        }
        pstFifoC2GXYKCtrl = (ILS_FIFO_C2G_POINTER_XYK*)(pucILSAllMemory + (*pstILSAllMemory).dwOfsILS_FIFO_C2G_POINTER_XYK_CTRL);
        pstFifoG2CPointerCommandCtrl = (ILS_FIFO_G2C_POINTER_COMMANDS*)(pucILSAllMemory + (*pstILSAllMemory).dwOfsILS_FIFO_G2C_POINTER_COMMANDS_CTRL);

        if (SettingsFromMyINI.bDebugLogSharedMemoryDetails)
        {
            Debug.Log("ILS_PROPERTIES: FeaturesSupported " + (*pstILSProperties).dwFeaturesSupported + " VersionCamWinUSBService " + (*pstILSProperties).dwVersionCamWinUSBService +
                " NumberOfCamerasSupported " + (*pstILSProperties).dwNumberOfCamerasSupported + " NumberOfPointersSupported " + (*pstILSProperties).dwNumberOfPointersSupported +
                " NumberOfFramesPerSecond " + (*pstILSProperties).dwNumberOfFramesPerSecond);
            Debug.Log("Separation string: " + ConvertStringZTCP1252toString((*pstILSAllMemory).cSeparationCharStringZeroTerminated));
        }
        return true;
    }

    /// <summary>
    /// Sends a control command through the control G2C FIFO, with its data words (none when
    /// dwData is null) in the pointer selection.
    /// </summary>
    public unsafe void SendControlCommand(uint dwCommandCode, uint[] dwData)
    {
        ILSPCMD stPCMD = default(ILSPCMD);
        stPCMD.dwCommandCode = dwCommandCode;
        for (int i = 0; dwData != null && i < dwData.Length; i++)
            stPCMD.dwPointerSelect[i] = dwData[i];
        FIFOPCMDSCTRL_Write(&stPCMD);
    }

    /// <summary>
    /// The readers copy the oldest report and then free its slot; the callers check that the FIFO
    /// is not empty. The entries follow the FIFO header.
    /// </summary>
    unsafe void FIFOXYK_Read(uint dwCamera, ILSXYK* pstXYK)
    {
        FIFOXYK_ReadFrom(pstFifoC2GXYK[dwCamera], pstXYK);
    }

    unsafe void FIFOXYKCTRL_Read(ILSXYK* pstXYK)
    {
        FIFOXYK_ReadFrom(pstFifoC2GXYKCtrl, pstXYK);
    }

    unsafe void FIFOXYK_ReadFrom(ILS_FIFO_C2G_POINTER_XYK* pstFifo, ILSXYK* pstXYK)
    {
        pstEntriesXYK = (ILSXYK*)(pstFifo + 1);
        *pstXYK = pstEntriesXYK[(*pstFifo).dwReadIndex];
        (*pstFifo).dwReadIndex = ((*pstFifo).dwReadIndex + 1) % ILSCONSTANTS.ILSFIFOSIZEXYK;
    }

    /// <summary>
    /// The writers drop a command when the FIFO is full; otherwise they write the entry first and
    /// only then move the write index, so the service never reads a half-written command.
    /// </summary>
    unsafe void FIFOPCMDS_Write(uint dwCamera, ILSPCMD* pstPCMD)
    {
        if (!FIFOPCMDS_IsFull(dwCamera))
            FIFOPCMDS_WriteTo(pstFifoG2CPointerCommand[dwCamera], pstPCMD);
    }

    unsafe void FIFOPCMDSCTRL_Write(ILSPCMD* pstPCMD)
    {
        if (!FIFOPCMDSCTRL_IsFull())
            FIFOPCMDS_WriteTo(pstFifoG2CPointerCommandCtrl, pstPCMD);
    }

    unsafe void FIFOPCMDS_WriteTo(ILS_FIFO_G2C_POINTER_COMMANDS* pstFifo, ILSPCMD* pstPCMD)
    {
        pstEntriesPCMD = (ILSPCMD*)(pstFifo + 1);
        pstEntriesPCMD[(*pstFifo).dwWriteIndex] = *pstPCMD;
        (*pstFifo).dwWriteIndex = ((*pstFifo).dwWriteIndex + 1) % ILSCONSTANTS.ILSFIFOSIZECMDPTR;
    }
}
