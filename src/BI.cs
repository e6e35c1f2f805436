/*
 * Empty abstract base that gives its subclasses the "bi" network sync id.
 */
using Framework;
using UnityEngine;

[NetworkSyncId("bi")]
public abstract class BI : NetworkBehaviour
{
}
