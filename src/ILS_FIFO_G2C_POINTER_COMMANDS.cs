/// <summary>
/// FIFO header: structure size, write index, read index and entry count.
/// </summary>
internal struct ILS_FIFO_G2C_POINTER_COMMANDS
  {
    public uint dwSizeOfStructure;
    public uint dwWriteIndex;
    public uint dwReadIndex;
    public uint dwEntries;
  }
