/*
 * Scales this object's sprite at Awake so it fills the main orthographic camera's view, stretching
 * if aspect ratios differ.
 */
using UnityEngine;

public class MyBackground : MonoBehaviour
{
    private void Start()
    {
    }
    
    private void Awake()
    {
        var sr = GetComponent<SpriteRenderer>();

        if (sr == null)
        {
            Debug.Log("SpriteRenderer is null");
            return;
        }

        transform.localScale = new Vector3(1, 1, 1);

        var width = sr.sprite.bounds.size.x;
        var height = sr.sprite.bounds.size.y;

        // orthographicSize is half the view height; size 5 at 1920×1080 gives height 10 and width
        // about 17.78, so a 20×10 sprite gets scale (0.889, 1).
        var worldScreenHeight = Camera.main.orthographicSize * 2f;
        var worldScreenWidth = worldScreenHeight / Screen.height * Screen.width;

        transform.localScale = new Vector2(worldScreenWidth / width, worldScreenHeight / height);
    }

    private void Update()
    {
    }
}
