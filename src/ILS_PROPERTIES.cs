/// <summary>
/// Six uint fields: features, service version, camera count, pointer count, frame rate.
/// </summary>
internal struct ILS_PROPERTIES
  {
    public uint dwSizeOfStructure;
    public uint dwFeaturesSupported;
    public uint dwVersionCamWinUSBService;
    public uint dwNumberOfCamerasSupported;
    public uint dwNumberOfPointersSupported;
    public uint dwNumberOfFramesPerSecond;
  }
