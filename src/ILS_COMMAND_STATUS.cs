/// <summary>
/// Six uint status fields, starting with this structure's own size.
/// </summary>
internal struct ILS_COMMAND_STATUS
  {
    public uint dwSizeOfStructure;
    public uint dwCommand2Service;
    public uint dwStatusService;
    public uint dwServiceErrorCode;
    public uint dwStatusGame;
    public uint dwServiceAliveCounter;
  }
