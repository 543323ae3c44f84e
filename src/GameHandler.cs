using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/**
* GameHandler
* 
* This class has one per game instance; its main loop doesn't do anything at present.
* 
* */

public class GameHandler : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
            
    }



    // Update is called once per frame
    void Update()
    {
            
    }

}   // public class GameHandler : MonoBehaviour
