using UnityEngine;

/**
 * 
 * This component allows you to control the initial bootstrapping of the FusionCore system.
 * 
 * */
public class FusionCoreBootStrap : MonoSingleton<FusionCoreBootStrap>
{	
	/// <summary>
	/// Created lazily on first access or OnEnable; stays null while EnableFusionCoreSupport is
	/// false, so callers of FusionCoreTable must handle null.
	/// </summary>
	private Framework.FusionCoreTable _fusionCoreTable = null;
	public static bool EnableFusionCoreSupport = true;

	public Framework.FusionCoreTable FusionCoreTable
	{
		get 
		{
			InitialiseFusionCoreTable ();
			return _fusionCoreTable; 
		}
	}

    void OnEnable() 
	{
		if (_fusionCoreTable != null)
		{
			_fusionCoreTable.StartScanning();
		}
		else
		{
			InitialiseFusionCoreTable ();
		}
	}

	private void InitialiseFusionCoreTable()
	{
		// The null check makes this idempotent, so OnEnable after OnDisable reuses the existing
		// table; scanning is not resumed here but in OnEnable.
		if (_fusionCoreTable == null && EnableFusionCoreSupport) 
		{
			_fusionCoreTable = gameObject.AddComponent<Framework.FusionCoreTable>();
			if (_fusionCoreTable.IsBluetoothSupported())
			{
				_fusionCoreTable.RequestInitialiseBluetooth();
			}
			_fusionCoreTable.StartScanning();
		}
	}

	void OnDisable()
	{
		if (_fusionCoreTable != null)
		{
			_fusionCoreTable.StopScanning();
		}
	}
}
