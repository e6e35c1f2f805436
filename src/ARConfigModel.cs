/*
 * Serializable description of one AR model placement: the asset, card, texture and animator
 * overrides to use, plus offsets, scale and shader. Child models nest to form a tree of
 * attachments.
 */
using System;
using System.Collections.Generic;
using Framework;

using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class ARConfigModel
{
	[GameAsset]
	public int modelAssetId;

	public string name = "New AR model";

	[JsonConverter(typeof(Vector3Converter))]
	public Vector3 positionOffset = new Vector3();

	[JsonConverter(typeof(Vector3Converter))]
	public Vector3 rotationOffset = new Vector3( -90, 180, 0);

	public TextureOverrideMode textureOverrideMode;

	public float scaleValue = 100f;

	public string shader = "Mobile/Diffuse";

	[Card]
	public int cardId;

	//Texture Override
	[GameAsset]
	public int textureOverideId;

	//Animator override
	[GameAsset]
	public int animControllerId;
	public bool hasIdleExtra;

	//Idle effect delay
	public float activateDelay;

	//Put it as as child to another model
	public ARConfigPositionRelativeTo positionRelativeTo;
	public string attachmentBone;

    public bool interactable;

    /// <summary>
    /// Each child is a full ARConfigModel, so nesting can go to any depth.
    /// </summary>
    public List<ARConfigModel> children = new List<ARConfigModel>();
}
