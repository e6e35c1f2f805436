/*
 * Colours a set of UI graphics with the colour of an Order. When m_UsePlayerOrder is set, the
 * order comes from the local player's character. If that order is not yet available on enable, the
 * component waits for the zone-spawn event, applies the tint then, and unsubscribes. Otherwise the
 * serialized order is used as it stands.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIOrderTint : MonoBehaviour {
    [SerializeField]
    private Order m_Order;
    public UnityEngine.UI.Graphic[] m_ImagesToTint;

    public bool m_UsePlayerOrder = true;

    public Order order {
        get {
            return m_Order;
        }
        set {
            // Tints are reapplied only on a change, so OnEnable and PlayerReadyCallback set m_Order
            // and call SetTints directly.
            if(m_Order != value) {
                m_Order = value;
                SetTints();
            }
        }
    }

    /// <summary>
    /// A player order of None means the player is not ready, so tinting is deferred to
    /// PlayerReadyCallback rather than applying the None colour now.
    /// </summary>
    public void OnEnable() {

        if(m_UsePlayerOrder) {
            Order order = GetPlayerOrder();
            if(order == Order.None) {
                AddPlayerReadyListener();
            } else {
                m_Order = order;
                SetTints();
            }
        }else {
            SetTints();
        }
    }

    public void OnDisable() {
        RemovePlayerReadyListener();
    }

    /// <summary>
    /// Reads the order again at spawn time and stops listening after one call. If the order is
    /// still None, the None colour is applied.
    /// </summary>
    public void PlayerReadyCallback() {
        m_Order = GetPlayerOrder();
        SetTints();
        RemovePlayerReadyListener();
    }

    public Order GetPlayerOrder() {
        if(GameCoreClient.PlayerStateClient != null) {
            return UIHelpers.GetCharacterOrder(GameCoreClient.PlayerStateClient.CharacterID());
        }
        return Order.None;
    }

    /// <summary>
    /// Tracks whether PlayerReadyCallback is subscribed, so OnDisable and the callback only remove
    /// a listener that was actually added.
    /// </summary>
    private bool haslistner = false;

    private void AddPlayerReadyListener() {
        GameEventManager.OnSpawnAtZoneEnter.AddListener( PlayerReadyCallback );
        haslistner = true;
    }

    private void RemovePlayerReadyListener() {
        if( haslistner ) {
            GameEventManager.OnSpawnAtZoneEnter.RemoveListener( PlayerReadyCallback );
            haslistner = false;
        }
    }

    /// <summary>
    /// Every entry of m_ImagesToTint must be assigned; one colour is fetched and applied to all of
    /// them.
    /// </summary>
    public void SetTints() {
        Color tint = UIHelpers.GetOrderColor(m_Order);
        for(int i = 0; i < m_ImagesToTint.Length; ++i) {
            m_ImagesToTint[i].color = tint;
        }
    }
}
