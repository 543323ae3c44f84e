/// <summary>
/// Target commands that button clicks become in game mode 0; each value is the command slot
/// (under ILSCONSTANTS.NUMCOMMANDS) that carries it.
/// </summary>
public enum CommandFromMouseToSharRegion
{
    eCommandSelectLowTarget,
    eCommandSelectHighTarget,
    eCommandToggleAutoController
}
