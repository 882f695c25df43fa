/*
 * Shows one achievement row and works out whether its current tier can be claimed. Init takes an
 * achievement index and the player's tier for it. From these it picks a striped background, loads
 * localized title and description keys, and shows the reward amount and currency icon unless the
 * achievement is finished. It then lights one star per reached tier. The static GetProgressText
 * returns null when the current tier's requirement is met, and that null is what turns on the
 * get-reward button. Start wires that button so a press raises OnGetRewardPressed with this item,
 * unless the global UI lock is set.
 */
using System;
using Client.Common;
using LeopotamGroup.Common;
using LeopotamGroup.NguiExtensions;
using UnityEngine;

/// <summary>
/// Visual item for player's achievement container.
/// </summary>
public class AchievementVisualItem : MonoBehaviour
{
    /// <summary>
    /// Two alternating translucent backgrounds, picked by index parity, so neighbouring rows differ
    /// in shade.
    /// </summary>
    static readonly Color[] CommonColors = new[]
    {
        new Color(0.0f, 0.0f, 0.0f, 0.2f),
        new Color(0.0f, 0.0f, 0.0f, 0.5f)
    };

    /// <summary>
    /// Localization key for the title with a zero-padded three-digit index, e.g. id 5 gives
    /// "achievement.005".
    /// </summary>
    const string TitlePath = "achievement.{0:D3}";

    /// <summary>
    /// Description key per index and tier, e.g. id 5 at tier 1 gives "achievement.005.001".
    /// </summary>
    const string DescPath = "achievement.{0:D3}.{1:D3}";

    const string AchievementCompletedName = "achievement.completed";

    public int ID { get; private set; }

    /// <summary>
    /// Starts with an empty delegate so it can be raised without a null check.
    /// </summary>
    public event Action<AchievementVisualItem> OnGetRewardPressed = delegate { };

    [SerializeField]
    UISprite _back;

    [SerializeField]
    UILabel _title;

    [SerializeField]
    UILabel _desc;

    [SerializeField]
    GameObject[] _currencyIcons;

    [SerializeField]
    UILabel _rewardValue;

    [SerializeField]
    UISprite[] _stars;

    [SerializeField]
    UIButton _getRewardBtn;

    [SerializeField]
    UILabel _progress;

    /// <summary>
    /// Unity.Start() event.
    /// </summary>
    void Start()
    {
        _getRewardBtn.onClick.Add(new EventDelegate(OnGetRewardBtnPressed));
    }

    /// <summary>
    /// Init visual.
    /// </summary>
    /// <param name="id">ID.</param>
    /// <param name="level">Level.</param>
    public void Init(int id, int level)
    {
        ID = id;

        // Even ids get alpha 0.2 and odd ids alpha 0.5.
        _back.color = CommonColors[id % CommonColors.Length];

        // Valid tiers are 0 to 2, and any level outside that range counts as completed. For
        // example, level 3 clamps to 2, so isCompleted is true and the tier-2 description is
        // shown.
        int actualLevel = Mathf.Clamp(level, 0, 2);
        bool isCompleted = actualLevel != level;

        _title.text = Localization.Get(string.Format(TitlePath, id)).FixRtl(false);
        _desc.text = Localization.Get(string.Format(DescPath, id, actualLevel)).FixRtl(false);

        _rewardValue.gameObject.SetActive(!isCompleted);
        // The reward is looked up with the raw level, not the clamped one.
        _rewardValue.text = UnitySingleton<ParametersManager>.Instance.GetAchievementReward(id, level).ToString();
        // Icon 0 is for reward type 0 and icon 1 for any other type; both stay hidden once
        // completed.
        _currencyIcons[0].SetActive(!isCompleted && UnitySingleton<ParametersManager>.Instance.GetAchievementRewardType(id) == 0);
        // Reads icon 0's state as set on the line above, so these two lines must stay in this
        // order.
        _currencyIcons[1].SetActive(!isCompleted && !_currencyIcons[0].activeSelf);

        for (int i = 0; i < _stars.Length; i ++)
        {
            // Stars below the level are white and the rest black, e.g. level 2 with three stars
            // gives white, white, black.
            _stars[i].color = (i < level) ? Color.white : Color.black;
        }

        string progress = GetProgressText(id, level);
        _progress.text = progress;
        // Only a null progress (requirement met) shows the button. The "completed" text and the
        // empty string both hide it.
        _getRewardBtn.gameObject.SetActive(progress == null);
    }

    /// <summary>
    /// Process button pressed.
    /// </summary>
    void OnGetRewardBtnPressed()
    {
        // Presses are ignored while the UI is locked, e.g. while a reward request is in flight.
        if (!Globals.IsUILocked)
        {
            OnGetRewardPressed(this);
        }
    }

    /// <summary>
    /// Returns the localized "completed" text for tiers outside 0..2. Otherwise it returns null if
    /// progress meets this tier's requirement, "current/required" if a countable value falls short,
    /// and an empty string if the value is -1 or otherwise negative.
    /// </summary>
    public static string GetProgressText(int id, int level)
    {
        if (level < 0 || level >= 3)
        {
            return Localization.Get(AchievementCompletedName).FixRtl(false);
        }

        int currState;
        int requirement = UnitySingleton<ParametersManager>.Instance.GetAchievementRequires(id, level);

        switch (id)
        {
            // Cumulative counters subtract the requirements of all earlier tiers, so progress is
            // shown relative to the current tier. For example, 40 wins at tier 1 with a tier-0
            // requirement of 10 gives 30, shown as "30/50" if tier 1 needs 50.
            case 0:
                currState = UnitySingleton<PlayerManager>.Instance.Session.Profile.Wins;
                if (level > 0)
                {
                    for (int i = level; i > 0; i--)
                    {
                        currState -= UnitySingleton<ParametersManager>.Instance.GetAchievementRequires(id, i - 1);
                    }
                }

                break;

            // Threshold-style achievements show no partial count: below the requirement the value
            // becomes -1, which ends as an empty string.
            case 1:
                currState = UnitySingleton<PlayerManager>.Instance.Session.Profile.AllowedCannons;
                if (currState < requirement)
                {
                    currState = -1;
                }

                break;

            case 2:
                currState = UnitySingleton<PlayerManager>.Instance.Session.Profile.TotalMoney;
                if (level > 0)
                {
                    for (int i = level; i > 0; i--)
                    {
                        currState -= UnitySingleton<ParametersManager>.Instance.GetAchievementRequires(id, i - 1);
                    }
                }

                break;

            case 3:
            case 4:
                currState = UnitySingleton<PlayerManager>.Instance.Session.Profile.Level;
                if (currState < requirement)
                {
                    currState = -1;
                }

                break;

            case 5:
                currState = UnitySingleton<PlayerManager>.Instance.Session.Profile.PureWins;
                if (level > 0)
                {
                    for (int i = level; i > 0; i--)
                    {
                        currState -= UnitySingleton<ParametersManager>.Instance.GetAchievementRequires(id, i - 1);
                    }
                }

                break;

            case 6:
                currState = UnitySingleton<PlayerManager>.Instance.Session.Profile.Escapes;
                if (level > 0)
                {
                    for (int i = level; i > 0; i--)
                    {
                        currState -= UnitySingleton<ParametersManager>.Instance.GetAchievementRequires(id, i - 1);
                    }
                }

                break;

            case 7:
                currState = UnitySingleton<PlayerManager>.Instance.Session.Profile.AllowedHulls;
                if (currState < requirement)
                {
                    currState = -1;
                }

                break;

            // Unknown ids get -1, so with a non-negative requirement they show an empty string.
            default:
                currState = -1;
                break;
        }
        
        // The requirement check runs before the sign test, so a met requirement gives null even
        // for the threshold cases.
        if (currState >= requirement)
        {
            return null;
        }

        return currState >= 0 ? string.Format("{0}/{1}", currState, requirement) : string.Empty;
    }
}
