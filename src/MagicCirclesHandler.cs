/*
 * In game mode 1, creates three copies of a prefab coloured red, green and blue, then each frame
 * moves them around a circle of radius fRadius, 120 degrees apart, one turn every fMoveSpeed
 * seconds. For each circle it scans the first TESTNUMPOINTERS pointers of the ILSMemoryInterface
 * component from a random start, and for each pointer inside that circle's collider turns its left
 * and right click flags into a command code. The flags are cleared once read, and the command is
 * recorded in the interface's dwCommandCollector and dwCommandChanged arrays. Update relies on the
 * lists built in Start; in any other game mode neither method does any work.
 */
using System.Collections.Generic;
using UnityEngine;

public class MagicCirclesHandler : MonoBehaviour
{
    public GameObject goMagicCirclesPrefab;
    
    // my ILS memory interface
    private ILSMemoryInterface clsILSMemoryInterface;
    
    /// <summary>
    /// Parallel lists: index i in both refers to the same circle, and that index also picks its
    /// colour and its command codes.
    /// </summary>
    private List<GameObject> listgoMagicCircles;
    private List<Collider2D> listcollidersMagicCircles;
    /// <summary>
    /// Angular speed in radians per second.
    /// </summary>
    private float fSpeedScale;
    
    private void Start()
    {
        if (SettingsFromMyINI.iGameMode == 1)
        {
            // For example, fMoveSpeed 4 gives about 1.571 rad per second, so a full turn takes 4
            // seconds.
            fSpeedScale = (2 * Mathf.PI) / SettingsFromMyINI.fMoveSpeed;
            Debug.Log("fMoveSpeed: " + SettingsFromMyINI.fMoveSpeed.ToString());
            Color col = new Color(0, 0, 0);
            Vector3 pos = new Vector3(0, 0, 0);
            int i = 0;
            // my ILS memory interface
            clsILSMemoryInterface = GameObject.Find("ILSMemoryInterface").GetComponent<ILSMemoryInterface>();
            listgoMagicCircles = new List<GameObject>();
            listcollidersMagicCircles = new List<Collider2D>();
            // Instantiate
            for (i = 0; i < 3; i++)
            {
                // Index 0 is red, 1 green, 2 blue.
                switch (i)
                {
                    case 0:
                        col.r = 1.0f;
                        col.g = 0.0f;
                        col.b = 0.0f;
                        break;
                    case 1:
                        col.r = 0.0f;
                        col.g = 1.0f;
                        col.b = 0.0f;
                        break;
                    case 2:
                        col.r = 0.0f;
                        col.g = 0.0f;
                        col.b = 1.0f;
                        break;
                }
                // All circles spawn at the origin; Update moves them onto the circle.
                GameObject go = Instantiate(goMagicCirclesPrefab, pos, Quaternion.identity);
                listgoMagicCircles.Add(go);
                listcollidersMagicCircles.Add(go.GetComponent<Collider2D>());
                // Reading .material gives each instance its own material copy, so setting one
                // colour does not recolour the others.
                go.GetComponent<Renderer>().material.color = col;
            }
            Debug.Log( "All MagicCircles instantiated" );
        }
    }

    private void Update()
    {
        int i = 0;
        int j1 = 0;
        int j2 = 0;
        
        Vector3 pos = new Vector3(0, 0, 0);
        // Three slots match the three circles Start creates.
        float[] fAngle = new float[3];
        if (SettingsFromMyINI.iGameMode == 1)
        {
            for (i = 0; i < listgoMagicCircles.Count; i++)
            {
                // The offset i times 2π/3 spaces the circles by about 2.094 rad (120 degrees):
                // circle 1 is one third of a turn ahead of circle 0.
                fAngle[i] = (Time.time * fSpeedScale) + (i * ((2 * Mathf.PI) / 3));
                // With sin for x and cos for y, angle 0 puts a circle at (0, fRadius) and growing
                // angles move it clockwise.
                pos.x = Mathf.Sin(fAngle[i]) * SettingsFromMyINI.fRadius;
                pos.y = Mathf.Cos(fAngle[i]) * SettingsFromMyINI.fRadius;
                listgoMagicCircles[i].transform.position = pos;
            }
            for (j1 = 0; j1 < listcollidersMagicCircles.Count; j1++)
            {
                // Random.Range with ints excludes the upper bound, so j2 starts in 0 to 78. It is
                // incremented before use and wraps, so the loop visits all 80 pointers once; a
                // start of 78 checks 79, 0, 1 … 78.
                j2 = Random.Range(0, ILSCONSTANTS.TESTNUMPOINTERS - 1);
                for (i = 0; i < ILSCONSTANTS.TESTNUMPOINTERS; i++)
                {
                    j2 = j2 + 1;
                    if (j2 > (ILSCONSTANTS.TESTNUMPOINTERS - 1))
                    {
                        j2 = 0;
                    }
                    // This value means no command was chosen for this pointer.
                    uint myIndex = 0xFFFFFFFF;
                    Vector2 vPoint2D;
                    // OverlapPoint takes a world-space point, so these values are compared as
                    // world coordinates.
                    vPoint2D.x = clsILSMemoryInterface.flPointerX[j2];  
                    vPoint2D.y = clsILSMemoryInterface.flPointerY[j2];
                    if (listcollidersMagicCircles[j1].OverlapPoint(vPoint2D))
                    {
                        // Both buttons together select an LED command: circle 0 red, circle 1
                        // yellow, circle 2 green.
                        if ((clsILSMemoryInterface.bPointerButtonLClicked[j2] == true) && (clsILSMemoryInterface.bPointerButtonRClicked[j2] == true))
                        {
                            if (j1 == 0)
                            {
                                myIndex = ILSCONSTANTS.ILSPTRCOMMAND_LED_ON_500MSEC_RED;
                            }
                            if (j1 == 1)
                            {
                                myIndex = ILSCONSTANTS.ILSPTRCOMMAND_LED_ON_500MSEC_YELLOW;
                            }
                            if (j1 == 2)
                            {
                                myIndex = ILSCONSTANTS.ILSPTRCOMMAND_LED_ON_500MSEC_GREEN;
                            }
                        }
                        else
                        {
                            // Reached only when both flags are not set together. A left click
                            // selects a single vibration (short, normal, long for circles 0 to 2);
                            // a right click selects the double form instead.
                            if (clsILSMemoryInterface.bPointerButtonLClicked[j2] == true)
                            {
                                if (j1 == 0)
                                {
                                    myIndex = ILSCONSTANTS.ILSPTRCOMMAND_VIBRATE_SHORT;
                                }
                                if (j1 == 1)
                                {
                                    myIndex = ILSCONSTANTS.ILSPTRCOMMAND_VIBRATE_NORMAL;
                                }
                                if (j1 == 2)
                                {
                                    myIndex = ILSCONSTANTS.ILSPTRCOMMAND_VIBRATE_LONG;
                                }
                            }
                            if (clsILSMemoryInterface.bPointerButtonRClicked[j2] == true)
                            {
                                if (j1 == 0)
                                {
                                    myIndex = ILSCONSTANTS.ILSPTRCOMMAND_VIBRATE_SHORT_DOUBLE;
                                }
                                if (j1 == 1)
                                {
                                    myIndex = ILSCONSTANTS.ILSPTRCOMMAND_VIBRATE_NORMAL_DOUBLE;
                                }
                                if (j1 == 2)
                                {
                                    myIndex = ILSCONSTANTS.ILSPTRCOMMAND_VIBRATE_LONG_DOUBLE;
                                }
                            }                            
                        }
                        // Flags are cleared for any pointer inside this circle, even if no command
                        // was chosen. Clicks outside every circle stay set, and where circles
                        // overlap, the lower-indexed circle consumes them first.
                        clsILSMemoryInterface.bPointerButtonLClicked[j2] = false;
                        clsILSMemoryInterface.bPointerButtonRClicked[j2] = false;
                        if (myIndex != 0xFFFFFFFF)
                        {
                            // Marks pointer j2 for this command and flags the command as changed;
                            // nothing in this class clears either value.
                            clsILSMemoryInterface.dwCommandCollector[myIndex, j2] = 0x0001;
                            clsILSMemoryInterface.dwCommandChanged[myIndex] = 0x0001;
                        }
                     }
                }
            }
        }
    }
}
