/// <summary>
/// One report: frame number, pointer number, X, Y and dwKey.
/// </summary>
internal struct ILSXYK
  {
    public uint dwFrameNumber;
    public uint dwPointerNumber;
    public uint dwX;
    public uint dwY;
    public uint dwKey;
  }
