/// <summary>
/// A command code plus one select slot for each of 600 pointers.
/// </summary>
internal unsafe struct ILSPCMD
  {
    public uint dwCommandCode;
    public fixed uint dwPointerSelect[ILSCONSTANTS.ILSMAXPOINTERS];
  }
