/*
 * Steps the texture offset of the second material on a two-material renderer in discrete jumps at
 * a fixed rate. When doFlip is set, it mirrors that texture vertically on alternate steps.
 */
using UnityEngine;

public class particleTrailUVScroll : MonoBehaviour 
{
    private Renderer rend;
    private float timer = 0f;
    private float offset = 0f;
    private int flip = 0;

    public float xScale = 0.05f;
    /// <summary>
    /// Seconds per step; the default 1/60 means sixty steps per second.
    /// </summary>
    public float speed = 1f / 60f;
    public float step = 0.25f;
    public float steprand = 0.5f;
    public bool doFlip = true;

    // Use this for initialization
    void Start () 
    {
        rend = GetComponent<Renderer>();
        offset = 0.0f;
        timer = 0.0f;
        flip = 0;
    }
	
	// Update is called once per frame
	void Update () 
    {
        timer += Time.deltaTime;
        // Catches up on all steps due this frame. A 0.04 s frame at 1/60 gives two steps, and each
        // step advances the offset by 0.25 to 0.75 with the defaults.
        while (timer >= speed)
        {
            offset += step + Random.Range(0.0f, steprand);
            timer -= speed;
            // Alternates between 0 and 1 each step, so an even number of steps in one frame leaves
            // it unchanged.
            flip = (flip + 1) & 1;
        }
        // Runs only with exactly two materials. sharedMaterials edits the shared material, so
        // every renderer using it is affected.
        if(rend.sharedMaterials.Length == 2)
        {
            rend.sharedMaterials[1].SetTextureOffset("_MainTex", new Vector2(offset, 0));
            float flips = 1.0f;
            if (flip == 1 && doFlip)
                flips = -1.0f;
            // The x scale tiles the texture, and a y of -1 mirrors it on flipped steps.
            Vector2 vec = new Vector2(xScale, flips);
            rend.sharedMaterials[1].SetTextureScale("_MainTex", vec);
        }

        
	}
}
