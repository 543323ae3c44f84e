using System.Security.Cryptography;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/** CornerPoints
 * 
 * Keeps track of the location and use of the corner points for the calibration process.
 * 
 * Implemented as a state machine, Start instantiates the points,
 * and then the first state waits for the upper button on the master pointer
 * to be clicked in order to start the calibration.
 * 
 * The state machine has 14 states to handle all the calibration code, 
 * some of them return right away without taking an action just to separate the calibration
 * into clearly identified sub-states.
 * 
 * */
public class CornerPoints : MonoBehaviour
{
    // PUBLIC CLASS MEMBER VARIABLES TO SETUP IN THE UNITY INSPECTOR:

    // the default corner point color is solid red
    public GameObject goRed;

    // we make a currently targeted corner Yellow to draw the master pointer's attention to it
    public GameObject goYellow;

    // when the corner has been successfully touched, it's color will be Green
    public GameObject goGreen;



    // PRIVATE CLASS MEMBER VARIABLES

    // Instances of the three corner point colors that we actually use in the program 
    private SpriteRenderer srRed;
    /// <summary>
    /// Only the sprite of each of these renderers is copied onto the corner points; their colour
    /// and material settings are never used.
    /// </summary>
    private SpriteRenderer srYellow;
    private SpriteRenderer srGreen;

    // instance of our class that handles reading the shared memory
    private ILSMemoryInterface clsILSMemoryInterface;

    // List of GameObjects and corresponding SpriteRenderers for the 4 corner points
    private List<GameObject> listgoCornerPoints;
    /// <summary>
    /// Kept index-aligned with listgoCornerPoints: index 0 is top left, 1 top right, 2 bottom left,
    /// 3 bottom right.
    /// </summary>
    private List<SpriteRenderer> listsrCornerPoints;

    // Instance of the text object at the screen center where we display the help message
    private TextMeshPro txtCenterText;

    // coordinates for all four of the corner points, as clicked with the master pointer
    private uint dwTLX;
    /// <summary>
    /// Raw master pointer coordinates captured at each corner click, stored unconverted and sent in
    /// the order TL, TR, BL, BR.
    /// </summary>
    private uint dwTLY;
    private uint dwTRX;
    private uint dwTRY;
    private uint dwBLX;
    private uint dwBLY;
    private uint dwBRX;
    private uint dwBRY;



    /** Start
     * 
     * The game has just started, so we create the corner points in the same order that the user needs to select them.
     * 
     * calibration state machine starts at state 0
     * 
     * */

    void Start()
    {

        Debug.Log("CornerPoints.Start");

        // Outside game mode 2 nothing is created and iCornerDetectState stays -1, so Update
        // returns at once and the lists stay null.
        if ( SettingsFromMyINI.iGameMode == 2)
        {


            int loop;
            Vector3 v = new Vector3(0f, 0f, 0f);

            // set up the ILSMemoryInterface instance for ourselves, and all the other objects in the scene to use
            clsILSMemoryInterface = GameObject.Find("ILSMemoryInterface").GetComponent<ILSMemoryInterface>();

            // this is a list of GameObject pointers, which allows easy removal and use by other methods
            listgoCornerPoints = new List<GameObject>();

            // we store SpriteRenderers because we need to change colors later
            listsrCornerPoints = new List<SpriteRenderer>();

            // SpriteRenderers are how we get the handle of the corner sprite representing each of our colors
            srRed = goRed.GetComponent<SpriteRenderer>();
            srYellow = goYellow.GetComponent<SpriteRenderer>();
            srGreen = goGreen.GetComponent<SpriteRenderer>();

            // this references the text object at the center of the height/width of the screen
            txtCenterText = this.GetComponent<TextMeshPro>();
            // Only logged; when the component is missing the next line throws, so this object must
            // carry a TextMeshPro component.
            if (txtCenterText == null)
                Debug.Log("Error: txtCenterText is null");
            else
                Debug.Log("txtCenterText is valid");

            // on screen text that we display for the master pointers
            txtCenterText.text = "Click the upper button on the master pointer to start calibration";

            // figure out the center of the camera, plus how far away from the camera to plot the corners.
            float cameraHalfHeight = Camera.main.orthographicSize;
            // orthographicSize is half the view height, so this is half the view width; the
            // corners are placed relative to a camera centred on the world origin.
            float cameraHalfWidth = Camera.main.aspect * cameraHalfHeight;

            // We use as much of the screen corners as we can, in order to force the pointers to spread out and get good calibration.
            float cornerPointInsideScreenPercentage = 95.0f;
            // The inset uses the half width for both axes, so the vertical inset equals the
            // horizontal one. Example: size 5 and aspect 1.6 give half width 8 and an inset of 8 *
            // 0.05 = 0.4.
            float cornerPointAdjustment = cameraHalfWidth * ((100f - cornerPointInsideScreenPercentage)/ 100f);

            // so then we get far left equals - cameraHalfWidth + cornerPointAdjustment, etc.
            // 
            // the upper left corner goes in the #0 array position.
            for (loop = 0; loop < 4; loop++)
            {
                // The order here has to match the state machine, which turns indices 0 to 3 yellow
                // in the order TL, TR, BL, BR.
                switch (loop)
                {
                    case 0:
                        v.x = -cameraHalfWidth + cornerPointAdjustment;
                        v.y = cameraHalfHeight - cornerPointAdjustment;
                        break;
                    case 1:
                        v.x = cameraHalfWidth - cornerPointAdjustment;
                        v.y = cameraHalfHeight - cornerPointAdjustment;
                        break;
                    case 2:
                        v.x = -cameraHalfWidth + cornerPointAdjustment;
                        v.y = -cameraHalfHeight + cornerPointAdjustment;
                        break;
                    case 3:
                        v.x = cameraHalfWidth - cornerPointAdjustment;
                        v.y = -cameraHalfHeight + cornerPointAdjustment;
                        break;
                }

                // adds it to the lists for use by the rest of the program, and adjusts the scale so it's 20% the normal size.
                GameObject goPoint = Instantiate(goRed, v, Quaternion.identity);
                listgoCornerPoints.Add(goPoint);
                listsrCornerPoints.Add(goPoint.GetComponent<SpriteRenderer>());
                // A z scale of 0 flattens the sprite, which has no effect on a 2D sprite renderer.
                goPoint.transform.localScale = new Vector3(0.2f, 0.2f, 0f);                
            }

            Debug.Log("All 4 corner points instantiated");

            // the points are ready, so the state machine can wait for the user input.
            iCornerDetectState = 0;

            // OK the state machine is ready to start now.
            Debug.Log("CornerPoint state machine started");

        }

    }   // void Start()


    
    /** Update is called once per frame
     * 
     * Runs the calibration state machine.
     * 
     * */

    int iCornerDetectState = -1;
    /// <summary>
    /// -1 means no command has been timed yet; the first calibration frame starts the 800 ms window
    /// without sending.
    /// </summary>
    int iTickCountLast = -1;
    void Update()
    {

        // if we are not in calibration mode
        if ( iCornerDetectState == -1 )
        {
            return;

        }

        // only send the calibration indicator command every 800 ms when in calibration mode
        {
            // track how long we've been running, so we never flood the command channel.
            int iTickCountCurrent = System.Environment.TickCount;

            // if this is the first time that we've ever done this start counting from now
            if (iTickCountLast == -1)
                iTickCountLast = iTickCountCurrent;

            // if at least 800 ms have passed since we last sent it, send it again.
            if (iTickCountCurrent >= iTickCountLast + 800)
            {

                // keep track of this tick count so we can time the next send
                iTickCountLast = iTickCountCurrent;

                // Command 82 is sent only while the master data is valid; a missed period is not
                // made up later.
                if ( clsILSMemoryInterface.bPointerMasterPosValid == true && clsILSMemoryInterface.bPointerMasterKeysValid == true )
                    clsILSMemoryInterface.SendControlCommand(ILSCONSTANTS.ILSCTRLCOMMAND_CORNER_DETECTION_RETRIGGER, null);

            }
        }



        // We track clicks, but ignore hold down states as they are pass through states while a mouse button is down.. 

        // We don't advance until Pointer Location Valid and Keys Valid are TRUE
        // and the expected button has been clicked on the master pointer.

        switch (iCornerDetectState)
        {

            // this is the InitialState, 
            case 0:

                // Since data did not come though, we have not been clicked on!
                if (!clsILSMemoryInterface.bPointerMasterPosValid)
                    return;

                // Keys must be valid, otherwise we can't be clicking on the display.
                if (!clsILSMemoryInterface.bPointerMasterKeysValid)
                    return;

                // wait until the upper button is clicked on the master pointer before we start calibration.
                if (!clsILSMemoryInterface.bPointerMasterButtonRClicked)
                    return;

                // opening button is pressed, start calibration
                clsILSMemoryInterface.bPointerMasterButtonRClicked = false;
                // The left click flag is cleared as well, so a lower button click made before
                // calibration cannot finish the first corner at once.
                clsILSMemoryInterface.bPointerMasterButtonLClicked = false;

                // tell the LED that we are doing calibration.
                clsILSMemoryInterface.SendControlCommand(ILSCONSTANTS.ILSCTRLCOMMAND_CORNER_DETECTION_START, null);

                // start the calibration.
                iCornerDetectState++;
                // Each state does its work and returns, so the state machine advances at most one
                // state per frame.
                return;




            // Upper Left.
            case 1:


                // make the first corner point yellow
                listsrCornerPoints[0].sprite = srYellow.sprite;

                txtCenterText.text = "Click the top left corner with the lower button on the master pointer";

                // then wait for the click on this corner.
                iCornerDetectState++;
                // State 2 waits for a fresh left click, and state 0 already cleared the old one.
                return;

            // wait until the lower button is clicked on the first corner.
            case 2:

                // Since data did not come this pass though, we have not been clicked on!
                if (!clsILSMemoryInterface.bPointerMasterPosValid)
                    return;

                // Keys must be valid, otherwise we can't be clicking on the display.
                if (!clsILSMemoryInterface.bPointerMasterKeysValid)
                    return;

                // if the lower left mouse button is pressed, advance to next state.
                if (!clsILSMemoryInterface.bPointerMasterButtonLClicked)
                    return;

                // lower button is pressed, go to next state
                clsILSMemoryInterface.bPointerMasterButtonLClicked = false;

                // store off this pointer location.
                dwTLX = clsILSMemoryInterface.dwPointerMasterX;
                // The corner is taken from where the pointer is when the click is read, not from
                // the corner sprite's position.
                dwTLY = clsILSMemoryInterface.dwPointerMasterY;

                iCornerDetectState++;
                return;




            // Upper Right.
            case 3:

                // top left corner now turns green because we've captured its
                // location data using the pointer, so it's Green, for done.
                listsrCornerPoints[0].sprite = srGreen.sprite;

                // the upper right corner point turns yellow until the pointer clicks it.
                listsrCornerPoints[1].sprite = srYellow.sprite;

                txtCenterText.text = "Click the top right corner with the lower button on the master pointer";

                // now show the user to click the upper right corner 
                iCornerDetectState++;
                return;

            // advance one frame before the second corner can be clicked.
            case 4:
                // The spacer state gives the new yellow prompt a frame on screen before a click
                // can be accepted for this corner.
                iCornerDetectState++;
                return;

            // wait until the lower button is clicked, then advance.
            case 5:

                // Since data did not come this pass though, we have not been clicked on!
                if (!clsILSMemoryInterface.bPointerMasterPosValid)
                    return;

                // Keys must be valid, otherwise we can't be clicking on the display.
                if (!clsILSMemoryInterface.bPointerMasterKeysValid)
                    return;

                // if the lower left mouse button is pressed, advance to next state.
                if (!clsILSMemoryInterface.bPointerMasterButtonLClicked)
                    return;

                // lower button is pressed, go to next state
                clsILSMemoryInterface.bPointerMasterButtonLClicked = false;

                // store off this pointer location.
                dwTRX = clsILSMemoryInterface.dwPointerMasterX;
                dwTRY = clsILSMemoryInterface.dwPointerMasterY;

                iCornerDetectState++;
                return;




            // Lower Left.
            case 6:

                // the user has clicked on the right upper, so it's done.
                listsrCornerPoints[1].sprite = srGreen.sprite;

                // the Lower left corner point turns yellow until the pointer clicks it.
                listsrCornerPoints[2].sprite = srYellow.sprite;

                txtCenterText.text = "Click the bottom left corner with the lower button on the master pointer";

                // now show the user to click the lower left corner 
                iCornerDetectState++;
                return;

            // advance one frame before the third corner can be clicked.
            case 7:
                iCornerDetectState++;
                return;

            // wait until the lower button is clicked, then advance.
            case 8:

                // Since data did not come though, we have not been clicked on!
                if (!clsILSMemoryInterface.bPointerMasterPosValid)
                    return;

                // Keys must be valid, otherwise we can't be clicking on the display.
                if (!clsILSMemoryInterface.bPointerMasterKeysValid)
                    return;

                // if the lower left mouse button is pressed, advance to next state.
                if (!clsILSMemoryInterface.bPointerMasterButtonLClicked)
                    return;

                // lower button is pressed, go to next state
                clsILSMemoryInterface.bPointerMasterButtonLClicked = false;

                // store off this pointer location.
                dwBLX = clsILSMemoryInterface.dwPointerMasterX;
                dwBLY = clsILSMemoryInterface.dwPointerMasterY;

                // move on to the next state, for the bottom right corner.
                iCornerDetectState++;
                return;




            // Lower Right.
            case 9:

                // the user has clicked on the lower left, so it's done.
                listsrCornerPoints[2].sprite = srGreen.sprite;

                // the Lower right corner point turns yellow until the pointer clicks it.
                listsrCornerPoints[3].sprite = srYellow.sprite;

                txtCenterText.text = "Click the bottom right corner with the lower button on the master pointer";

                // now show the user to click the bottom right corner 
                iCornerDetectState++;
                return;

            // advance one frame before the fourth corner can be clicked.
            case 10:
                iCornerDetectState++;
                return;

            // wait until the lower button is clicked, then finish the process and send back the calibration data
            case 11:

                // Since data did not come this pass though, we have not been clicked on!
                if (!clsILSMemoryInterface.bPointerMasterPosValid)
                    return;

                // Keys must be valid, otherwise we can't be clicking on the display.
                if (!clsILSMemoryInterface.bPointerMasterKeysValid)
                    return;

                // if the lower left mouse button is pressed, advance to next state.
                if (!clsILSMemoryInterface.bPointerMasterButtonLClicked)
                    return;

                // lower button is pressed, go to next state
                clsILSMemoryInterface.bPointerMasterButtonLClicked = false;

                // store off this pointer location.
                dwBRX = clsILSMemoryInterface.dwPointerMasterX;
                dwBRY = clsILSMemoryInterface.dwPointerMasterY;

                // move on to the next state, to send the results.
                iCornerDetectState++;
                return;


            // Send response packet.
            case 12:

                // the user has clicked on the Lower Right, so it's done.
                listsrCornerPoints[3].sprite = srGreen.sprite;

                // The receiver reads the array in this order: x before y, corners in the order TL,
                // TR, BL, BR.
                uint[] dwCalibrationResults = new uint[8];

                dwCalibrationResults[0] = dwTLX;
                dwCalibrationResults[1] = dwTLY;
                dwCalibrationResults[2] = dwTRX;
                dwCalibrationResults[3] = dwTRY;
                dwCalibrationResults[4] = dwBLX;
                dwCalibrationResults[5] = dwBLY;
                dwCalibrationResults[6] = dwBRX;
                dwCalibrationResults[7] = dwBRY;

                // D5 pads each value to five digits so the corners line up in the log; larger
                // values are printed in full.
                Debug.Log("Sending calibration corners TLX: " + dwTLX.ToString("D5") + " TLY: " + dwTLY.ToString("D5") + " TRX: " + dwTRX.ToString("D5") +
                    " TRY: " + dwTRY.ToString("D5") + " BLX: " + dwBLX.ToString("D5") + " BLY: " + dwBLY.ToString("D5") +
                    " BRX: " + dwBRX.ToString("D5") + " BRY: " + dwBRY.ToString("D5"));

                // send the calibration results command to the LED.
                clsILSMemoryInterface.SendControlCommand(ILSCONSTANTS.ILSCTRLCOMMAND_CORNER_DETECTION_SET, dwCalibrationResults);

                txtCenterText.text = "The camera has been calibrated successfully!";
                // now show show that the process has been finished
                iCornerDetectState++;
                // The success text stays on screen, and command 81 goes out on the next frame from
                // state 13.
                return;


            // calibration finished.
            case 13:

                // tell the LED that we are switching back into the mode where we display cursors
                clsILSMemoryInterface.SendControlCommand(ILSCONSTANTS.ILSCTRLCOMMAND_CORNER_DETECTION_END, null);

                // set the state machine to a state where it stops until the game is restarted.
                iCornerDetectState = -1;
                // Going back to -1 stops both the state machine and the periodic 82 command;
                // calibration only runs again after Start runs again.
                return;
        }

        return;

    }   // void Update()

    


}   // public class CornerPoints : MonoBehaviour
