using System;
using System.Collections.Generic;
using UnityEngine;

/** CursorsScript
 * 
 * Keeps track of the position of all of the 80 ILS cursors.
 * 
 * Starts by instantiating each cursor at the origin.
 * 
 * Then the cursors that are valid are mapped to the current ILS pointer location.
 * 
 * */
public class CursorsScript : MonoBehaviour
{

    // PUBLIC SET IN UNITY INSPECTOR 

    // prefab for a cursor to follow each of the ILS pointers.
    public GameObject goILSCursorPrefab;



    // PRIVATE CLASS MEMBER VARIABLES
    // instance of the ILSMemoryInterface, used to find out where the ILS pointers are, if they are not detected, etc.
    private ILSMemoryInterface clsILSMemoryInterface;

    // List of cursor objects, noted and keyed by the ILS pointer position index. 
    private List<GameObject> listgoILSCursors;



    /** Start is called before the first frame update
     * 
     * creates 80 instances of the cursor sprites, each colored by its index.
     * 
     * */

    void Start()
    {

        // setup ILS memory interface pointer
        clsILSMemoryInterface = GameObject.Find("ILSMemoryInterface").GetComponent<ILSMemoryInterface>();

        // Create a list of cursor objects the same size as ILS_PointerExchange has.
        listgoILSCursors = new List<GameObject>();

        // Reused for every cursor; the renderer keeps its own copy of the colour value, so
        // changing this struct later does not affect earlier cursors.
        Color clColor = new Color(0f, 0f, 0f);
        Vector3 v = new Vector3(0f, 0f, 0f);

        // this creates the cursors in order, giving each a color based on its index
        for (int i = 0; i < ILSCONSTANTS.TESTNUMPOINTERS; i++)
        {

            // make that cursor instance and add it to the cursor array
            GameObject goILSCursorInstance = Instantiate(goILSCursorPrefab, v, Quaternion.identity);
            listgoILSCursors.Add(goILSCursorInstance);

            // color the cursor from bits of its index so it's easier to tell which pointer is which
            Renderer cursorRenderer = goILSCursorInstance.GetComponent<Renderer>();
            // Mask 17 keeps bits 0 and 4, so (i & 17) is 0, 1, 16 or 17 and r can go well above 1.
            // Example: i = 17 gives 17 / 4 + 0.2 = 4.45.
            clColor.r = ((i & 17) / 4.0f) + 0.2f;
            clColor.g = 1.0f;
            // Same mask on i shifted right by 2, which tests bits 2 and 6. Example: i = 4 gives b
            // = 1 / 4 + 0.2 = 0.45.
            clColor.b = (((i >> 2) & 17) / 4.0f) + 0.2f;
            // Accessing .material gives each cursor its own material instance, so setting the
            // colour of one cursor leaves the others unchanged.
            cursorRenderer.material.color = clColor;

        }

        // The list index equals the pointer slot index, and the shared memory pointer arrays must
        // hold at least 80 entries.
        Debug.Log("80 cursors instantiated");

    }   // void Start()



    /** Update is called once per frame 
     * 
     * takes the info in clsILSMemoryInterface and makes the appropriate cursors visible and in the right location for the user to see
     * and be manipulated by the ILS hardware cursors..
     * 
     * */
    void Update()
    {

        // declare and clear all the local variables
        Color clColor = new Color(0f, 0f, 0f);
        // Only r is ever set; g and b stay 0, so a cursor whose button is pressed is drawn in
        // shades of red.
        Color clcolorCommand = new Color(0f, 0f, 0f);
        Renderer renderer;

        // go through all 80 ILS cursors for whichever ones are still valid
        int loop = UnityEngine.Random.Range(0, ILSCONSTANTS.TESTNUMPOINTERS - 1);
        for (int i = 0; i < ILSCONSTANTS.TESTNUMPOINTERS; i++)
        {

            // to ensure that we don't look at the same pointer first each time, we randomly pick
            // a start point and then roll over around the pointers.
            loop++;
            // Wraps the index back to 0, so one pass still visits each of the 80 slots exactly
            // once.
            if (loop > (ILSCONSTANTS.TESTNUMPOINTERS - 1))
                loop = 0;

            // if this ILS pointer is being detected and the position slot is valid
            if ((clsILSMemoryInterface.bPointerPosValid[loop] == true) && (clsILSMemoryInterface.bPointerKeysValid[loop] == true))
            {

                // take the array position and make it the proper color so it's easier to tell which pointer is which
                clColor.r = ((loop & 17) / 4.0f) + 0.2f;
                clColor.g = 1.0f;
                clColor.b = (((loop >> 2) & 17) / 4.0f) + 0.2f;

                // get the cursor object that corresponds with this slot of the ILS buffer
                GameObject goILSCursor = listgoILSCursors[loop];

                // pointer position in unity world space with 0,0 in the middle of the screen.
                float cursorX = clsILSMemoryInterface.flPointerX[loop];
                float cursorY = clsILSMemoryInterface.flPointerY[loop];

                // cast to a 2D position and move the cursor as we move the pointer 
                goILSCursor.transform.position = new Vector2(cursorX, cursorY);

                // get a handle to the renderer
                renderer = goILSCursor.GetComponent<Renderer>();

                // show this cursor
                renderer.enabled = true;

                // if any button is pressed, show the command color until the button is released
                if( (clsILSMemoryInterface.bPointerButtonLPressed[loop] == true) || (clsILSMemoryInterface.bPointerButtonRPressed[loop] == true) )
                {
                    // start from a pretty dark color
                    clcolorCommand.r = 0.25f;

                    // depending on which button(s) are pressed, adjust the cursor color
                    if ((clsILSMemoryInterface.bPointerButtonLPressed[loop] == true) && (clsILSMemoryInterface.bPointerButtonRPressed[loop] == true))
                        clcolorCommand.r = 1f;
                    else
                    {
                        // When both buttons are pressed the branch above already gave 1; otherwise
                        // left gives 0.5 and right gives 0.75.
                        if (clsILSMemoryInterface.bPointerButtonLPressed[loop] == true)
                            clcolorCommand.r = 0.5f;
                        if (clsILSMemoryInterface.bPointerButtonRPressed[loop] == true)
                            clcolorCommand.r = 0.75f;
                    }

                    renderer.material.color = clcolorCommand;
                }
                else
                {
                    // so that other unity scripts can use this color information, it's stored in the material's color member                
                    renderer.material.color = clColor;
                }


                // >>> THIS SECTION HANDLES DECODING THE OLD INDP BUTTON CLICKS AND MAPPING THEM INTO TARGET OPTIONS

                if( SettingsFromMyINI.iGameMode == 0 )
                {

                    // for now lets assume we have no changes
                    uint dwNewCommandValue = 0xffffffff;

                    // if this ILS pointer WAS clicked with both buttons since the last time we read
                    if ((clsILSMemoryInterface.bPointerButtonLClicked[loop] == true) && (clsILSMemoryInterface.bPointerButtonRClicked[loop] == true))
                    {

                        // only ILS pointer index zero uses the dual click.
                        if (loop == 0)
                        {
                            // When both clicks are seen on a pointer other than 0, nothing is
                            // sent, although the flags below are still cleared.
                            dwNewCommandValue = (uint)CommandFromMouseToSharRegion.eCommandSelectLowTarget;
                        }

                    }
                    else
                    {

                        // lower left button
                        if ((clsILSMemoryInterface.bPointerButtonLClicked[loop] == true) && (loop == 79))
                        {
                            // Only slot 79's left click maps to a command here; for every other
                            // slot the click is dropped once the flags are cleared.
                            dwNewCommandValue = (uint)CommandFromMouseToSharRegion.eCommandSelectHighTarget;
                        }

                        // upper right button
                        if ((clsILSMemoryInterface.bPointerButtonRClicked[loop] == true) && (loop == 26))
                        {
                            // Only slot 26's right click maps to a command here.
                            dwNewCommandValue = (uint)CommandFromMouseToSharRegion.eCommandToggleAutoController;
                        }

                    }


                    // no matter what combination of same command over and over, clear these so the button does the job once per press.
                    clsILSMemoryInterface.bPointerButtonLClicked[loop] = false;
                    // Clearing the clicks even when no command was mapped stops an old click from
                    // firing later together with a newer one.
                    clsILSMemoryInterface.bPointerButtonRClicked[loop] = false;

                    // and only bump the page if we have a targetted value that meets the above criteria.
                    if (dwNewCommandValue != 0xffffffff)
                    {
                        // The enum value is used directly as the first index, so
                        // dwCommandCollector must have a row for each command value and a column
                        // for each of the 80 slots.
                        clsILSMemoryInterface.dwCommandCollector[dwNewCommandValue, loop] = 1;
                        clsILSMemoryInterface.dwCommandChanged[dwNewCommandValue] = 1;
                    }

                }

            }
            else
            {

                // find the renderer, then hide this cursor because it has no recently valid data behind it.  
                renderer = listgoILSCursors[loop].GetComponent<Renderer>();
                // Hiding leaves the cursor at its last position, so it shows up there until the
                // next valid update moves it.
                renderer.enabled = false;

            }

        }   // for (int i = 0; i < ILSCONSTANTS.TESTNUMPOINTERS; i++)

    }   // void Update()

}   // public class CursorsScript : MonoBehaviour
