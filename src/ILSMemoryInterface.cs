/*
 * Connects a Unity scene to a named shared-memory block that holds pointer data and ring-buffer
 * FIFOs. Start reads settings from an INI file in the game's root folder, works out the
 * orthographic camera's visible rectangle and attaches to the memory section. Each frame, Update
 * drains position and key records from the FIFOs into public per-pointer arrays in world units,
 * along with the master-pointer fields. UpdateCommands first clears the click flags that Update
 * sets, then sends the commands gathered in dwCommandCollector back through a command FIFO.
 * OnApplicationQuit unmaps the view and closes the handle, but only if the attach succeeded.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;
using Microsoft.Win32.SafeHandles;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine.UIElements;
using Unity.Burst.Intrinsics;
using UnityEngine.TextCore.Text;

public partial class ILSMemoryInterface : MonoBehaviour
{
    const uint STANDARD_RIGHTS_REQUIRED = 0x000F0000;
    const uint SECTION_QUERY = 0x0001;
    const uint SECTION_MAP_WRITE = 0x0002;
    const uint SECTION_MAP_READ = 0x0004;
    const uint SECTION_MAP_EXECUTE = 0x0008;
    const uint SECTION_EXTEND_SIZE = 0x0010;
    /// <summary>
    /// Combines to 0x000F0000 | 0x1F = 0x000F001F, the standard Win32 section full-access mask,
    /// which FILE_MAP_ALL_ACCESS reuses as the access mask for mapping.
    /// </summary>
    const uint SECTION_ALL_ACCESS = STANDARD_RIGHTS_REQUIRED | SECTION_QUERY | SECTION_MAP_WRITE | SECTION_MAP_READ | SECTION_MAP_EXECUTE | SECTION_EXTEND_SIZE;
    const uint FILE_MAP_ALL_ACCESS = SECTION_ALL_ACCESS;


    /// <summary>
    /// CharSet.Auto selects the Unicode entry point on Windows, and SetLastError keeps the Win32
    /// error code for Marshal.GetLastWin32Error after a failed open.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern SafeFileHandle OpenFileMapping(UInt32 dwDesiredAccess, bool bInheritHandle, string lpName);
    /// <summary>
    /// Returns a raw byte pointer into the mapped view, and every FIFO pointer field must point
    /// inside this view. Those pointers are valid only until UnmapViewOfFile is called on it.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    static extern unsafe Byte* MapViewOfFile(SafeFileHandle hFileMappingObject, UInt32 dwDesiredAccess, UInt32 dwFileOffsetHigh, UInt32 dwFileOffsetLow, UIntPtr pdwNumberOfBytesToMap);
    [DllImport("kernel32.dll", SetLastError = true)]
    static extern unsafe bool UnmapViewOfFile(Byte* pucILS);
    [DllImport("kernel32.dll")]
    static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
    [DllImport("user32.dll")]
    static extern IntPtr GetActiveWindow();
    /// <summary>
    /// uType 0x40 is MB_ICONINFORMATION, so the error boxes show the information icon with a single
    /// OK button.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    static extern int MessageBox(IntPtr hwnd, string lpText, string lpCaption, uint uType);

    // Start is called before the first frame update
    void Start()
    {
        // The order matters: the settings have to be loaded before the shared-memory INI path is
        // known, and the mapping has to be attached before the Update methods touch any FIFO.
        Debug.Log("ILSMemoryInterface.Start");
        StringBuilder strBuffer = new StringBuilder(255);
        string strPathToSharedMemoryINI;

        string strILSMemoryInterfaceDataPath = Application.dataPath;

        // strILSMemoryInterfaceDataPath ends with the _Data folder, now we need the root path of the game installation
        int last = strILSMemoryInterfaceDataPath.LastIndexOf("/");
        // Application.dataPath ends in the "_Data" folder. Cutting at the last '/' turns
        // ".../Game/Game_Data" into ".../Game", and the next line appends "/!MYINI.INI" to that.
        strILSMemoryInterfaceDataPath = strILSMemoryInterfaceDataPath.Substring(0, last);

        // We search for !MYINI.INI in the above folder and read PathToSharedMemoryINI=... 
        strILSMemoryInterfaceDataPath += @"/!MYINI.INI";
        // "NOTFOUND" is the default returned when the file or key is missing, so it serves as the
        // sentinel in the check below. The buffer limits the path to 255 characters.
        GetPrivateProfileString("Paths", "PathToSharedMemoryINI", "NOTFOUND", strBuffer, 255, strILSMemoryInterfaceDataPath);
        strPathToSharedMemoryINI = strBuffer.ToString();
        if (strPathToSharedMemoryINI == "NOTFOUND")
        {
            WindowsMessageBox("Can not read file !MYINI.INI, [Paths], PathToSharedMemoryINI=");
            QuitTheGame();
        }
        SettingsFromMyINI.strPathToSharedMemoryINI = strPathToSharedMemoryINI;

        // Logging is turned off only when the value is "false" in any letter case. Any other text,
        // such as "no" or "0", turns it on.
        GetPrivateProfileString("General", "DebugLogSharedMemoryDetails", "FALSE", strBuffer, 255, strILSMemoryInterfaceDataPath);
        if (strBuffer.ToString().ToUpper() == "FALSE")
            SettingsFromMyINI.bDebugLogSharedMemoryDetails = false;
        else
            SettingsFromMyINI.bDebugLogSharedMemoryDetails = true;

        GetPrivateProfileString("Control", "GameMode", "1", strBuffer, 255, strILSMemoryInterfaceDataPath);
        // GameMode 2 enables the control-FIFO loop at the end of Update. int.Parse throws on text
        // that is not an integer.
        SettingsFromMyINI.iGameMode = int.Parse(strBuffer.ToString());

        GetPrivateProfileString("Control", "MasterPointer", "0", strBuffer, 255, strILSMemoryInterfaceDataPath);
        // The value is parsed as a signed int and then cast, so it is compared against
        // stXYK.dwPointerNumber as a uint.
        SettingsFromMyINI.dwMasterPointer = (uint)int.Parse(strBuffer.ToString());

        GetPrivateProfileString("Control", "Radius", "3.0", strBuffer, 255, strILSMemoryInterfaceDataPath);
        // The en-US number format makes "3.5" parse the same on systems whose locale uses a comma
        // as the decimal separator.
        SettingsFromMyINI.fRadius = float.Parse(strBuffer.ToString(), new CultureInfo("en-US").NumberFormat);
        if (SettingsFromMyINI.fRadius < 1.0f)
        {
            WindowsMessageBox("[Control], Radius is too small (min. 1.0)");
            QuitTheGame();
        }

        GetPrivateProfileString("Control", "MoveSpeed", "3.0", strBuffer, 255, strILSMemoryInterfaceDataPath);
        SettingsFromMyINI.fMoveSpeed = float.Parse(strBuffer.ToString(), new CultureInfo("en-US").NumberFormat);
        // MoveSpeed must lie in the inclusive range 0.2 to 100.0. For example, 0.1 and 150 both
        // show the error box.
        if (SettingsFromMyINI.fMoveSpeed > 100.0f || SettingsFromMyINI.fMoveSpeed < 0.2f)
        {
            WindowsMessageBox("[Control], MoveSpeed is out of range (0.2...100.0)");
            QuitTheGame();
        }

        Camera camera = Camera.main;
        // orthographicSize is half the visible height in world units, so this code expects an
        // orthographic main camera.
        float vertExtent = camera.orthographicSize;
        // With an orthographicSize of 5 and an aspect of 16/9, horzExtent is about 8.889. That
        // gives a width of about 17.78 and a height of 10.
        float horzExtent = vertExtent * camera.aspect;

        // The rectangle is centred on the world origin, since the camera's position is not added.
        // Its top-left corner is (-horzExtent, vertExtent).
        flTopLeftX = -horzExtent;
        flTopLeftY = vertExtent;
        flWidth = horzExtent * 2;
        flHeight = vertExtent * 2;
        flBottomRightX = flTopLeftX + flWidth;
        flBottomRightY = flTopLeftY - flHeight;
        // flDirY = -1 makes incoming Y grow downward from the top edge, while incoming X grows
        // rightward from the left edge.
        flDirX = 1.0f;
        flDirY = -1.0f;
        Debug.Log("Camera TopLeft: "+ flTopLeftX.ToString() + "/" + flTopLeftY.ToString() + " Camera BottomRight: " + flBottomRightX.ToString() + "/" + flBottomRightY.ToString());
        // Cleared here so that the "can not access shared memory" message is logged at most once,
        // by whichever Update method runs first while the handle is invalid.
        bUpdatePrintedSharedMemoryError = false;

        // This key is read from the second INI, the one named by PathToSharedMemoryINI, not from
        // !MYINI.INI.
        GetPrivateProfileString("Memory", "SharedMemoryName", "NOTFOUND", strBuffer, 255, strPathToSharedMemoryINI);
        string strSharedMemoryName = strBuffer.ToString();
        if (strSharedMemoryName == "NOTFOUND")
        {
            WindowsMessageBox("Can not open ILSMemory.INI, please check the pathes in file !MYINI.INI");
            QuitTheGame();
        }
        // hHandle still holds -1 at this point, so sHandle starts out invalid. Update and
        // UpdateCommands use sHandle.IsInvalid to return early.
        sHandle = new SafeFileHandle(hHandle, true);
        // Attach receives the section name from the INI. If it fails, the text shown comes from
        // strErrorText.
        bAttachSuccessful = Attach(strSharedMemoryName);
        if (bAttachSuccessful == false)
        {
            WindowsMessageBox(strErrorText);
            QuitTheGame();
        }

        // Just 4 safety insert (xyz) 0/0/0 as start value
        uint dwPointerIndex;
        // Cursors

        for (dwPointerIndex = 0; dwPointerIndex < ILSCONSTANTS.ILSMAXPOINTERS; dwPointerIndex++)
        {
            // Every pointer slot, up to ILSMAXPOINTERS, starts at (0,0) with no valid position, no
            // valid keys and no pressed or clicked buttons.
            flPointerX[dwPointerIndex] = 0.0f;
            flPointerY[dwPointerIndex] = 0.0f;
            bPointerPosValid[dwPointerIndex] = false;
            bPointerKeysValid[dwPointerIndex] = false;
            bPointerButtonLPressed[dwPointerIndex] = false;
            bPointerButtonRPressed[dwPointerIndex] = false;
            bPointerButtonLClicked[dwPointerIndex] = false;
            bPointerButtonRClicked[dwPointerIndex] = false;
        }


        // We clear the flag about valid commands
        for (dwPointerIndex = 0; dwPointerIndex < ILSCONSTANTS.NUMCOMMANDS; dwPointerIndex++)
        {
            // Zero in a collector row together with a zero changed flag means UpdateCommands sends
            // nothing for that command index.
            for (int i = 0; i < ILSCONSTANTS.ILSMAXPOINTERS; i++)
                dwCommandCollector[dwPointerIndex, i] = 0x0000;
            dwCommandChanged[dwPointerIndex] = 0x0000;

        }
    }

    void WindowsMessageBox(string text)
    {
        // GetActiveWindow parents the box to the game window when that window is active. The call
        // blocks until the user closes the box.
        MessageBox(GetActiveWindow(), text, "ILSMemoryInterface - Error", 0x00000040);
    }

    void QuitTheGame()
    {
        Debug.Log("ButtonHandler.QuitTheGame");
        Application.Quit();
    }

    /// <summary>
    /// Reads one byte at a time from a zero-terminated buffer, decoding each byte as Windows-1252,
    /// and stops at the zero byte.
    /// </summary>
    public unsafe string ConvertStringZTCP1252toString(Byte* pucStringZT)
    {
        string strResultString = "";
        Encoding enc1252 = Encoding.GetEncoding(1252);
        // Caps the read at 4000 bytes, so text with no terminator within that span comes back as
        // its first 4000 characters.
        for (int i = 0; i < 4000; i++)
        {
            byte[] bytesCP1252 = new byte[] { *pucStringZT++ };
            string result = enc1252.GetString(bytesCP1252);
            if (bytesCP1252[0] == 0)
                break;
            strResultString += result;
        }
        return strResultString;
    }

    unsafe void Detach()
    {
        Debug.Log("ILSMemoryInterface.Detach");

        // A failed unmap is only logged, so the handle is still closed afterwards. The FIFO
        // pointer fields must not be dereferenced after this call.
        if (!UnmapViewOfFile(pucILSAllMemory))
        {
            Debug.Log("UnmapViewOfFile returned an error but we continue with closing the file handle");
        }
        // Closing an invalid or already closed SafeHandle is skipped, which makes a second Detach
        // harmless for the handle.
        if (!sHandle.IsInvalid && !sHandle.IsClosed)
        {
            Debug.Log("Closing the file handle");
            sHandle.Close();
        }
        else
        {
            Debug.Log("The file handle is invalid or it is already closed, we do not care!");
        }
        Debug.Log("Leaving ILSMemoryInterface.Detach");
    }

    private void OnApplicationQuit()
    {
        Debug.Log("ILSMemoryInterface.OnApplicationQuit");

        // Detach runs only after a successful attach, because pucILSAllMemory is not a mapped view
        // otherwise.
        if (bAttachSuccessful)
        {
            Detach();
        }

        Debug.Log("Leaving ILSMemoryInterface.OnApplicationQuit");
    }


    /// <summary>
    /// Transform all XYK F2C data form the buffer to the internal array
    /// </summary>
    unsafe void Update()
    {
        // An invalid handle means nothing is mapped. Returning here keeps the FIFO helpers from
        // dereferencing pointers into memory that does not exist.
        if (sHandle.IsInvalid)
        {
            if (bUpdatePrintedSharedMemoryError == false)
            {
                Debug.Log("Error: Can not access shared memory, was the service running at start? You can not start the service once the game is started!!!");
                bUpdatePrintedSharedMemoryError = true;
            }
            return;
        }


        // THE SERVER SOFTWARE GETS XYK DATA FROM F2C FIFO
        uint dwCamera = 0;
        // On the first frame, the reader index jumps to the writer index. This drops entries
        // queued before the game began reading, so the old entries are never applied.
        if (bFIFOXYKFlushed == false)
        {
            FIFOXYK_Flush(dwCamera);
            bFIFOXYKFlushed = true;
        }

        // if there is data in the F2C FIFO than read it into the internal array
        while (FIFOXYK_IsEmpty(dwCamera) == false)
        {
            ILSXYK stXYK;
            FIFOXYK_Read(dwCamera, &stXYK);
            // Records whose dwPointerNumber is at or above TESTNUMPOINTERS are read and then
            // discarded, which keeps the array index in range.
            if (stXYK.dwPointerNumber < ILSCONSTANTS.TESTNUMPOINTERS)
            {
                // Both bits 0xC000 must be set for the position to count. A key value of 0x4000
                // alone marks the keys as valid but the position as invalid.
                if ((stXYK.dwKey & 0xC000) == 0xC000)
                {
                    bPointerPosValid[stXYK.dwPointerNumber] = true;
                    // dwX is a fraction of 65536 across the width. With the example extents, 32768
                    // maps to -8.889 + 0.5 * 17.78 = 0. A dwY of 16384 maps to 5 - 0.25 * 10 =
                    // 2.5.
                    flPointerX[stXYK.dwPointerNumber] = flTopLeftX + flDirX * stXYK.dwX * flWidth / 65536.0f;
                    flPointerY[stXYK.dwPointerNumber] = flTopLeftY + flDirY * stXYK.dwY * flHeight / 65536.0f;
                }
                else
                    bPointerPosValid[stXYK.dwPointerNumber] = false;
                // When the record's keys are invalid, the pressed and clicked flags keep whatever
                // values they last had, and only bPointerKeysValid changes.
                if ((stXYK.dwKey & 0x4000) == 0x4000)
                {
                    bPointerKeysValid[stXYK.dwPointerNumber] = true;
                    if ((stXYK.dwKey & 0x0100) == 0x0100)
                        bPointerButtonLPressed[stXYK.dwPointerNumber] = true;
                    else
                        bPointerButtonLPressed[stXYK.dwPointerNumber] = false;
                    if ((stXYK.dwKey & 0x0200) == 0x0200)
                        bPointerButtonRPressed[stXYK.dwPointerNumber] = true;
                    else
                        bPointerButtonRPressed[stXYK.dwPointerNumber] = false;
                    // Detect clicks
                    if (bPointerButtonLPressed[stXYK.dwPointerNumber] && !bPointerButtonLPressedLast[stXYK.dwPointerNumber])
                        bPointerButtonLClicked[stXYK.dwPointerNumber] = true;
                    // The previous state is saved after each record, so a press that spans several
                    // records produces a single click. Clicked stays true until UpdateCommands
                    // clears it.
                    bPointerButtonLPressedLast[stXYK.dwPointerNumber] = bPointerButtonLPressed[stXYK.dwPointerNumber];
                    if (bPointerButtonRPressed[stXYK.dwPointerNumber] && !bPointerButtonRPressedLast[stXYK.dwPointerNumber])
                        bPointerButtonRClicked[stXYK.dwPointerNumber] = true;
                    bPointerButtonRPressedLast[stXYK.dwPointerNumber] = bPointerButtonRPressed[stXYK.dwPointerNumber];
                }
                else
                    bPointerKeysValid[stXYK.dwPointerNumber] = false;
            }

        }

        // THE SERVER SOFTWARE SENDS CTRL F2C DATA TO THE CONTENT GAME, workaround for master pointer
        while (SettingsFromMyINI.iGameMode == 2 && FIFOXYKCTRL_IsEmpty() == false)
        {
            // This loop runs only in GameMode 2. Each record is consumed whether or not it belongs
            // to the master pointer.
            ILSXYK stXYK;
            FIFOXYKCTRL_Read(&stXYK);

            // Bits 8 to 15 of dwFrameNumber carry a camera code offset by 160. For example, 0xA3
            // gives 163 - 160 = 3. The subtraction is done in uint.
            dwPointerMasterCamera = (((stXYK.dwFrameNumber >> 8) & 0xFF) - 160);
            stXYK.dwFrameNumber &= 0x00FF;
            // Now we process the master pointer
            if (stXYK.dwPointerNumber == SettingsFromMyINI.dwMasterPointer)
            {
                // DATA IS VALID
                if ((stXYK.dwKey & 0xC000) == 0xC000)
                {
                    // The master pointer uses the same key bits and the same mapping to the
                    // rectangle as the per-pointer arrays. It also keeps the raw 0 to 65535
                    // coordinates below.
                    bPointerMasterPosValid = true;
                    flPointerMasterX = flTopLeftX + flDirX * stXYK.dwX * flWidth / 65536.0f;
                    flPointerMasterY = flTopLeftY + flDirY * stXYK.dwY * flHeight / 65536.0f;
                    dwPointerMasterX = stXYK.dwX;
                    dwPointerMasterY = stXYK.dwY;
                }
                else
                    bPointerMasterPosValid = false;
                if ((stXYK.dwKey & 0x4000) == 0x4000)
                {
                    bPointerMasterKeysValid = true;
                    if ((stXYK.dwKey & 0x0100) == 0x0100)
                        bPointerMasterButtonLPressed = true;
                    else
                        bPointerMasterButtonLPressed = false;
                    if ((stXYK.dwKey & 0x0200) == 0x0200)
                        bPointerMasterButtonRPressed = true;
                    else
                        bPointerMasterButtonRPressed = false;
                    // Detect clicks
                    if (bPointerMasterButtonLPressed && !bPointerMasterButtonLPressedLast)
                        bPointerMasterButtonLClicked = true;
                    // Rising-edge detection works as it does for the per-pointer arrays.
                    // UpdateCommands does not reset bPointerMasterButtonLClicked or
                    // bPointerMasterButtonRClicked.
                    bPointerMasterButtonLPressedLast = bPointerMasterButtonLPressed;
                    if (bPointerMasterButtonRPressed && !bPointerMasterButtonRPressedLast)
                        bPointerMasterButtonRClicked = true;
                    bPointerMasterButtonRPressedLast = bPointerMasterButtonRPressed;
                }
                else
                    bPointerMasterKeysValid = false;
            }
            // The 160 offset was removed above, so the raw 0xA0 reads as 0 here.
            if (dwPointerMasterCamera == 0 && stXYK.dwPointerNumber == SettingsFromMyINI.dwMasterPointer) // Master input coming from the last camera FCF0 == 0xA0
            {
                // Only dwCommandCode is set, so every other field of the command stays zero.
                ILSPCMD stPCMD = default(ILSPCMD);
                
                // Now we send out a CTRL G2C CMD with requests the internal F2C pointers to be synced to the master pointer 
                stPCMD.dwCommandCode = ILSCONSTANTS.ILSCTRLCOMMAND_CORNER_DETECTION_RETRIGGER;
                // Written without an IsFull check on the control command FIFO.
                FIFOPCMDSCTRL_Write(&stPCMD);
            }
        }
    }

    /// <summary>
    /// Transform all collected commands into a G2C message and clears the command collector
    /// </summary>
    public unsafe void UpdateCommands()
    {
        uint dwPointer, dwPointerIndex;
        // Click flags are cleared before the handle check, so they reset even when no memory is
        // attached. A click therefore lasts until the next call here, which ILSMemoryUpdater makes
        // every frame.
        for (dwPointerIndex = 0; dwPointerIndex < ILSCONSTANTS.TESTNUMPOINTERS; dwPointerIndex++)
        {
            bPointerButtonLClicked[dwPointerIndex] = false;
            bPointerButtonRClicked[dwPointerIndex] = false;
        }

        if (sHandle.IsInvalid)
        {
            if (bUpdatePrintedSharedMemoryError == false)
            {
                Debug.Log("Error: Can not access shared memory, was the service running at start? You can not start the service once the game is started!!!");
                bUpdatePrintedSharedMemoryError = true;
            }
            return;
        }

        //Write the data to the fifo
        dwPointer = 0;

        // Check for space
        if (FIFOPCMDS_IsFull(dwPointer))
        {
            // The whole batch is held back. The collected commands and their changed flags stay in
            // place to be sent on a later call.
            Debug.Log("ILSMemoryInterface.UpdateCommands: ILS_FIFO_G2C_POINTER_COMMANDS is full");
            return;
        }

        uint i;
        // A single command struct is reused. The code and pointer-select fields are overwritten
        // for each command index that is sent.
        ILSPCMD stPCMD = default(ILSPCMD);
        // Sent all CMDs that have a new entry

        for (i = 0; i < ILSCONSTANTS.NUMCOMMANDS; i++)
        {
            // A nonzero dwCommandChanged[i] marks row i of the collector as holding pointer
            // selections that have not been sent yet.
            if (dwCommandChanged[i] != 0)
            {
                // Command codes start at 160, so index 0 is sent as 160 and index 3 as 163.
                stPCMD.dwCommandCode = i + 160;
                // A C# rectangular array is stored row by row. Row i is therefore ILSMAXPOINTERS
                // consecutive uints starting at [i, 0], and MemCpy copies them as ILSMAXPOINTERS *
                // 4 bytes.
                fixed (uint* pSrc = &dwCommandCollector[i, 0])
                {
                    UnsafeUtility.MemCpy(stPCMD.dwPointerSelect, pSrc, ILSCONSTANTS.ILSMAXPOINTERS * 4);
                }
                // The command goes into camera 0's command FIFO, the same one checked for space
                // above.
                FIFOPCMDS_Write(dwPointer, &stPCMD);
                // Clear the flags
                dwCommandChanged[i] = 0x0000;
                // Clear the commands for that command index
                fixed (uint* pDst = &dwCommandCollector[i, 0])
                {
                    UnsafeUtility.MemSet(pDst, 0x00, ILSCONSTANTS.ILSMAXPOINTERS * 4);
                }
            }
        }
    }

    /// <summary>
    /// The public arrays below are indexed by pointer number and filled by Update, and they are
    /// sized by ILSMAXPOINTERS.
    /// </summary>
    public float[] flPointerX = new float[ILSCONSTANTS.ILSMAXPOINTERS];
    public float[] flPointerY = new float[ILSCONSTANTS.ILSMAXPOINTERS];
    public bool[] bPointerPosValid = new bool[ILSCONSTANTS.ILSMAXPOINTERS];
    public bool[] bPointerKeysValid = new bool[ILSCONSTANTS.ILSMAXPOINTERS];
    public bool[] bPointerButtonLPressed = new bool[ILSCONSTANTS.ILSMAXPOINTERS];
    public bool[] bPointerButtonRPressed = new bool[ILSCONSTANTS.ILSMAXPOINTERS];
    /// <summary>
    /// Set for one press transition by Update and cleared at the start of UpdateCommands.
    /// </summary>
    public bool[] bPointerButtonLClicked = new bool[ILSCONSTANTS.ILSMAXPOINTERS];
    public bool[] bPointerButtonRClicked = new bool[ILSCONSTANTS.ILSMAXPOINTERS];
    public uint[] dwCommandChanged = new uint[ILSCONSTANTS.NUMCOMMANDS];
    /// <summary>
    /// Each row holds one command index, and each column holds a per-pointer uint. UpdateCommands
    /// copies a whole row into a command and then zeroes it.
    /// </summary>
    public uint[,] dwCommandCollector = new uint[ILSCONSTANTS.NUMCOMMANDS, ILSCONSTANTS.ILSMAXPOINTERS];
    /// <summary>
    /// The corners, size and direction of the camera's view in world units, set once in Start and
    /// used to map FIFO coordinates.
    /// </summary>
    public float flTopLeftX;
    public float flTopLeftY;
    public float flBottomRightX;
    public float flBottomRightY;
    public float flWidth;
    public float flHeight;
    public float flDirX;
    public float flDirY;
    public float flPointerMasterX;
    public float flPointerMasterY;
    /// <summary>
    /// The raw 0 to 65535 master coordinates, kept without conversion to world units.
    /// </summary>
    public uint dwPointerMasterX;
    public uint dwPointerMasterY;
    public bool bPointerMasterPosValid;
    public bool bPointerMasterKeysValid;
    public bool bPointerMasterButtonLPressed;
    public bool bPointerMasterButtonRPressed;
    public bool bPointerMasterButtonLClicked;
    public bool bPointerMasterButtonRClicked;
    /// <summary>
    /// Holds the camera code minus 160 from the last control record that was read, whichever
    /// pointer that record was for.
    /// </summary>
    public uint dwPointerMasterCamera;
    SafeFileHandle sHandle;
    // INVALID_HANDLE_VALUE until Attach; a zero handle would be standard input outside Windows.
    IntPtr hHandle = new IntPtr(-1);
    /// <summary>
    /// The base of the mapped view. It is passed to UnmapViewOfFile in Detach.
    /// </summary>
    unsafe Byte* pucILSAllMemory;

    /// <summary>
    /// These typed pointers point into the same mapped view as pucILSAllMemory, so they are only
    /// valid while it is mapped.
    /// </summary>
    unsafe ILS_ALL_MEMORY* pstILSAllMemory;
    unsafe ILS_PROPERTIES* pstILSProperties;
    unsafe ILS_COMMAND_STATUS* pstILSCommandStatus;
    unsafe ILS_FIFO_C2G_POINTER_XYK* pstFifoC2GXYKCtrl;
    unsafe ILS_FIFO_G2C_POINTER_COMMANDS* pstFifoG2CPointerCommandCtrl;
    unsafe ILSXYK* pstEntriesXYK;
    unsafe ILSPCMD* pstEntriesPCMD;

    /// <summary>
    /// One FIFO pointer per camera, up to ILSMAXCAMS. Update and UpdateCommands use only index 0.
    /// </summary>
    unsafe ILS_FIFO_C2G_POINTER_XYK*[] pstFifoC2GXYK = new ILS_FIFO_C2G_POINTER_XYK*[ILSCONSTANTS.ILSMAXCAMS];
    unsafe ILS_FIFO_G2C_POINTER_COMMANDS*[] pstFifoG2CPointerCommand = new ILS_FIFO_G2C_POINTER_COMMANDS*[ILSCONSTANTS.ILSMAXCAMS];

    bool bAttachSuccessful;
    /// <summary>
    /// Makes sure the invalid-shared-memory message is logged once, not every frame.
    /// </summary>
    bool bUpdatePrintedSharedMemoryError;
    string strErrorText;
    /// <summary>
    /// False until the first Update that finds a valid handle flushes camera 0's input FIFO.
    /// </summary>
    bool bFIFOXYKFlushed;
    /// <summary>
    /// The master pointer's previous button states, used for rising-edge click detection across
    /// control records.
    /// </summary>
    bool bPointerMasterButtonLPressedLast;
    bool bPointerMasterButtonRPressedLast;

    bool[] bPointerButtonLPressedLast = new bool[ILSCONSTANTS.ILSMAXPOINTERS];
    bool[] bPointerButtonRPressedLast = new bool[ILSCONSTANTS.ILSMAXPOINTERS];
    

    /// <summary>
    /// The consumer-side flush moves the read index up to the write index, discarding entries that
    /// have not been read.
    /// </summary>
    unsafe void FIFOXYK_Flush(uint dwCamera)
    {
        (*pstFifoC2GXYK[dwCamera]).dwReadIndex = (*pstFifoC2GXYK[dwCamera]).dwWriteIndex;
    }


    /// <summary>
    /// Equal read and write indices mean the buffer is empty. One slot is always left unused, so a
    /// full buffer never looks like this.
    /// </summary>
    unsafe bool FIFOXYK_IsEmpty(uint dwCamera)
    {
        if ((*pstFifoC2GXYK[dwCamera]).dwReadIndex == (*pstFifoC2GXYK[dwCamera]).dwWriteIndex)
            return true;
        return false;
    }

    /// <summary>
    /// The buffer is full when the write index sits one slot behind the read index. For a size of
    /// 8, that is read 5 with write 4, or read 0 with write 7.
    /// </summary>
    unsafe bool FIFOXYK_IsFull(uint dwCamera)
    {
        if ((*pstFifoC2GXYK[dwCamera]).dwWriteIndex < (*pstFifoC2GXYK[dwCamera]).dwReadIndex)
        {
            if ((*pstFifoC2GXYK[dwCamera]).dwWriteIndex == (*pstFifoC2GXYK[dwCamera]).dwReadIndex - 1)
                return true;
            return false;
        }
        // This covers the case where write is at or past read: full means write has reached the
        // last slot before wrapping onto read.
        if ((*pstFifoC2GXYK[dwCamera]).dwWriteIndex == (*pstFifoC2GXYK[dwCamera]).dwReadIndex + ILSCONSTANTS.ILSFIFOSIZEXYK - 1)
            return true;
        return false;
    }
    /// <summary>
    /// For a size of 8 with write 2 and read 6, the count wraps to 8 + 2 - 6 = 4. With write 6 and
    /// read 2, it is 6 - 2 = 4.
    /// </summary>
    unsafe uint FIFOXYK_GetNumCurrentEntries(uint dwCamera)
    {
        if ((*pstFifoC2GXYK[dwCamera]).dwWriteIndex < (*pstFifoC2GXYK[dwCamera]).dwReadIndex)
            return ILSCONSTANTS.ILSFIFOSIZEXYK + (*pstFifoC2GXYK[dwCamera]).dwWriteIndex - (*pstFifoC2GXYK[dwCamera]).dwReadIndex;
        return (*pstFifoC2GXYK[dwCamera]).dwWriteIndex - (*pstFifoC2GXYK[dwCamera]).dwReadIndex;
    }
    /// <summary>
    /// The free count is always the size minus 1 minus the current count. For write 2 and read 6
    /// that is 6 - 2 - 1 = 3, and 3 + 4 = 7.
    /// </summary>
    unsafe uint FIFOXYK_GetNumFreeEntries(uint dwCamera)
    {
        if ((*pstFifoC2GXYK[dwCamera]).dwWriteIndex < (*pstFifoC2GXYK[dwCamera]).dwReadIndex)
            return (*pstFifoC2GXYK[dwCamera]).dwReadIndex - (*pstFifoC2GXYK[dwCamera]).dwWriteIndex - 1;
        return ILSCONSTANTS.ILSFIFOSIZEXYK + (*pstFifoC2GXYK[dwCamera]).dwReadIndex - (*pstFifoC2GXYK[dwCamera]).dwWriteIndex - 1;
    }

    /// <summary>
    /// The producer-side flush moves the write index back to the read index, so queued commands
    /// that have not been read are dropped.
    /// </summary>
    unsafe void FIFOPCMDS_Flush(uint dwCamera)
    {
        (*pstFifoG2CPointerCommand[dwCamera]).dwWriteIndex = (*pstFifoG2CPointerCommand[dwCamera]).dwReadIndex;
    }


    /// <summary>
    /// The command FIFOs use the same one-empty-slot ring-buffer rule as the input FIFOs, with
    /// ILSFIFOSIZECMDPTR as the size.
    /// </summary>
    unsafe bool FIFOPCMDS_IsEmpty(uint dwCamera)
    {
        if ((*pstFifoG2CPointerCommand[dwCamera]).dwReadIndex == (*pstFifoG2CPointerCommand[dwCamera]).dwWriteIndex)
            return true;
        return false;
    }

    /// <summary>
    /// Full when one more write would make write equal to read, which would be indistinguishable
    /// from empty.
    /// </summary>
    unsafe bool FIFOPCMDS_IsFull(uint dwCamera)
    {
        if ((*pstFifoG2CPointerCommand[dwCamera]).dwWriteIndex < (*pstFifoG2CPointerCommand[dwCamera]).dwReadIndex)
        {
            if ((*pstFifoG2CPointerCommand[dwCamera]).dwWriteIndex == (*pstFifoG2CPointerCommand[dwCamera]).dwReadIndex - 1)
                return true;
            return false;
        }
        if ((*pstFifoG2CPointerCommand[dwCamera]).dwWriteIndex == (*pstFifoG2CPointerCommand[dwCamera]).dwReadIndex + ILSCONSTANTS.ILSFIFOSIZECMDPTR - 1)
            return true;
        return false;
    }
    /// <summary>
    /// Counts the pending commands, wrapping by ILSFIFOSIZECMDPTR when the write index is below the
    /// read index.
    /// </summary>
    unsafe uint FIFOPCMDS_GetNumCurrentEntries(uint dwCamera)
    {
        if ((*pstFifoG2CPointerCommand[dwCamera]).dwWriteIndex < (*pstFifoG2CPointerCommand[dwCamera]).dwReadIndex)
            return ILSCONSTANTS.ILSFIFOSIZECMDPTR + (*pstFifoG2CPointerCommand[dwCamera]).dwWriteIndex - (*pstFifoG2CPointerCommand[dwCamera]).dwReadIndex;
        return (*pstFifoG2CPointerCommand[dwCamera]).dwWriteIndex - (*pstFifoG2CPointerCommand[dwCamera]).dwReadIndex;
    }
    unsafe uint FIFOPCMDS_GetNumFreeEntries(uint dwCamera)
    {
        if ((*pstFifoG2CPointerCommand[dwCamera]).dwWriteIndex < (*pstFifoG2CPointerCommand[dwCamera]).dwReadIndex)
            return (*pstFifoG2CPointerCommand[dwCamera]).dwReadIndex - (*pstFifoG2CPointerCommand[dwCamera]).dwWriteIndex - 1;
        return ILSCONSTANTS.ILSFIFOSIZECMDPTR + (*pstFifoG2CPointerCommand[dwCamera]).dwReadIndex - (*pstFifoG2CPointerCommand[dwCamera]).dwWriteIndex - 1;
    }


    /// <summary>
    /// The single control input FIFO has no camera index and shares ILSFIFOSIZEXYK with the
    /// per-camera input FIFOs.
    /// </summary>
    unsafe void FIFOXYKCTRL_Flush()
    {
        (*pstFifoC2GXYKCtrl).dwReadIndex = (*pstFifoC2GXYKCtrl).dwWriteIndex;
    }


    unsafe bool FIFOXYKCTRL_IsEmpty()
    {
        if ((*pstFifoC2GXYKCtrl).dwReadIndex == (*pstFifoC2GXYKCtrl).dwWriteIndex)
            return true;
        return false;
    }

    /// <summary>
    /// The same full test as FIFOXYK_IsFull, applied to the control input FIFO.
    /// </summary>
    unsafe bool FIFOXYKCTRL_IsFull()
    {
        if ((*pstFifoC2GXYKCtrl).dwWriteIndex < (*pstFifoC2GXYKCtrl).dwReadIndex)
        {
            if ((*pstFifoC2GXYKCtrl).dwWriteIndex == (*pstFifoC2GXYKCtrl).dwReadIndex - 1)
                return true;
            return false;
        }
        if ((*pstFifoC2GXYKCtrl).dwWriteIndex == (*pstFifoC2GXYKCtrl).dwReadIndex + ILSCONSTANTS.ILSFIFOSIZEXYK - 1)
            return true;
        return false;
    }
    unsafe uint FIFOXYKCTRL_GetNumCurrentEntries()
    {
        if ((*pstFifoC2GXYKCtrl).dwWriteIndex < (*pstFifoC2GXYKCtrl).dwReadIndex)
            return ILSCONSTANTS.ILSFIFOSIZEXYK + (*pstFifoC2GXYKCtrl).dwWriteIndex - (*pstFifoC2GXYKCtrl).dwReadIndex;
        return (*pstFifoC2GXYKCtrl).dwWriteIndex - (*pstFifoC2GXYKCtrl).dwReadIndex;
    }
    /// <summary>
    /// Free entries in the control input FIFO, kept one below the size so that full and empty stay
    /// distinct.
    /// </summary>
    unsafe uint FIFOXYKCTRL_GetNumFreeEntries()
    {
        if ((*pstFifoC2GXYKCtrl).dwWriteIndex < (*pstFifoC2GXYKCtrl).dwReadIndex)
            return (*pstFifoC2GXYKCtrl).dwReadIndex - (*pstFifoC2GXYKCtrl).dwWriteIndex - 1;
        return ILSCONSTANTS.ILSFIFOSIZEXYK + (*pstFifoC2GXYKCtrl).dwReadIndex - (*pstFifoC2GXYKCtrl).dwWriteIndex - 1;
    }

    /// <summary>
    /// Drops the unread control commands by moving the write index back to the read index.
    /// </summary>
    unsafe void FIFOPCMDSCTRL_Flush()
    {
        (*pstFifoG2CPointerCommandCtrl).dwWriteIndex = (*pstFifoG2CPointerCommandCtrl).dwReadIndex;
    }


    unsafe bool FIFOPCMDSCTRL_IsEmpty()
    {
        if ((*pstFifoG2CPointerCommandCtrl).dwReadIndex == (*pstFifoG2CPointerCommandCtrl).dwWriteIndex)
            return true;
        return false;
    }

    /// <summary>
    /// The same full test as the per-camera command FIFOs, using ILSFIFOSIZECMDPTR.
    /// </summary>
    unsafe bool FIFOPCMDSCTRL_IsFull()
    {
        if ((*pstFifoG2CPointerCommandCtrl).dwWriteIndex < (*pstFifoG2CPointerCommandCtrl).dwReadIndex)
        {
            if ((*pstFifoG2CPointerCommandCtrl).dwWriteIndex == (*pstFifoG2CPointerCommandCtrl).dwReadIndex - 1)
                return true;
            return false;
        }
        if ((*pstFifoG2CPointerCommandCtrl).dwWriteIndex == (*pstFifoG2CPointerCommandCtrl).dwReadIndex + ILSCONSTANTS.ILSFIFOSIZECMDPTR - 1)
            return true;
        return false;
    }
    unsafe uint FIFOPCMDSCTRL_GetNumCurrentEntries()
    {
        if ((*pstFifoG2CPointerCommandCtrl).dwWriteIndex < (*pstFifoG2CPointerCommandCtrl).dwReadIndex)
            return ILSCONSTANTS.ILSFIFOSIZECMDPTR + (*pstFifoG2CPointerCommandCtrl).dwWriteIndex - (*pstFifoG2CPointerCommandCtrl).dwReadIndex;
        return (*pstFifoG2CPointerCommandCtrl).dwWriteIndex - (*pstFifoG2CPointerCommandCtrl).dwReadIndex;
    }
    /// <summary>
    /// Free entries in the control command FIFO. For a size of 8 with read and write both at 3,
    /// this gives 8 + 3 - 3 - 1 = 7.
    /// </summary>
    unsafe uint FIFOPCMDSCTRL_GetNumFreeEntries()
    {
        if ((*pstFifoG2CPointerCommandCtrl).dwWriteIndex < (*pstFifoG2CPointerCommandCtrl).dwReadIndex)
            return (*pstFifoG2CPointerCommandCtrl).dwReadIndex - (*pstFifoG2CPointerCommandCtrl).dwWriteIndex - 1;
        return ILSCONSTANTS.ILSFIFOSIZECMDPTR + (*pstFifoG2CPointerCommandCtrl).dwReadIndex - (*pstFifoG2CPointerCommandCtrl).dwWriteIndex - 1;
    }
};
