using UnityEngine;

/**
 * SettingsFromMyINI
 * 
 * Holds the various game options so that we could try out the game modes and possibilities
 * during testing and bench review of the game engine.
 * 
 * */

public class SettingsFromMyINI
{

    // PUBLIC CLASS MEMBER VARIABLES 

    // file and path that RayLaser looks in to read game settings

    public static string strPathToSharedMemoryINI;


    //  game mode (0 = button clicks mapped to target commands, 2 = corner point calibration)
    public static int iGameMode = 1;

    //  master pointer index for indp to use with target selection commands
    public static uint dwMasterPointer = 0;

    //  normally false, if true we may dump shared memory variables that we want to see what they look like
    public static bool bDebugLogSharedMemoryDetails = false;

    // helps identify the sphere of interest to decide it has targetted something
    public static float fRadius = 3.0f;

    // how fast the ILS smoothly glides between targets
    public static float fMoveSpeed = 3.0f;

}   // public class SettingsFromMyINI
