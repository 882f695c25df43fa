using Client.Common;
using LeopotamGroup.Common;
using LeopotamGroup.NguiExtensions;
using UnityEngine;

namespace Client.LocalLogics.PlayerProfileScene
{
    /// <summary>
    /// Visual for single record of LeaderBoardScreen.
    /// </summary>
    internal sealed class LeaderBoardVisualItem : MonoBehaviour
    {
        static readonly Color[] CommonColors = new[]
        {
            new Color(0.0f, 0.0f, 0.0f, 0.2f),
            new Color(0.0f, 0.0f, 0.0f, 0.5f)
        };

        const string CupName = "lb_cup_{0}";

        public UISprite Background;

        public UILabel Order;

        public UILabel Name;

        public UILabel Level;

        public UILabel Score;

        public UISprite CupIcon;

        public void Init(int id, string name, string exp, string score)
        {
            // Places of 100 or more flag the player's own row. For example, 103 becomes a player
            // row at place 3.
            bool isPlayer = id >= 100;
            id %= 100;

            // Places 1 to 3 get cups lb_cup_0 to lb_cup_2.
            bool hasCup = id > 0 && id < 4;
            CupIcon.gameObject.SetActive(hasCup);

            if (hasCup)
            {
                CupIcon.spriteName = string.Format(CupName, id - 1);
            }

            Order.text = id.ToString();
            // A player row beyond the top ten shows ">10" instead of its number.
            if (isPlayer && id > 10) // Top 10 only.
            {
                Order.text = ">10";
            }

            name = name.FixRtl(true);
            Name.text = name;
            // The experience string is converted to a level for display.
            Level.text = UnitySingleton<ParametersManager>.Instance.GetLevelByExp(int.Parse(exp)).ToString();
            // The score is parsed with the shared number format and shown with the default
            // ToString formatting.
            Score.text = int.Parse(score, Extensions.NumberFormatInfo).ToString();

            // The player's row keeps the prefab's background; other rows alternate by place
            // parity.
            if (!isPlayer)
            {
                Background.color = CommonColors[id % CommonColors.Length];
            }
        }
    }
}
