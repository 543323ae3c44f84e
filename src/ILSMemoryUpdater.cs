using UnityEngine;

/// <summary>
/// Drives ILSMemoryInterface.UpdateCommands once per frame from a separate component.
/// </summary>
public class ILSMemoryUpdater : MonoBehaviour
{
    ILSMemoryInterface clsILSMemoryInterface = null;

    // Start is called before the first frame update
    void Start()
    {
        // Needs a GameObject named exactly "ILSMemoryInterface" that carries the component;
        // otherwise Update throws every frame.
        clsILSMemoryInterface = GameObject.Find("ILSMemoryInterface").GetComponent<ILSMemoryInterface>();
    }

    // Update is called once per frame
    void Update()
    {
        clsILSMemoryInterface.UpdateCommands();
    }
}
