/// <summary>
/// Header of the shared memory block: size and version fields, then uint offset fields for each
/// section. Four FIFO kinds have one offset per camera, up to ILSMAXCAMS. A 4000-byte
/// zero-terminated separation string ends the struct.
/// </summary>
internal unsafe struct ILS_ALL_MEMORY
  {
    public uint dwSizeOfStructure;
    public uint dwVersionOfStructure;
    public uint dwOfsILS_PROPERTIES;
    public uint dwOfsILS_COMMAND_STATUS;
    /// <summary>
    /// Each of these four arrays holds one uint per camera, index 0 to 15.
    /// </summary>
    public fixed uint dwOfsILS_FIFO_C2G_POINTER_XYK[ILSCONSTANTS.ILSMAXCAMS];
    public fixed uint dwOfsILS_FIFO_G2C_POINTER_COMMANDS[ILSCONSTANTS.ILSMAXCAMS];
    public fixed uint dwOfsILS_FIFO_C2G_POINTER_LOGIN[ILSCONSTANTS.ILSMAXCAMS];
    public fixed uint dwOfsILS_FIFO_G2C_POINTER_ASSIGN[ILSCONSTANTS.ILSMAXCAMS];
    public uint dwOfsILS_FIFO_C2L_LOG_PROC;
    public uint dwOfsILS_FIFO_C2L_LOG_XYK;
    public uint dwOfsILS_FIFO_C2L_LOG_PTRCMD;
    public uint dwOfsILS_FIFO_C2L_LOG_LOGIN;
    public uint dwOfsILS_FIFO_C2L_LOG_ASSIGN;
    public uint dwOfsILS_FIFO_G2L_LOG_GAME;
    public uint dwOfsILS_FIFO_C2G_POINTER_XYK_CTRL;
    public uint dwOfsILS_FIFO_G2C_POINTER_COMMANDS_CTRL;
    public fixed byte cSeparationCharStringZeroTerminated[4000];
  }
