/*
 * Drives a free-flying camera from mouse and keyboard and drops a marker on the terrain ahead so
 * the player can be moved there. Enabling spawns the marker and disabling destroys it; each
 * LateUpdate turns and moves the camera and re-places the marker. Space moves the player to the
 * marker facing the camera's yaw, and Space or Ctrl+F1 hands control back by disabling this
 * component and enabling the GameCameraNew on the same object.
 */
using UnityEngine;

public class FlyCam : MonoBehaviour
{
    GameObject m_LocationMarker;
    GameCameraNew m_GameCamera;

    public float m_DefaultSpeed = 10;
    public float m_FastSpeed = 50;
    public float m_Sensitivity = 3;

    void Awake ()
    {
        m_LocationMarker = null;
        m_GameCamera = GetComponent<GameCameraNew>();
    }

    void LateUpdate ()
    {
        if (Input.GetMouseButton (1))
        {
            float mouseX = Input.GetAxis("Mouse X") * m_Sensitivity;
            float mouseY = Input.GetAxis("Mouse Y") * m_Sensitivity;
            // Mouse Y is negated because a negative X rotation tilts the view up.
            Vector3 euler = new Vector3(-mouseY, mouseX, 0);
            this.transform.eulerAngles += euler;
        }

        // Each axis contributes -1, 0 or 1 and the vector is not normalised, so diagonal motion is
        // faster; at 10 units per second and a 0.02 s frame, W alone moves 0.2 units.
        Vector3 input = GetBaseInput();
        if (Input.GetKey(KeyCode.LeftShift))
        {
            input *= m_FastSpeed;
        }
        else
        {
            input *= m_DefaultSpeed;
        }

        input *= Time.deltaTime;

        // Translate works in local space here, so movement follows the camera's facing.
        transform.Translate(input);

        if (m_LocationMarker != null)
        {
            Vector3 pos = PositionMarker();
        
            if (Input.GetKey(KeyCode.Space))
            {
                PlayerBase.Player.PositionPlayer(pos, Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0));
                this.enabled = false;
                m_GameCamera.enabled = true;
            }
			else if (Input.GetKey( KeyCode.LeftControl ) && Input.GetKeyDown( KeyCode.F1 ))
            {
                this.enabled = false;
                m_GameCamera.enabled = true;
            }
        }
    }

    Vector3 PositionMarker()
    {
        // Default target is 20 units straight ahead; a terrain hit within 20 units replaces it,
        // and the floor height is then taken from one unit above that point.
        Vector3 pos = transform.position + transform.rotation * Vector3.forward * 20;
        RaycastHit hit;
        if ( Framework.PhysicsUtil.RayCast( transform.position, transform.forward, Layers.TerrainMask, 20, out hit, -1 ) )
        {
            pos = hit.point;
        }

        pos.y = Framework.PhysicsUtil.GetFloorHeight( pos + Vector3.up, Layers.TerrainMask, 500, -1 );
        m_LocationMarker.transform.position = pos;
        return pos;
    }

    public void OnEnable()
    {
        m_LocationMarker = GameCoreClient.GameAssetDatabase.Instantiate<GameObject>( "FlyCheatMarker" );
        m_LocationMarker.transform.SetParent( GameCoreClient.InstancedObjectRoot, false );
       
        PositionMarker();
    }

    public void OnDisable()
    {       
        GameObject.Destroy(m_LocationMarker);
        m_LocationMarker = null;
    }

    private Vector3 GetBaseInput()
    {
        Vector3 p_Velocity = new Vector3();

        if ( Input.GetKey( KeyCode.W ) )
        {
            p_Velocity += Vector3.forward;
        }
        else if ( Input.GetKey( KeyCode.S ) )
        {
             p_Velocity -= Vector3.forward;
        }
        if ( Input.GetKey( KeyCode.A ) )
        {
            p_Velocity -= Vector3.right;
        }
        else if ( Input.GetKey( KeyCode.D ) )
        {
             p_Velocity += Vector3.right;
        }
        if ( Input.GetKey( KeyCode.Q ) )
        {
             p_Velocity += Vector3.up;
        }
        else if ( Input.GetKey( KeyCode.Z ) )
        {
             p_Velocity -= Vector3.up;
        }

        return p_Velocity;
    }
}
