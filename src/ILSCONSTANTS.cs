/// <summary>
/// Compile-time constants shared by the game code: test limits, pointer command codes 0 to 9,
/// control command codes from 80, and sizes used by the shared-memory layout structs.
/// </summary>
public static class ILSCONSTANTS
{
    // Test limits

    public const int TESTNUMPOINTERS = 80;
    /// <summary>
    /// TESTNUMPOINTERS is the number of pointers MagicCirclesHandler scans each frame, so it must
    /// not exceed the length of the interface's pointer arrays.
    /// </summary>
    public const int MYTESTPOINTER = 26;
    /// <summary>
    /// Equals the count of pointer command codes below (0 through 9), so any command code can index
    /// an array of this length.
    /// </summary>
    public const int NUMCOMMANDS = 10;

    // Define the command constants
    public const int ILSPTRCOMMAND_VIBRATE_SHORT = 0;
    public const int ILSPTRCOMMAND_VIBRATE_NORMAL = 1;
    public const int ILSPTRCOMMAND_VIBRATE_LONG = 2;
    public const int ILSPTRCOMMAND_VIBRATE_SHORT_DOUBLE = 3;
    public const int ILSPTRCOMMAND_VIBRATE_NORMAL_DOUBLE = 4;
    public const int ILSPTRCOMMAND_VIBRATE_LONG_DOUBLE = 5;
    public const int ILSPTRCOMMAND_LED_ON_500MSEC_RED = 6;
    public const int ILSPTRCOMMAND_LED_ON_500MSEC_YELLOW = 7;
    public const int ILSPTRCOMMAND_LED_ON_500MSEC_GREEN = 8;
    public const int ILSPTRCOMMAND_LASER_RED_ON_500MSEC = 9;

    // Define the control command constants
    public const int ILSCTRLCOMMAND_CORNER_DETECTION_START = 80;
    public const int ILSCTRLCOMMAND_CORNER_DETECTION_END = 81;
    public const int ILSCTRLCOMMAND_CORNER_DETECTION_RETRIGGER = 82;
    public const int ILSCTRLCOMMAND_CORNER_DETECTION_SET = 83;


    // Constants for the memory structure
    public const int ILSMEMSTRUCTSIZE = 39380588;
    public const int ILSMEMSTRUCTVERSION = 571610113;
    /// <summary>
    /// Sizes the per-camera offset arrays in ILS_ALL_MEMORY.
    /// </summary>
    public const int ILSMAXCAMS = 16;
    /// <summary>
    /// Sizes dwPointerSelect in ILSPCMD, one slot per pointer.
    /// </summary>
    public const int ILSMAXPOINTERS = 600;
    public const int ILSFIFOSIZEXYK = 16000;
    /// <summary>
    /// Each pointer FIFO holds 200 more entries than there are pointers, giving 800.
    /// </summary>
    public const int ILSFIFOSIZECMDPTR = (ILSMAXPOINTERS + 200);
    public const int ILSFIFOSIZEPTRLOGIN = (ILSMAXPOINTERS + 200);
    public const int ILSFIFOSIZEPTRASSIGN = (ILSMAXPOINTERS + 200);
    public const int LOGLINECHARS = 256;
    /// <summary>
    /// Each log FIFO holds 200 entries.
    /// </summary>
    public const int ILSFIFOSIZELOGPROC = 200;
    public const int ILSFIFOSIZELOGXYK = 200;
    public const int ILSFIFOSIZELOGPTRCMD = 200;
    public const int ILSFIFOSIZELOGLOGIN = 200;
    public const int ILSFIFOSIZELOGASSIGN = 200;
    public const int ILSFIFOSIZELOGGAME = 200;
}
