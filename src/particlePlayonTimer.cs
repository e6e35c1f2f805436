/*
 * Restarts its particle system every timeDelay seconds and scrolls the renderer's main texture
 * vertically, resetting the offset to 1 at each restart.
 */
using UnityEngine;

public class particlePlayonTimer : MonoBehaviour 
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

        // With timeDelay 5, the system replays about every 5 seconds. The timer is reset rather
        // than carried over, so overshoot from a long frame is dropped.
        if (timeStarter <= 0)
        {
            timeStarter = timeDelay;
            P.Play();
            offset = 1;
        }
        offset += Time.deltaTime * scrollSpeed;
        // Accessing .material gives this renderer its own material instance, so other renderers
        // sharing the material do not scroll.
        rend.material.SetTextureOffset("_MainTex", new Vector2(0, offset));
	}
}
