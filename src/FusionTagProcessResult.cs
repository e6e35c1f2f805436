using Framework;

/// <summary>
/// Server reply to a processed scan. Serialise and Deserialise must keep the same field order and
/// types.
/// </summary>
public class FusionTagProcessResult : NetworkSerialisable
{
    public enum ResultCode
    {
        UNKNOWN,
        CLAIMABLE,
        SCANNABLE,
        CONTRIBUTABLE,
        ACTIVATABLE,
        CLAIMED,
        SCANNED,
        CONTRIBUTED,
        ACTIVATED,
        /// <summary>
        /// Codes from here on start at 10. Values 0 to 8 are statuses and 9 is unused, and since
        /// the values travel as enums they must not be renumbered.
        /// </summary>
        INTERNAL_ERROR = 10, // should never happen, need time to figure it out
        INVALID_DATA, // something wrong with the tag, either corrupt, or pirated and with a missing or incorrect checksum
        ALREADY_CLAIMED_BY_OTHER, // parent already claimed by an account other than yours
        ALREADY_CLAIMED_BY_YOU, // somehow already claimed by you, suggests you double-tapped, not sure how it could happen
        TOO_MANY_ATTEMPTS, // account has reached the maximum number of allowed attempts
        CLAIMED_BY_YOU, // card has just been claimed by you
        ALREADY_SCANNED, // card already scanned, presumably you tapped the same card twice
        ACTIVATION_FAILED, // company can't or wouldn't activate the card (this probably won't ever happen, even when using card stock, but I worry they'll try to over-regulate even that)
        INSUFFICIENT_CURRENCY // card requires IGC to activate, but you don't have enough
    }

    public ResultCode resultCode;
    public string externalId;
    public string ownerDisplayName;
    public float cooldownRemainingSeconds;

    // only sent if registered card
    public bool scannable;
    public int scanCount;
    public int scansAtCurrentMilestone;
    public int scansAtNextMilestone;
    public int nextMilestonePerkPointsBonus;
    public TributeCardPerkType perkType;
    public long score;
    public long scoreAtCurrentMilestone;
    public long scoreAtPreviousMilestone;
    public int perkPoints;
    public long totalPerkPoints;
    public float perkModifier;

    public FusionTagProcessResult(ResultCode resultCode)
    {
        this.resultCode = resultCode;
    }

    /// <summary>
    /// Parameterless constructor for deserialisation.
    /// </summary>
    public FusionTagProcessResult()
    {
    }

    public void Serialise(NetworkWriter writer)
    {
        writer.WriteEnum(resultCode);
        writer.Write(externalId);
        writer.Write(ownerDisplayName);
        writer.Write(cooldownRemainingSeconds);
        writer.Write(scannable);
        // The flag is written first so the reader knows whether the block after it follows.
        if (scannable)
        {
            writer.Write(scanCount);
            writer.Write(scansAtCurrentMilestone);
            writer.Write(scansAtNextMilestone);
            writer.Write(nextMilestonePerkPointsBonus);
            writer.WriteEnum(perkType);
            writer.Write(score);
            writer.Write(scoreAtCurrentMilestone);
            writer.Write(scoreAtPreviousMilestone);
            writer.Write(perkPoints);
            writer.Write(totalPerkPoints);
            writer.Write(perkModifier);
        }
    }

    public void Deserialise(NetworkReader reader)
    {
        resultCode = reader.ReadEnum<ResultCode>();
        externalId = reader.ReadString();
        ownerDisplayName = reader.ReadString();
        cooldownRemainingSeconds = reader.ReadSingle();
        scannable = reader.ReadBoolean();
        if (scannable)
        {
            scanCount = reader.ReadInt32();
            scansAtCurrentMilestone = reader.ReadInt32();
            scansAtNextMilestone = reader.ReadInt32();
            nextMilestonePerkPointsBonus = reader.ReadInt32();
            perkType = reader.ReadEnum<TributeCardPerkType>();
            score = reader.ReadInt64();
            scoreAtCurrentMilestone = reader.ReadInt64();
            scoreAtPreviousMilestone = reader.ReadInt64();
            perkPoints = reader.ReadInt32();
            totalPerkPoints = reader.ReadInt64();
            perkModifier = reader.ReadSingle();
        }
    }
}
