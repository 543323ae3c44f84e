using UnityEngine;
using UnityEngine.Windows;

/** class ButtonHandler
 * 
 * Everything the ButtonHandler script does happens for the master pointer.
 * 
 * If the master pointer clicks the button handled by this script a string similar to 
 * "I've been clicked by the master pointer!" will be logged to the Unity console.
 * 
 * */

public class ButtonHandler : MonoBehaviour
{

    // PRIVATE CLASS MEMBER VARIABLES

    // instance of the ILSMemoryInterface, used to get pointer positions and clicks from shared memory
    private ILSMemoryInterface clsILSMemoryInterface;

    // Button colliders are square, and sized to fill their invisible plane
    private BoxCollider2D myCollider;



    /** Start is called before the first frame update
     * 
     * Sets up all the instances, assigns variables, etc. needed for Update to run properly 
     * (since Start is always executed before Update there's no synchronization issue). 
     * 
     * Main tasks are to make an instance of the ILSMemoryInterface class so we can get pointer info, 
     * and to size the box collider to be the same size as its plane.
     * 
     * */

    void Start()
    {

        // set up the ILSMemoryInterface instance for us and all the other pointers to use
        clsILSMemoryInterface = GameObject.Find("ILSMemoryInterface").GetComponent<ILSMemoryInterface>();

        // OK to both Debug and Unity console log when the program starts
        Debug.Log("ButtonHandler Start: MasterPointer = " + SettingsFromMyINI.dwMasterPointer);

        // each button is a square the same size as its plane
        // (this avoids manual sizing in Unity, plus its a huge help for developers with different size laptops/monitors.)

        RectTransform myRectTransform = GetComponent<RectTransform>();
        // RectTransform rect sizes are in the object's local units, so the collider matches the
        // plane only while the collider and the rect share the same transform scale.
        myCollider = GetComponent<BoxCollider2D>();
        // Runs once in Start, so a plane resized after the first frame keeps the old collider size
        // until the scene reloads.
        myCollider.size = new Vector2(myRectTransform.rect.width, myRectTransform.rect.height);

    }



    /** Update is called once per frame
     * 
     * here we watch for the master pointer to touch or click our button.
     * 
     * */

    void Update()
    {

        // if valid data is coming from the game engine software or emulator
        if (clsILSMemoryInterface.bPointerPosValid[SettingsFromMyINI.dwMasterPointer] && clsILSMemoryInterface.bPointerKeysValid[SettingsFromMyINI.dwMasterPointer] )
        { 
            // if the master pointer is clicking   
            if ( clsILSMemoryInterface.bPointerButtonLPressed[SettingsFromMyINI.dwMasterPointer] || clsILSMemoryInterface.bPointerButtonRPressed[SettingsFromMyINI.dwMasterPointer] )
            {

                // format the master pointer position to a format compatible with OverlapPoint

                Vector2 myPoint2dMasterPosition;
                // OverlapPoint tests in world space, so flPointerX and flPointerY must already be
                // world coordinates and not raw sensor units.
                myPoint2dMasterPosition.x = clsILSMemoryInterface.flPointerX[SettingsFromMyINI.dwMasterPointer];
                // A held button stays pressed across frames, so QuitTheGame can be reached on
                // several frames before the application actually exits.
                myPoint2dMasterPosition.y = clsILSMemoryInterface.flPointerY[SettingsFromMyINI.dwMasterPointer];

                // if the master pointer is touching or clicking my master collider 
                if (myCollider.OverlapPoint(myPoint2dMasterPosition))
                {
                    // log details about the touch
                    Debug.Log("The master pointer clicked the QuitTheGame button!");

                    // and that means we are to quit the game.
                    QuitTheGame();
                }
            }

        }
            
    }   // void Update()



    /** QuitTheGame
     * 
     * logs that the master user clicked on the QuitTheGame button in the scene and then 
     * quits the game.
     * 
     * */

    public void QuitTheGame()
    {

        // Button QuitTheGame means you can end the game by clicking it.

        // OK to Debug and Unity console log when they press the End Game button.
        Debug.Log("ButtonHandler.QuitTheGame");

        // end the game.
        Application.Quit();

    }

}   // public class ButtonHandler : MonoBehaviour
