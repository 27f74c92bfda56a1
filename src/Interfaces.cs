using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace Billiards
{
    /// <summary>
    /// Contract between the game and its players; most requests are asynchronous and are handled on
    /// a later update.
    /// </summary>
    public interface IGame
    {
        //
        // Events from config
        //

        // Framework update here.
        void OnUpdate(GameTime gameTime);

        // Asynchronous callback from Billiards.Notify().
        bool OnNotify(ref MessageEventArgs e);




        //
        // Callbacks from players
        //

        // Player ID accessor.
        Player GetPlayerByID(byte id);
        // Player ID of the player whose turn is current.
        Player GetTurnPlayer();
        // Player ID of the player whose turn was.
        Player GetLastTurnPlayer();

        // Changes turn to the other player. Only callable from GetTurnPlayer's method.
        void ChangeTurn();

        // Asynchronous view change request from player.
        void ChangeView();
        // Asynchronous request from player.
        void LeaveSession();
        // Asynchronous request from player.
        void PauseGame();
        // Asynchronous request from player.
        void ResumeGame();
        // Asynchronous request from player.
        void StartLobby();
        // Asynchronous request from player.
        void StartGame();
        // Asynchronous request from player.
        void AbortGame();
        // Asynchronous request from player.
        void TakeTurn();
        // Asynchronous request from player.
        void ToggleGame();

        //Network library works within the BilliardGame class
        void RequestSync(GameDataType type);
        void SendCommand(GameCommand command);

        // Null status probe function.
        bool HasNotifyMsg();

    }




    /// <summary>
    /// Copy returns a new object, so changes to the copy leave the source unchanged.
    /// </summary>
    public interface ICopyable
    {
        // Requests a copy of this object to a new one.
        object Copy();
    }




    public interface INotifiable
    {
        // @param1 : Ordinal number of pocketed ball.
        // @param2 : Numbers of (any) balls pocketed.
        void OnNotify(Message id, int param1, int param2);
    }




    public interface IPlayer
    {
        // Update here.
        void Update(GameTime gameTime);
        // Asynchronous request.
        void Aim();
        // Asynchronous request.
        void Shoot();
        // Asynchronous request to reset camera to a normal position.
        void ResetCamera();
        // Update camera position based on current view.
        void UpdateCamera();
        // Asynchronous request.
        void UpdateHint();

        // Network
        void RequestSync(PlayerDataType type);
        void SendCommand(PlayerCommand command);
    }
}
