/*
 * Plays its particle system once at Start, then scrolls the renderer's main texture vertically
 * every frame. The offset is reset to 1 every timeDelay seconds; the timer does not replay the
 * system.
 */
using UnityEngine;

public class particleUvScroll : MonoBehaviour 
{
    ParticleSystem P;
    public Renderer rend;
    public float offset;
    private float timeStarter = 5f;
    public float timeDelay = 5f;
    public float scrollSpeed = 0.5f;
    // Use this for initialization
    void Start () 
    {
        P = GetComponent<ParticleSystem>();
        timeStarter = timeDelay;
        P.Play();
        // Replaces any renderer assigned in the inspector with this object's own Renderer.
        rend = GetComponent<Renderer>();
    }
	
	// Update is called once per frame
	void Update () 
    {

        timeStarter -= Time.deltaTime;

        if (timeStarter <= 0)
        {
            timeStarter = timeDelay;
            // The offset jumps to 1 and scrolling continues from there. With the defaults, it
            // reaches about 3.5 just before the next reset.
            offset = 1;
        }
        offset += Time.deltaTime * scrollSpeed;
        // Accessing .material gives this renderer its own material instance, leaving other users
        // of the material unscrolled.
        rend.material.SetTextureOffset("_MainTex", new Vector2(0, offset));
	}
}
