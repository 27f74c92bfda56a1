/*
 * Process-wide singleton that maps each game rule type to a rule object and hands out the rule for
 * the selected type. Initialize must run before ActiveRule is read.
 */
using System.Collections.Generic;

namespace Billiards
{
    internal class BilliardRuleEngine
    {
        #region Private variables

        private static readonly BilliardRuleEngine instance = new BilliardRuleEngine();

        private Dictionary<GameRuleType, BilliardRule> mRules = new Dictionary<GameRuleType, BilliardRule>();

        private GameRuleType activeRuleType;

        #endregion

        #region Public variables

        public GameRuleType ActiveGameType
        {
            get { return this.activeRuleType; }
            set { this.activeRuleType = value; }
        }

        /// <summary>
        /// Looks the selected type up in the dictionary. Only EightBall is ever added, so reading
        /// this before Initialize, or after switching to another type, throws KeyNotFoundException.
        /// </summary>
        public BilliardRule ActiveRule
        {
            get { return this.mRules[this.activeRuleType]; }
        }

        #endregion

        private BilliardRuleEngine()
        {
            this.activeRuleType = GameRuleType.EightBall;
        }

        public void Initialize(BilliardGame game)
        {
            this.mRules[GameRuleType.EightBall] = new EightBallRule(game);
        }

        public static BilliardRuleEngine Instance
        {
            get { return BilliardRuleEngine.instance; }
        }
    }
}
