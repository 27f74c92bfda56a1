/*
 * Applies eight-ball rules to each shot from the messages the game sends. A HITTING message
 * records the first ball touched, and each POTTING message ORs foul, won-turn, won-match or
 * lost-match bits into the game's RuleTurnStatus. An AIM message then makes OnArbitrating settle
 * those bits into one outcome, update players and ball groups, ask the game to change turn and
 * reset the per-shot counters. The base class routes messages and builds the on-screen texts,
 * while the derived class holds the rule logic. lastBallPotted and reason carry data from the hit
 * and pot handlers to arbitration, and reason also supplies the text of foul and group messages.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Billiards
{
    /// <summary>
    /// Base for table rules: subclasses supply the three hooks that OnNotify calls, and may
    /// override ChangeTurn and ShowMessage.
    /// </summary>
    public abstract class BilliardRule
    {
        protected BilliardGame game;
        /// <summary>
        /// Last ball reported by OnPotting during the current shot; it is reset to None at the end
        /// of OnArbitrating, so it stays None when nothing was potted.
        /// </summary>
        protected ProxyID lastBallPotted = ProxyID.None;
        /// <summary>
        /// Text of the latest foul or group choice, passed to ShowMessage as the {0} argument or as
        /// the group name.
        /// </summary>
        protected string reason = string.Empty;
        public BilliardRule(BilliardGame game)
        {
            this.game = game;
        }

        /// <summary>
        /// Maps game messages to the rule hooks; the ball id arrives in Param1 and is cast to
        /// ProxyID. Message ids not listed are ignored.
        /// </summary>
        public virtual void OnNotify(MessageEventArgs msg)
        {
            switch (msg.ID)
            {
                case Message.AIM:
                    OnArbitrating();
                    break;

                case Message.HITTING:
                    OnHitting((ProxyID)msg.Param1);
                    break;

                case Message.POTTING:
                    OnPotting((ProxyID)msg.Param1);
                    break;

                case Message.START_GAME:
                    this.ShowMessage(Message.START_GAME, "");
                    break;
            }
        }

        protected abstract void OnArbitrating();
        protected abstract void OnHitting(ProxyID proxyID);
        protected abstract void OnPotting(ProxyID proxyID);

        /// <summary>
        /// Passes the settled status to the game as the first parameter of REQUEST_CHANGE_TURN, and
        /// the game handles the actual change.
        /// </summary>
        protected virtual void ChangeTurn()
        {
            MatchStatusType ruleStatus = game.RuleTurnStatus.Status;
            game.SendMessage(Message.REQUEST_CHANGE_TURN, (int)ruleStatus, 0);
        }

        /// <summary>
        /// Text is aimed at the human side: most cases check the turn player's type, and the group
        /// case swaps the group when the shooter is computer-controlled.
        /// </summary>
        protected virtual void ShowMessage(Message message, string reason)
        {
            switch (message)
            {
                case Message.BALL_GROUP:
                    MatchStatusType ruleStatus = game.RuleTurnStatus.Status;
                    if ((ruleStatus & MatchStatusType.WonTurn) == MatchStatusType.WonTurn)
                    {
                        // reason holds the shooter's group in upper case, as set by OnArbitrating,
                        // so the text SOLIDS selects Solids and any other text selects Stripes.
                        // When the shooter is not human, the human holds the other group, so it is
                        // flipped. Example: the computer pots a solid, reason is SOLIDS, and the
                        // human is told STRIPES.
                        BallGroup grp = reason == BallGroup.Solids.ToString().ToUpper() ? BallGroup.Solids : BallGroup.Stripes;
                        if (game.GetTurnPlayer().PlayerType != PlayerType.Human)
                            grp = grp == BallGroup.Solids ? BallGroup.Stripes : BallGroup.Solids;
                        Nationality nat = grp == BallGroup.Solids ? BilliardBall.FlagSolid : BilliardBall.FlagStripe;
                        string groupName = grp.ToString().ToUpper();
                        // Yellow-and-red balls name the groups by colour, with the group's
                        // nationality appended in parentheses unless it is None.
                        if (game.ItemsConfiguration.BallType == BallType.YellowAndRed)
                        {
                            groupName = grp == BallGroup.Solids ? "YELLOW" : "RED";
                            groupName += Nationality.None != nat ? " (" + nat.ToString().ToUpper() + ")" : string.Empty;
                        }

                        game.ShowMessage(FontSize.Heading2, "YOU HAVE YOUR GROUP AS {0}.", groupName);
                    }
                    break;

                case Message.MATCH_POINT:
                    ruleStatus = game.RuleTurnStatus.Status;
                    if ((ruleStatus & MatchStatusType.WonTurn) == MatchStatusType.WonTurn && game.GetTurnPlayer().PlayerType == PlayerType.Human)
                    {
                        game.ShowMessage(FontSize.Heading2, "MATCH POINT! {0}.", reason);
                    }
                    break;

                case Message.FOUL:
                    ruleStatus = game.RuleTurnStatus.Status;
                    if ((ruleStatus & MatchStatusType.Foul) == MatchStatusType.Foul && game.GetTurnPlayer().PlayerType == PlayerType.Human)
                    {
                        game.ShowMessage(FontSize.Heading2, "FOUL! {0}.", reason);
                    }
                    break;

                case Message.REQUEST_CHANGE_TURN:
                    // Previews the next turn using NextTurnPlayerIndex; a message is shown only
                    // when the status reads None.
                    RuleTurnStatus nextTurnStatus = game.RuleTurnStatus;
                    nextTurnStatus.TurnPlayerIndex = game.NextTurnPlayerIndex;
                    Player player = game.Players[nextTurnStatus.TurnPlayerIndex];

                    if (nextTurnStatus.Status == MatchStatusType.None)
                    {
                        if (player.PlayerType == PlayerType.Human)
                        {
                            if (nextTurnStatus.MatchState == MatchStateType.Break)
                            {
                                game.ShowMessage(FontSize.Heading2, "IT'S YOU TO BREAK.");
                            }
                            else
                            {
                                // A human whose group is already Eight is told to pot the 8
                                // instead of the plain turn message.
                                if (player.TurnGroup == BallGroup.Eight)
                                    game.ShowMessage(FontSize.Heading2, "MATCH POINT! {0}.", "POT THE 8 NOW");
                                else game.ShowMessage(FontSize.Heading2, "IT'S YOUR TURN.", "");
                            }
                        }
                        else
                        {
                            if ((nextTurnStatus.Status & MatchStatusType.Foul) == 0)
                            {
                                if (nextTurnStatus.MatchState == MatchStateType.Break)
                                {
                                    game.ShowMessage(FontSize.Heading2, "IT'S OPPONENT TO BREAK.");
                                }
                                else
                                {
                                    game.ShowMessage(FontSize.Heading2, "IT'S OPPONENT'S TURN.", "");
                                }
                            }
                        }
                    }
                    break;

                // Only announces who breaks; the rule status is not changed here.
                case Message.START_GAME:
                    if (game.GetTurnPlayer().PlayerType == PlayerType.Human)
                        game.ShowMessage(FontSize.Heading2, "IT'S YOU TO BREAK.");
                    else game.ShowMessage(FontSize.Heading2, "IT'S OPPONENT'S TO BREAK.");
                    break;

                case Message.HITTING:
                    break;
            }
        }
    }

    /// <summary>
    /// Eight-ball rules: solids are balls 1 to 7, stripes 9 to 15, and the 8 comes last. The table
    /// stays open until the first winning pot fixes the groups.
    /// </summary>
    public class EightBallRule : BilliardRule
    {
        public EightBallRule(BilliardGame game)
            :base(game)
        {
        }

        /// <summary>
        /// Runs after the shot. It merges the bits gathered by OnHitting and OnPotting with the
        /// break and contact rules, then picks one outcome in the order LossMatch, Foul, WonMatch,
        /// WonTurn. It updates groups and scores and requests the turn change. When no bit is set
        /// the status ends as None, so a legal shot that pots nothing passes the turn.
        /// </summary>
        protected override void OnArbitrating()
        {
            RuleTurnStatus turnStatus = game.RuleTurnStatus;
            MatchStatusType status = MatchStatusType.None;
            Player player = game.GetTurnPlayer();
            Player otherPlayer = game.GetLastTurnPlayer();

            // The cue ball and the 8 both being down overrides every other bit and loses the
            // match.
            if (turnStatus.PottedBallBitset[(int)ProxyID.WhiteBall] && turnStatus.PottedBallBitset[(int)ProxyID.Ball8])
            {
                turnStatus.Status = MatchStatusType.LossMatch;
            }

            // Contact rules apply only when hitting and potting flagged nothing.
            if (turnStatus.Status == MatchStatusType.None)
            {
                if (turnStatus.FirstBallHit == ProxyID.None)
                {
                    reason = "AT LEAST ONE BALL MUST BE HIT";
                    turnStatus.Status = MatchStatusType.Foul;
                }
                else
                {
                    // Lose turn if cue ball doesn't hit two balls or cushions after contacting another ball
                    Program.WriteLine("LossTurn");
                    if (turnStatus.MatchState == MatchStateType.Break)
                    {
                        // The break needs four rail contacts; a valid break moves the match on to
                        // normal turns.
                        if (BilliardBall.RailHitCount < 4)
                        {
                            reason = "AT LEAST FOUR BALLS MUST HIT THE RAILS";
                            turnStatus.Status = MatchStatusType.Foul;
                        }
                        else
                        {
                            turnStatus.MatchState = MatchStateType.Turn;
                        }
                    }
                    else
                    {
                        // After the break, the shot is legal if the count shows a second ball hit
                        // or at least one rail. BallHitCount and RailHitCount are static counters
                        // on BilliardBall for the current shot.
                        if (BilliardBall.BallHitCount < 2 && BilliardBall.RailHitCount < 1)
                        {
                            reason = "AT LEAST ONE BALL MUST HIT A RAIL OR ANOTHER BALL";
                            turnStatus.Status = MatchStatusType.Foul;
                        }
                    }
                }

                // If current player has two ball in the table, it doesn't need to
                // hit cushion any other
                if (turnStatus.Status == MatchStatusType.None &&
                    game.ItemsConfiguration.BallType == BallType.YellowAndRed &&
                    turnStatus.VisitPlayer == turnStatus.TurnPlayerIndex)
                {
                    turnStatus.Status = MatchStatusType.WonTurn;
                    // Clearing VisitPlayer makes this extra won turn apply only once.
                    turnStatus.VisitPlayer = (PlayerIndex)(-1);
                }
            }

            // The else-if chain sets the priority. A shot that both pots an own ball (WonTurn) and
            // scratches (Foul) is treated as a foul.
            if ((turnStatus.Status & MatchStatusType.LossMatch) > 0)
            {
                Program.WriteLine(MatchStatusType.LossMatch);
                turnStatus.MatchState = MatchStateType.End;
                status = MatchStatusType.LossMatch;

                game.SetWon(false);
                player.UpdateResult(false);

                // GetLastTurnPlayer can return the shooter, so the result is not credited twice to
                // the same player.
                if (otherPlayer != player)
                    otherPlayer.UpdateResult(true);
            }
            else if ((turnStatus.Status & MatchStatusType.Foul) > 0)
            {
                Program.WriteLine(MatchStatusType.Foul);
                // On a foul the cue ball goes back on the table, and its potted bit is cleared so
                // the next arbitration does not see it as still potted.
                game.RespotBall(ProxyID.WhiteBall);
                turnStatus.PottedBallBitset[(int)ProxyID.WhiteBall] = false;
                status = MatchStatusType.Foul;
            }
            else if ((turnStatus.Status & MatchStatusType.WonMatch) > 0)
            {
                Program.WriteLine(MatchStatusType.WonMatch);
                turnStatus.MatchState = MatchStateType.End;
                status = MatchStatusType.WonMatch;

                game.SetWon(true);
                player.UpdateResult(true);

                if (otherPlayer != player)
                    otherPlayer.UpdateResult(false);
            }
            else if ((turnStatus.Status & MatchStatusType.WonTurn) > 0)
            {
                // The first winning pot on an open table fixes the groups from the last ball
                // potted this shot. Example: ball 3 gives the shooter Solids; if the shooter is
                // player one, PlayerOneBallGroup becomes Solids and PlayerTwoBallGroup becomes
                // Stripes. Any ball not in Solids gives Stripes.
                if (game.PottedBallCount > 0 && player.TurnGroup == BallGroup.Open)
                {
                    if (IsBallInGroup(lastBallPotted, BallGroup.Solids))
                    {
                        player.TurnGroup = BallGroup.Solids;
                        turnStatus.PlayerOneBallGroup = player.Profile.Index == PlayerIndex.One ?
                            BallGroup.Solids : BallGroup.Stripes;
                        turnStatus.PlayerTwoBallGroup = player.Profile.Index == PlayerIndex.Two ?
                            BallGroup.Solids : BallGroup.Stripes;
                        reason = BallGroup.Solids.ToString().ToUpper();
                    }
                    else
                    {
                        player.TurnGroup = BallGroup.Stripes;
                        turnStatus.PlayerOneBallGroup = player.Profile.Index == PlayerIndex.One ?
                            BallGroup.Stripes : BallGroup.Solids;
                        turnStatus.PlayerTwoBallGroup = player.Profile.Index == PlayerIndex.Two ?
                            BallGroup.Stripes : BallGroup.Solids;
                        reason = BallGroup.Stripes.ToString().ToUpper();
                    }

                    // When the last turn player is the shooter, the opponent is looked up by
                    // NextTurnPlayerIndex, so the other group goes to the other player.
                    if (otherPlayer == player)
                        otherPlayer = game.Players[game.NextTurnPlayerIndex];
                    otherPlayer.TurnGroup = player.TurnGroup == BallGroup.Solids ?
                        BallGroup.Stripes : BallGroup.Solids;

                    // The group message is skipped when the shooter can already play the 8.
                    if(!IsLegalToPotBall8(player))
                        ShowMessage(Message.BALL_GROUP, reason);
                }

                Program.WriteLine(MatchStatusType.WonTurn);
                if (turnStatus.MatchState == MatchStateType.Break)
                {
                    turnStatus.MatchState = MatchStateType.Turn;
                }
                status = MatchStatusType.WonTurn;
            }

            // Only the chosen outcome survives, or None if no branch matched.
            turnStatus.Status = status;

            // A player with all seven group balls potted moves to the Eight group. Both players
            // are checked, because the shot may have potted the opponent's last ball.
            if (IsLegalToPotBall8(player))
            {
                player.TurnGroup = BallGroup.Eight;
                turnStatus.PlayerOneBallGroup = player.Profile.Index == PlayerIndex.One ?
                    BallGroup.Eight : turnStatus.PlayerOneBallGroup;
                turnStatus.PlayerTwoBallGroup = player.Profile.Index == PlayerIndex.Two ?
                    BallGroup.Eight : turnStatus.PlayerTwoBallGroup;

                if (turnStatus.Status == MatchStatusType.WonTurn && player.PlayerType == PlayerType.Human)
                {
                    game.ShowMessage(FontSize.Heading2, "MATCH POINT! {0}.", "POT THE 8 NOW");
                }
            }

            if (IsLegalToPotBall8(otherPlayer))
            {
                otherPlayer.TurnGroup = BallGroup.Eight;
                turnStatus.PlayerOneBallGroup = otherPlayer.Profile.Index == PlayerIndex.One ?
                    BallGroup.Eight : turnStatus.PlayerOneBallGroup;
                turnStatus.PlayerTwoBallGroup = otherPlayer.Profile.Index == PlayerIndex.Two ?
                    BallGroup.Eight : turnStatus.PlayerTwoBallGroup;
            }

            // Written back before the foul and turn messages, which read game.RuleTurnStatus.
            game.RuleTurnStatus = turnStatus;

            // A foul counts against the shooter and shows the reason recorded during the shot.
            if ((status & MatchStatusType.Foul) == MatchStatusType.Foul)
            {
                player.IncrementFoul();

                // The player got his or her LIFE
                if (game.ItemsConfiguration.BallType == BallType.YellowAndRed)
                {
                    turnStatus.VisitPlayer = game.NextTurnPlayerIndex;
                }

                ShowMessage(Message.FOUL, reason);
            }

            // A turn that did not win resets the shot count before IncrementShot adds this shot.
            if ((status & MatchStatusType.WonTurn) != MatchStatusType.WonTurn)
            {
                player.ResetShot();
            }

            player.IncrementShot();

            // The status goes to the game first; the turn message is then built from
            // NextTurnPlayerIndex.
            ChangeTurn();
            ShowMessage(Message.REQUEST_CHANGE_TURN, reason);

            // Per-shot state is cleared so the next shot counts pots and contacts from zero.
            lastBallPotted = ProxyID.None;
            BilliardBall.BallHitCount = 0;
            BilliardBall.RailHitCount = 0;
        }

        /// <summary>
        /// Records only the first ball the cue ball touches; later contacts leave FirstBallHit
        /// unchanged. Once groups are set, and the player may not yet play the 8, a first contact
        /// outside the player's group is a foul. Example: a Solids player whose first hit is ball
        /// 12.
        /// </summary>
        protected override void OnHitting(ProxyID ballHit)
        {
            RuleTurnStatus turnStatus = game.RuleTurnStatus;
            if (turnStatus.FirstBallHit == ProxyID.None)
            {
                turnStatus.FirstBallHit = ballHit;

                Player player = game.GetTurnPlayer();

                if (player.TurnGroup != BallGroup.Open && 
                    !IsLegalToPotBall8(player) && 
                    !IsBallInGroup(turnStatus.FirstBallHit, player.TurnGroup))
                {
                    reason = "THE FIRST BALL HIT MUST BE YOUR OWN GROUP";
                    turnStatus.Status |= MatchStatusType.Foul;
                }
                Program.WriteLine("FirstBallHit => "+turnStatus.FirstBallHit);
            }
            game.RuleTurnStatus = turnStatus;
        }

        /// <summary>
        /// Called once per potted ball, so bits from several pots in one shot accumulate by OR.
        /// </summary>
        protected override void OnPotting(ProxyID ballPotted)
        {
            RuleTurnStatus turnStatus = game.RuleTurnStatus;
            // A foul's reason from earlier in the shot stays while the foul stands.
            if ((turnStatus.Status & MatchStatusType.Foul) != MatchStatusType.Foul)
                reason = string.Empty;

            Player player = game.GetTurnPlayer();

            // Potting the cue ball is always a foul.
            if (ballPotted == ProxyID.WhiteBall)
            {
                reason = "THE CUE BALL HAS BEEN SCRATCHED";
                turnStatus.Status |= MatchStatusType.Foul;
            }
            else if (ballPotted == ProxyID.Ball8)
            {
                // The 8 wins only when the player may pot it and it was the first ball hit.
                // Otherwise it is a foul on the break and a lost match at any later point.
                if (IsLegalToPotBall8(player) &&
                    turnStatus.FirstBallHit == ProxyID.Ball8)
                {
                    turnStatus.Status |= MatchStatusType.WonMatch;
                }
                else
                {
                    reason = "8 BALL HAS BEEN SUNK ILLEGALLY";
                    if (turnStatus.MatchState == MatchStateType.Break)
                    {
                        turnStatus.Status |= MatchStatusType.Foul;
                    }
                    else
                    {
                        turnStatus.Status |= MatchStatusType.LossMatch;
                    }
                }
            }
            else
            {
                // On an open table any ball other than the cue or the 8 wins the turn. Otherwise
                // both the potted ball and the first ball hit must be in the player's group.
                // Example: a Stripes player who first hits 10 and pots 11 wins the turn; first
                // hitting 10 and potting 4 is a foul.
                if (player.TurnGroup == BallGroup.Open)
                {
                    turnStatus.Status |= MatchStatusType.WonTurn;
                }
                else if ((player.TurnGroup == BallGroup.Solids &&
                        IsBallInGroup(ballPotted, BallGroup.Solids) &&
                        IsBallInGroup(turnStatus.FirstBallHit, BallGroup.Solids)) ||
                        (player.TurnGroup == BallGroup.Stripes &&
                        IsBallInGroup(ballPotted, BallGroup.Stripes) &&
                        IsBallInGroup(turnStatus.FirstBallHit, BallGroup.Stripes)))
                {
                    turnStatus.Status |= MatchStatusType.WonTurn;
                }
                else
                {
                    reason = "YOU HAVE SUNK YOUR OPPONENT'S BALLS";
                    turnStatus.Status |= MatchStatusType.Foul;
                }

                // Only numbered balls other than the 8 are recorded here; IsLegalToPotBall8 counts
                // these bits.
                turnStatus.PottedBallBitset[(int)ballPotted] = true;
            }

            // IncrementSunk counts the ball only when no foul has been flagged so far in the shot.
            if ((turnStatus.Status & MatchStatusType.Foul) != MatchStatusType.Foul)
            {
                player.IncrementSunk();
            }

            game.RuleTurnStatus = turnStatus;

            // Kept so OnArbitrating can assign groups from the last ball potted.
            lastBallPotted = ballPotted;
        }

        /// <summary>
        /// Classifies by enum order within Ball1 to Ball15: Ball8 belongs to Eight, balls below it
        /// to Solids and balls above it to Stripes. The cue ball and None give false for every
        /// group.
        /// </summary>
        private bool IsBallInGroup(ProxyID ball_id, BallGroup group)
        {
            if (ball_id < ProxyID.Ball1 || ball_id > ProxyID.Ball15)
                return false;

            if (ball_id == ProxyID.Ball8)
            {
                if (group == BallGroup.Eight) return true;
                return false;
            }
            else if (ball_id >= ProxyID.Ball1 && ball_id < ProxyID.Ball8)
            {
                if (group == BallGroup.Solids) return true;
                return false;
            }
            else if (ball_id > ProxyID.Ball8 && ball_id <= ProxyID.Ball15)
            {
                if (group == BallGroup.Stripes) return true;
                return false;
            }

            return false;
        }

        /// <summary>
        /// Returns true for a player already in the Eight group, or whose seven group balls are all
        /// potted, and false on an open table. Bit i counts as solid for 1 to 7 and stripe for 9 to
        /// 15, matching the (int)ProxyID indexing used by OnPotting. Example: a Stripes player with
        /// bits 9 to 15 set gives a stripe count of 7 and true.
        /// </summary>
        public bool IsLegalToPotBall8(Player player)
        {
            RuleTurnStatus turn_status = game.RuleTurnStatus;

            if (player.TurnGroup == BallGroup.Eight) return true;
            if (player.TurnGroup == BallGroup.Open) return false;

            int stripe = 0, solid = 0;

            for (int i = 0; i < turn_status.PottedBallBitset.Length; i++)
            {
                if (turn_status.PottedBallBitset[i])
                {
                    if (i >= 1 && i < 8)
                        solid++;
                    else if (i > 8 && i <= 15)
                        stripe++;
                }
            }

            if ((player.TurnGroup == BallGroup.Solids && solid == 7) ||
                (player.TurnGroup == BallGroup.Stripes && stripe == 7))
            {
                return true;
            }

            return false;
        }        
    }
}
