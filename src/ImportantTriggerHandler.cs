/// <summary>
/// Activation only enables the object and builds no interaction UI; deactivation just hides it.
/// </summary>
public class ImportantTriggerHandler : ImportantItemHandler {
    public override void OnActivate() {
        Enable();
    }

    public override void OnDeactivate() {
        gameObject.SetActive(false);
    }
}
