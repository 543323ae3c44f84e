/// <summary>
/// FIFO header; dwWriteIndex and dwReadIndex follow the entries in the ring.
/// </summary>
internal struct ILS_FIFO_C2G_POINTER_XYK
  {
    public uint dwSizeOfStructure;
    public uint dwWriteIndex;
    public uint dwReadIndex;
    public uint dwEntries;
  }
