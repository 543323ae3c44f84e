/// <summary>
/// FIFO header for camera-to-game reports; the ring of entries follows it, and dwWriteIndex and
/// dwReadIndex index that ring.
/// </summary>
internal struct ILS_FIFO_C2G_POINTER_XYK
  {
    public uint dwSizeOfStructure;
    public uint dwWriteIndex;
    public uint dwReadIndex;
    public uint dwEntries;
  }
