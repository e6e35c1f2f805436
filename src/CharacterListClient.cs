using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Framework;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Client side of the character list: keeps owned and unowned character overviews in step with
/// figures found or lost on the reader, and drives figure claiming through a staged coroutine.
/// </summary>
public class CharacterListClient : NetworkBehaviour
{
	/// <summary>
	/// A class to form a request to claim a figure.
	/// </summary>
	public class ClaimRequest
	{
		public enum ClaimRequestLinkDecision
		{
			CreateNewProfile,
			LinkToExistingProfile
		}

		#region Claim stage
		/// <summary>
		/// The coroutine moves through these stages in order; any failure calls Reset, which
		/// returns the request to FindingFigure so the search starts again instead of ending.
		/// </summary>
		public enum ClaimStage
		{
			FindingFigure,
			Connecting,
			ObtainingClaimCode,
			WaitingForUserInput,
			ValidatingClaimCode,
			Done
		}

		private ClaimStage currentClaimStage;
		#endregion

		#region Public variables

		/// <summary>
		/// The character to claim. This is automatically identified based on your claim request. You can set this manually to remove ambiguity.
		/// </summary>
		public CharacterOverview characterToClaim;

		/// <summary>
		/// If non-null, the character that will have the figure linked to it. If this value is non-null and does not have isOrphaned == true, the operation will fail.
		/// </summary>
		public CharacterOverview digitalCharacterToLinkTo;

		/// <summary>
		/// The claim target figure. You should configure the figure's lights and audio channel 1 for feedback.
		/// </summary>
		public Figure claimFigureTarget;

		/// <summary>
		/// Is a button pressed on the figure? This is not required to configure a figure during the claim process, but can be useful for debug.
		/// </summary>
		public bool buttonPressed;

		/// <summary>
		/// The claim code. Set when ObtainingClaimCode completes. If this value equals 0, you must terminate the claim operation.
		/// </summary>
		public uint? claimCode;

		/// <summary>
		/// When true, user input is required to determine whether to link or create a new character profile.
		/// </summary>
		public bool requiresUserInput;

		/// <summary>
		/// The decision that should be made for how to handle the new claim - i.e: either create a new profile or link to an existing profile.
		/// </summary>
		public ClaimRequestLinkDecision? userInputDecision;

		/// <summary>
		/// The result of the claim process. Set once the claim process completes all stages.
		/// </summary>
		public bool? claimSuccess;

		/// <summary>
		/// The claim process was cancelled.
		/// </summary>
		public Action Cancel;
		#endregion

		/// <summary>
		/// Create a new claim request.
		/// </summary>
		public ClaimRequest()
		{
			// A new request always starts by searching for a figure, so the coroutine's first pass
			// runs the FindingFigure branch.
			CurrentClaimStage = ClaimStage.FindingFigure;
		}

		/// <summary>
		/// Access the current claim stage.
		/// </summary>
		public ClaimStage CurrentClaimStage
		{
			get
			{
				return currentClaimStage;
			}
			set
			{
				currentClaimStage = value;
			}
		}

		/// <summary>
		/// Has the claim process completed?
		/// </summary>
		public bool IsComplete
		{
			get { return CurrentClaimStage == ClaimStage.Done; }
		}

		/// <summary>
		/// Reset the claim process.
		/// </summary>
		/// 
		public void Reset()
		{
			// Releasing the connection here stops a failed or cancelled claim from holding the
			// figure connected after the request lets go of it.
			if (claimFigureTarget != null)
			{
				// cancel figure connection because we are done now
				claimFigureTarget.WantsConnection = false;
				claimFigureTarget = null;
			}

			characterToClaim = null;
			digitalCharacterToLinkTo = null;
			claimCode = null;
			claimSuccess = null;
			buttonPressed = false;
			requiresUserInput = false;
			userInputDecision = null;
			// Reset puts the stage back to FindingFigure rather than Done, so a running coroutine
			// keeps looking for a figure after a failure.
			CurrentClaimStage = ClaimStage.FindingFigure;
		}
	}

	/// <summary>
	/// Refernence to the character select UI.
	/// </summary>
	private UICharacterSelect uiCharacterSelect;

	#region Private character lists

	/// <summary>
	/// A liist of all characters owned by the game.
	/// </summary>
	[SerializeField]
	private List<CharacterOverview> ownedCharacters = new List<CharacterOverview>();

	/// <summary>
	/// A list of all characters not owned by the game.
	/// </summary>
	[SerializeField]
	private List<CharacterOverview> unownedCharacters = new List<CharacterOverview>();

	#endregion

	/// <summary>
	/// The audio to play once the claim figure process succeeds.
	/// </summary>
	[FigureAudioCategory]
	[SerializeField]
	private string claimSuccessAudioCategory;

	/// <summary>
	/// The sequence to run during the claim process.
	/// </summary>
	private FusionCoreSequencePrototype claimSequenceProto;

	/// <summary>
	/// The prototype is built once and reused; RunFigureClaimSequence fills colour slot 0, colour
	/// slot 1 and clip slot 0 for each claim.
	/// </summary>
	public CharacterListClient()
	{
		// define sequence that is run on figure when it is claimed; indicates something is going on with the figure
		FusionCoreSequencePrototype ledTransition1 = new FusionCoreSequencePrototype("ClaimSequence", 2)
			.Add(new LedSequenceEvent() { targetColorIndex = 0, ledChannelMask = Led.LedFlag.Led1_2_3, fadeSpeed = 0.1f, time = 0 });

		FusionCoreSequencePrototype ledTransition2 = ledTransition1
			.Add(new LedSequenceEvent() { targetColorIndex = 1, ledChannelMask = Led.LedFlag.Led1_2_3, fadeSpeed = 0.1f, time = 1 });

		FusionCoreSequencePrototype audioTransition = ledTransition2
			.Add(new AudioSequenceEvent() { clipIndex = 0, audioChannel = FusionCore.AudioChannel.Channel1, time = 0, fireOnRepetition = 1 });

		claimSequenceProto = audioTransition;
	}

	#region Public methods and properties
	/// <summary>
	/// Access characters owned by the client.
	/// </summary>
	public IEnumerable<CharacterOverview> OwnedCharacters
	{
		get { return ownedCharacters; }
	}

	/// <summary>
	/// Access characters not owned by the client.
	/// </summary>
	public IEnumerable<CharacterOverview> UnownedCharacters
	{
		get { return unownedCharacters; }
	}

	/// <summary>
	/// Access all characters.
	/// </summary>
	public IEnumerable<CharacterOverview> AllCharacters
	{
		// Owned characters are always yielded before unowned ones, matching the order passed to
		// OnCharacterListUpdated.
		get
		{
			foreach (var cOverview in OwnedCharacters)
				yield return cOverview;

			foreach (var cOverview in UnownedCharacters)
				yield return cOverview;
		}
	}

	/// <summary>
	/// Raised when all character data has been loaded. This can be raised multiple times; for instance, when a new figure is claimed.
	/// </summary>
	public event Action<IEnumerable<CharacterOverview>> OnCharacterListUpdated;
	#endregion

	#region NetworkInitialise and network data
	/// <summary>
	/// Called when network data has been initialised.
	/// </summary>
	public override void NetworkInitialise()
	{
		// Subscriptions are made here and removed in OnDisable; if NetworkInitialise ran more than
		// once without a disable in between, each figure event would be handled twice.
		FigureTable.Instance.OnFigureDiscovered += FigureDiscovered;
		FigureTable.Instance.OnFigureLost += FigureLost;
	}

	/// <summary>
	/// Unsubscribe from all figure events on disable.
	/// </summary>
	private void OnDisable()
	{
		FigureTable.Instance.OnFigureDiscovered -= FigureDiscovered;
		FigureTable.Instance.OnFigureLost -= FigureLost;
	}

	/// <summary>
	/// Called when a figure is discovered.
	/// </summary>
	/// <param name="figure"></param>
	private void FigureDiscovered(Figure figure)
	{
		FigureId figureId = figure.FigureId;
		// A figure already tied to an owned character only needs its presence flag set; no server
		// lookup is made for it.
		CharacterOverview ownedCharacter = ownedCharacters.FirstOrDefault(c => c.figureId == figureId);

		if (ownedCharacter != null)
		{
			ownedCharacter.isFigurePresent = true;
			CharacterListUpdated();
		}
		else
		{
			if (figure.FigureId == FigureId.INVALID)
			{
				Debug.LogError("CharacterListClient: Discovered figure with invalid id");
			}
			else
			{
				// The server reply arrives later and goes through AddUnownedCharacterProfile,
				// which checks again that the figure is still discovered before adding it.
				NetworkRPCWithReply<CharacterOverview>("GetCharacterByFigureId", figureId, GetDefaultCharacterName(figureId)).HandleReply(
					AddUnownedCharacterProfile
				);
			}
		}
	}

	/// <summary>
	/// Called when a figure is lost.
	/// </summary>
	/// <param name="figure"></param>
	private void FigureLost(Figure figure)
	{
		// Unowned entries exist only while their figure is on the reader, so they are dropped;
		// owned entries stay and are just marked absent.
		unownedCharacters.RemoveAll(c => c.figureId.ToString() == (string)figure.FigureId);
		CharacterOverview ownedCharacter = ownedCharacters.FirstOrDefault(c => c.figureId == (FusableId)figure.FigureId);
		if (ownedCharacter != null)
			ownedCharacter.isFigurePresent = false;

		CharacterListUpdated();
	}

	/// <summary>
	/// Tell the outside world that the character list has been updated.
	/// </summary>
	private void CharacterListUpdated()
	{
		if (OnCharacterListUpdated != null)
		{
			OnCharacterListUpdated(ownedCharacters.Concat(unownedCharacters));
		}
	}
	#endregion

	#region Request characters from server.

	/// <summary>
	/// Request characters from server.
	/// </summary>
	public void GetCharacters()
	{
		UserClient user = GetComponent<UserClient>();

		// With a character selected, the owned list is requested only after the server confirms
		// the deselect; if the server refuses, no list is requested at all.
		if (user.selectedCharacter != null)
		{
			// If we are currently selecting a character we want to request a reset of the server character first
			NetworkRPCWithReply<bool>("DeselectCharacter").HandleReply(ok =>
			{
				if (ok)
				{
					user.selectedCharacter = null;
					NetworkRPC("GetOwnedCharacters");
				}
			});
		}
		else
		{
			NetworkRPC("GetOwnedCharacters");
		}
	}
	#endregion

	#region Create character to server

	/// <summary>
	/// Try to create a character with the server.
	/// </summary>
	public void CreateCharacter(int characterTypeId, string characterName, Action<CharacterActionReplyCode> callback)
	{
		NetworkRPCWithReply<CharacterActionReplyCode>("CreateDigitalCharacter", characterTypeId, characterName).HandleReply(callback);
	}

	#endregion

	#region Populate character lists
	/// <summary>
	/// Populate characters with owned character profiles.
	/// </summary>
	/// <param name="characterOverviews"></param>
	[NetworkRPC]
	private void SetOwnedCharacterProfiles(List<CharacterOverview> characterOverviews)
	{
		// Presence is worked out before the owned list is replaced, and any unowned duplicate of
		// an owned figure is removed so one figure never shows in both lists.
		foreach (CharacterOverview cOverview in characterOverviews)
		{
			if (cOverview.figureId != null)
			{
				foreach (Figure figure in FigureTable.Instance.DiscoveredFigures)
				{
					if (cOverview.figureId == figure.FigureId)
					{
						cOverview.isFigurePresent = true;
						unownedCharacters.RemoveAll(c => c.figureId == cOverview.figureId);
						break;
					}
				}
			}
		}

		ownedCharacters.Clear();
		ownedCharacters.AddRange(characterOverviews);
		CharacterListUpdated();
	}

	/// <summary>
	/// Add a profile in the unowned characters list.
	/// </summary>
	/// <param name="cOverview"></param>
	[NetworkRPC]
	private void AddUnownedCharacterProfile(CharacterOverview cOverview)
	{
		// If the figure is now owned, the reply is dropped. The flag is set on the incoming
		// overview, which is discarded, not on the owned entry.
		CharacterOverview oCharacter = ownedCharacters.FirstOrDefault(c => c.figureId == cOverview.figureId);
		if (oCharacter != null)
		{
			cOverview.isFigurePresent = true;
			return;
		}

		// A figure lost while the lookup was in flight is skipped here, so it does not come back
		// as an unowned entry.
		foreach (Figure figure in FigureTable.Instance.DiscoveredFigures)
		{
			if (cOverview.figureId == figure.FigureId)
			{
				cOverview.isFigurePresent = true;
				unownedCharacters.Add(cOverview);
				CharacterListUpdated();
			}
		}
	}

	#endregion

	#region Claim figure to profile and join to server
	/// <summary>
	/// Asynchronously pick a compatible character (by FigureId) that exists in the list of unowned characters and have it claimed by the server.
	/// </summary>
	/// <param name="specifiedCharacterType">If non-null, we will specifically claim figures of this type.</param>
	/// <returns>The asynchronous claim request object.</returns>
	public ClaimRequest ClaimFigure(int? specifiedCharacterType)
	{
		ClaimRequest claimRequest = new ClaimRequest();
		var coroutine = StartCoroutine(ClaimFigureCoroutine(claimRequest, specifiedCharacterType));

		// Cancel stops the coroutine and resets the request, which also turns off the figure
		// connection the request held.
		claimRequest.Cancel = () =>
		{
			StopCoroutine(coroutine);
			claimRequest.Reset();
		};

		return claimRequest;
	}

	/// <summary>
	/// Asynchronously atempt to claim a specific character.
	/// </summary>
	/// <param name="characterToClaim">The character to claim.</param>
	/// <returns>The asynchronous claim request object.</returns>
	public ClaimRequest ClaimFigure(CharacterOverview characterToClaim)
	{
		ClaimRequest claimRequest = new ClaimRequest();
		var coroutine = StartCoroutine(ClaimFigureCoroutine(claimRequest, null, characterToClaim));

		claimRequest.Cancel = () =>
		{
			StopCoroutine(coroutine);
			claimRequest.Reset();
		};

		return claimRequest;
	}

	/// <summary>
	/// Asynchronously claim a figure and link it to a digital character. The server uses the figure [id, serialnumber] pair to identify the figure
	/// during the link process.
	/// </summary>
	/// <param name="digitalCharacterToLinkTo">The character to link to. This must be isOrphaned == true, isFigurePresent == false, and isClientOwner == false.</param>
	/// <returns>The asynchronous claim request object.</returns>
	public ClaimRequest ClaimFigureAndLinkToDigitalCharacter(CharacterOverview digitalCharacterToLinkTo)
	{
		// sanity check to ensure valid input
		if (!(digitalCharacterToLinkTo.IsDigitalOnly))
		{
			return new ClaimRequest()
			{
				claimSuccess = false,
				CurrentClaimStage = ClaimRequest.ClaimStage.Done
			};
		}

		ClaimRequest claimRequest = new ClaimRequest();
		// The digital character's database ID is passed as the type filter, so only figures of the
		// same character type are picked for the link.
		var coroutine = StartCoroutine(ClaimFigureCoroutine(claimRequest, digitalCharacterToLinkTo.characterDatabaseID, null, digitalCharacterToLinkTo));

		claimRequest.Cancel = () =>
		{
			StopCoroutine(coroutine);
			claimRequest.Reset();
		};

		return claimRequest;
	}

	/// <summary>
	/// Coroutine function that runs the claim request process. See CharacterListClient.ClaimRequest.ClaimStage for the specific stages.
	/// </summary>
	/// <param name="claimRequest">A claim request object.</param>
	/// <param name="specifiedCharacterType"></param>
	/// <param name="specifiedCharacterToClaim"></param>
	/// <param name="digitalCharacterToLinkTo"></param>
	/// <returns></returns>
	private IEnumerator ClaimFigureCoroutine(ClaimRequest claimRequest, int? specifiedCharacterType, CharacterOverview specifiedCharacterToClaim = null, CharacterOverview digitalCharacterToLinkTo = null)
	{
		Figure figureToClaim = null;

		// A fixed three-second delay before searching, during which discovery and the server
		// lookups can fill the unowned list.
		yield return new WaitForSeconds(3);

		while (true)
		{
			if (claimRequest.CurrentClaimStage == ClaimRequest.ClaimStage.FindingFigure)
			{
				claimRequest.digitalCharacterToLinkTo = digitalCharacterToLinkTo;

				// If there is an explicit request to claim a specific figure, we can try to claim it directly
				if (specifiedCharacterToClaim != null)
				{
					claimRequest.characterToClaim = specifiedCharacterToClaim;
				}
				else
				{
					// otherwise, we search for any available figure that we can claim. If there is only one figure available
					// for claiming, then as soon as it is detected we will begin claiming. Otherwise we will only claim
					// a figure that has been activated.
					int figuresOfMatchingType = 0;

					foreach (var cOverview in UnownedCharacters)
					{
						if (!cOverview.hasOwner)
						{
							// if an explicit character type was requested to be claimed, filter it out.
							if (!specifiedCharacterType.HasValue || specifiedCharacterType.Value == cOverview.characterDatabaseID)
							{
								figuresOfMatchingType++;
							}
						}
					}

					foreach (var cOverview in UnownedCharacters)
					{
						if (!cOverview.hasOwner)
						{
							// if an explicit character type was requested to be claimed, filter it out.
							if (!specifiedCharacterType.HasValue || specifiedCharacterType.Value == cOverview.characterDatabaseID)
							{
								Figure figureToCheck;

								if (FigureTable.Instance.TryGetFigure(cOverview.figureId, out figureToCheck))
								{
									// if a claim button was pressed on the figure, we will select that figure for claiming
									if (figuresOfMatchingType == 1 || figureToCheck.IsAnyButtonPressed())
									{
										claimRequest.characterToClaim = cOverview;

										break;
									}
								}
							}
						}
					}
				}

				// if we found a character to claim, proceed. Otherwise, do nothing and try again.
				if (claimRequest.characterToClaim != null)
				{
					claimRequest.CurrentClaimStage = ClaimRequest.ClaimStage.Connecting;

					// Begin the connection process.
					if (FigureTable.Instance.TryGetFigure(claimRequest.characterToClaim.figureId, out figureToClaim))
					{
						claimRequest.claimFigureTarget = figureToClaim;

						// The callbacks below change the stage from outside the coroutine; later
						// loop passes poll the stage and the claim code to see their results.
						ConnectToFigureWithTimeout(figureToClaim, (bool connectedOk) =>
						{
							if (!connectedOk)
							{
								// A claim code of 0 marks a failed step; the request is then reset
								// to search again.
								claimRequest.claimCode = 0;
								claimRequest.Reset();
							}
							else
							{
								// Once connected, we can request a claim code from the server.
								// setting the claim signature here should progress the claim process to the next stage.
								claimRequest.CurrentClaimStage = ClaimRequest.ClaimStage.ObtainingClaimCode;
								// The figure answers asynchronously; a non-zero code moves the
								// loop on, and 0 makes it terminate and reset.
								figureToClaim.RequestClaimCode(10, (bool requestOk, uint claimSignature) =>
								{
									if (requestOk)
									{
										claimRequest.claimCode = claimSignature;
									}
									else
									{
										claimRequest.claimCode = 0;
									}
								});
							}
						});
					}
					else
					{
						claimRequest.Reset();
					}
				}
			}

			if (claimRequest.CurrentClaimStage == ClaimRequest.ClaimStage.ObtainingClaimCode)
			{
				// Read every frame for debug display only; it does not affect progress.
				claimRequest.buttonPressed = figureToClaim.IsAnyButtonPressed();

				if (claimRequest.claimCode.HasValue)
				{
					if (claimRequest.claimCode.Value == 0)
					{
						// Terminate because we were unsuccessful obtaining the signature
						figureToClaim.WantsConnection = false;
						claimRequest.Reset();
					}
					else
					{
						claimRequest.CurrentClaimStage = ClaimRequest.ClaimStage.WaitingForUserInput;

						// A new claim whose character type matches an owned digital-only character
						// is offered as a link, and the loop waits for the user to choose.
						if (claimRequest.digitalCharacterToLinkTo == null && !claimRequest.characterToClaim.hasOwner)
						{
							var matchingCharacterOverview = OwnedCharacters.FirstOrDefault(c => c.IsDigitalOnly && c.characterDatabaseID == claimRequest.characterToClaim.characterDatabaseID);

							if (matchingCharacterOverview != null)
							{
								claimRequest.digitalCharacterToLinkTo = matchingCharacterOverview;
								claimRequest.requiresUserInput = true;
							}
						}
					}
				}
			}

			if (claimRequest.CurrentClaimStage == ClaimRequest.ClaimStage.WaitingForUserInput)
			{
				// If we don't require user input or the user input has been supplied, we can continue
				if (!claimRequest.requiresUserInput || claimRequest.userInputDecision.HasValue)
				{
					// no link decision can be invalid after this time
					if (claimRequest.requiresUserInput && claimRequest.userInputDecision == ClaimRequest.ClaimRequestLinkDecision.CreateNewProfile)
					{
						claimRequest.digitalCharacterToLinkTo = null;
					}

					// The stage is moved on before the RPC is sent, so this branch runs once and
					// the reply is awaited in ValidatingClaimCode.
					claimRequest.CurrentClaimStage = ClaimRequest.ClaimStage.ValidatingClaimCode;

					if (claimRequest.digitalCharacterToLinkTo != null)
					{
						// Link the figure to a specific character on the server.
						NetworkRPCWithReply<bool>("LinkFigureToDigitalCharacter", claimRequest.digitalCharacterToLinkTo.characterName,
							claimRequest.characterToClaim.figureId, claimRequest.claimFigureTarget.EcdsaSignature, claimRequest.claimCode).HandleReply(
							claimedOk =>
							{
								claimRequest.claimSuccess = claimedOk;
								// Feedback plays on the figure for both success and failure; after a
								// success, the sequence's finish action drops the connection.
								RunFigureClaimSequence(claimRequest.claimSuccess.Value, claimRequest.characterToClaim.characterDatabaseID, figureToClaim);
							}
						);
					}
					else
					{
						// Create a new character on the server.
						NetworkRPCWithReply<CharacterActionReplyCode>("ClaimFigureLinkedCharacter", claimRequest.characterToClaim.figureId,
							claimRequest.claimFigureTarget.EcdsaSignature, GetDefaultCharacterName(claimRequest.characterToClaim.figureId), claimRequest.claimCode).HandleReply(
							claimReply =>
							{
								claimRequest.claimSuccess = claimReply == CharacterActionReplyCode.Succeeded;
								RunFigureClaimSequence(claimRequest.claimSuccess.Value, claimRequest.characterToClaim.characterDatabaseID, figureToClaim);
							}
						);
					}
				}
			}

			if (claimRequest.CurrentClaimStage == ClaimRequest.ClaimStage.ValidatingClaimCode)
			{
				// once claim success has resolved, terminate the process.
				if (claimRequest.claimSuccess.HasValue)
				{
					if (claimRequest.claimSuccess.Value)
					{
						claimRequest.CurrentClaimStage = ClaimRequest.ClaimStage.Done;

						// Replace the request's character to claim with the actual character from the server.
						// We would do this anyway in the flow shown here (since we'd manually call GetCharacters())
						// but I'm keeping the option open if we want better behaviour in the future.

						foreach (var ownedCharacter in OwnedCharacters)
						{
							// The last owned entry with a matching figure ID wins; if none matches
							// yet, the request keeps the unowned overview.
							if (ownedCharacter.figureId == claimRequest.characterToClaim.figureId)
							{
								claimRequest.characterToClaim = ownedCharacter;
							}
						}
					}
					else
					{
						claimRequest.Reset();
					}
				}
			}

			if (claimRequest.CurrentClaimStage == ClaimRequest.ClaimStage.Done)
			{
				break;
			}

			yield return null;
		}
	}

	private void RunFigureClaimSequence(bool claimSuccess, int characterTypeId, Figure connectedFigure)
	{
		// The voice clip is looked up by the translated player-facing name together with the
		// configured success audio category.
		string characterName = GameCoreClient.TextDatabase.Text(GameCore.CharacterDatabase.GetCharacter(characterTypeId).playerFacingName);
		int clipId = FigureAudioDatabase.Instance.GetVoiceClipId(characterName, claimSuccessAudioCategory);

		FusionCoreSequence sequence = claimSequenceProto
			.NewSequence()
			.SetRepetitions(3)
			.SetColor(0, claimSuccess ? Color.green : Color.red)
			.SetColor(1, Color.black)
			.SetClip(0, clipId)
			.SetFinishedAction(() =>
			{
				// A refusal's reset has let the figure go already, and its retry may hold it again.
				if (claimSuccess)
				{
					connectedFigure.WantsConnection = false;
				}
			});

		connectedFigure.FusionCore.Sequencer.TryStartSequence(FusableSlot.Figure, sequence);
	}


	/// <summary>
	/// Connect to the figure and invoke a callback once it has been connected or after 5 seconds have elapsed.
	/// </summary>
	/// <param name="figure"></param>
	/// <param name="onConnected"></param>
	private void ConnectToFigureWithTimeout(Figure figure, Action<bool> onConnected)
	{
		// Real time is used so the five-second timeout still runs when Time.timeScale is changed.
		float startTime = Time.realtimeSinceStartup;

		figure.WantsConnection = true;

		Async.Instance.Wait(() =>
		{
			// Connection and timeout are checked together; if the figure connects just as time
			// runs out, it still counts as connected.
			return (figure.IsConnected || Time.realtimeSinceStartup > startTime + 5);
		}, () =>
		{
			if (figure.IsConnected)
			{
				onConnected(true);
			}
			else
			{
				figure.WantsConnection = false;
				onConnected(false);
			}

		});
	}
	#endregion

	#region Set name in server
	/// <summary>
	/// Attempt to set the name of the character on the server. 
	/// </summary>
	/// <param name="cOverview">The character to change the name of.</param>
	/// <param name="newName">The new name to apply.</param>
	/// <param name="callback">The callback to invoke when the result is known.</param>
	public void SetCharacterName(CharacterOverview cOverview, string newName, Action<CharacterActionReplyCode> callback)
	{
		NetworkRPCWithReply<CharacterActionReplyCode>("ChangeCharacterName", cOverview.characterName, newName).HandleReply(callback);
	}
	#endregion

	/// <summary>
	/// Get the default character name from the figure ID.
	/// </summary>
	/// <param name="figureId"></param>
	/// <returns></returns>
	private string GetDefaultCharacterName(FigureId figureId)
	{
		// "Figure" is used when the figure ID has no player config.
		string characterName = "Figure";
		int playerConfigId;

		if (GameCore.ToyDatabase.TryGetPlayerConfig(figureId, out playerConfigId))
		{
			int textID = GameCore.CharacterDatabase.GetPlayer(playerConfigId).playerFacingName;
			characterName = GameCoreClient.TextDatabase.Text(textID);
		}

		return characterName;
	}

	#region Select character from profile to server
	/// <summary>
	/// Requests to select a character with the server. Character must be owned by client.
	/// </summary>
	/// <param name="cOverview">The character overview to redeem.</param>
	/// <param name="onSelectedResult">The result on selecting the character.</param>
	///     
	public void SelectCharacter(CharacterOverview cOverview, Action<CharacterSelectionReplyCode, CharacterClient> onSelectedResult)
	{
		// client owned associated with the character must match client owned character passed by this function.
		// Otherwise it belongs to someone else but the character listed still attempits to use it.
		if (cOverview.isFigurePresent && !cOverview.isClientOwner)
		{
			// Character was claimed by another player.
			onSelectedResult(CharacterSelectionReplyCode.FailedUnclaimedFigure, null);
			return;
		}

		NetworkRPCWithReply<CharacterClient>("SelectCharacter", cOverview.characterName).HandleReply(selectedCharacter =>
		{
			// callback called first since it updates the menu UI, then we can we can disable the UI
			onSelectedResult(selectedCharacter != null ? CharacterSelectionReplyCode.Succeeded : CharacterSelectionReplyCode.FailedDefault, selectedCharacter);

			if (selectedCharacter != null)
			{
				GetComponent<UserClient>().selectedCharacter = selectedCharacter;
				selectedCharacter.TransitionToZone(-1);
			}
		});
	}
	#endregion

	#region Orphan Character to server
	/// <summary>
	/// Requests to orphan a character on the server.
	/// </summary>
	/// <param name="cOverview">The character to orphan.</param>
	/// <param name="onOrphanedResult">The result of the operation.</param>
	public void OrphanCharacter(CharacterOverview cOverview, Action<OrphanCharacterReplyCode> onOrphanedResult)
	{
		// shouldn't be possible to hit this because you need to deselect character first and therefore the UI resets.
		if (cOverview.isFigurePresent && !cOverview.isClientOwner)
		{
			onOrphanedResult(OrphanCharacterReplyCode.FailedUnclaimedFigure);
			return;
		}

		NetworkRPCWithReply<OrphanCharacterReplyCode>("OrphanCharacter", cOverview.characterName).HandleReply(onOrphanedResult);
	}
	#endregion
}
