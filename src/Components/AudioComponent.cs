/*
 * Wraps background music and sound effects as game components bound to the single BilliardGame
 * instance. MusicComponent loads the lobby, end and per-game songs during Initialize, then plays a
 * looping track for the lobby and end states. In play, it chains random non-repeating songs by
 * listening for MediaPlayer stopping. SoundComponent loads one effect per SoundType and plays them
 * by index.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using System.IO;

namespace Billiards.Components
{
    public class AudioComponent : GameComponent
    {
        protected AudioComponent() : base(BilliardGame.Instance)
        {
        }
    }

    public class MusicComponent : AudioComponent
    {
        private Song backgroundMusic;
        private Song lobbyMusic, endMusic;
        private Dictionary<GameMusicFile, Song> gameMusicFiles =
            new Dictionary<GameMusicFile, Song>();

        public MusicComponent()
            : base()
        {
        }

        public void Play(BilliardState state)
        {
            if (state == BilliardState.LobbyState)
            {
                this.backgroundMusic = lobbyMusic;
                MediaPlayer.IsRepeating = true;
                MediaPlayer.Play(this.backgroundMusic);
            }
            else if (state == BilliardState.EndState)
            {
                this.backgroundMusic = endMusic;
                MediaPlayer.IsRepeating = true;
                MediaPlayer.Play(this.backgroundMusic);
            }
            else if (state == BilliardState.PlayState)
            {
                // With repeat off the song stops at its end, and MediaPlayer_MediaStateChanged
                // then starts another one.
                MediaPlayer.IsRepeating = false;
                PlayNextRandomSong();
            }
        }

        public void Stop()
        {
            MediaPlayer.Stop();
        }

        public override void Initialize()
        {
            base.Initialize();

            ContentManager c = this.Game.Content;

            lobbyMusic = c.Load<Song>(@"Audios\Music\GoodIntentions");
            endMusic = c.Load<Song>(@"Audios\Music\BuildingForLife");

            // Each song is loaded from a content asset named after its enum member.
            for (GameMusicFile m = GameMusicFile.AwakeningVision;
                m < GameMusicFile.Count; m++)
            {
                Song song = c.Load<Song>(Path.Combine(@"Audios\Music", m.ToString()));
                this.gameMusicFiles.Add(m, song);
            }

            MediaPlayer.IsRepeating = true;
            MediaPlayer.Volume = 0.2f;

            // Play must not be relied on for playlist chaining until Initialize has attached this
            // handler.
            MediaPlayer.MediaStateChanged += new EventHandler<EventArgs>(
                MediaPlayer_MediaStateChanged);
        }

        private void MediaPlayer_MediaStateChanged(object sender, EventArgs e)
        {
            // Songs are chained only while the game is in GameState and repeat is off, which keeps
            // the lobby and end loops from triggering it.
            if (!BilliardGame.Instance.IsInState(BilliardState.GameState))
                return;
            if(MediaPlayer.State == MediaState.Stopped && 
                !MediaPlayer.IsRepeating)
            {
                PlayNextRandomSong();
            } 
        }

        private void PlayNextRandomSong()
        {
            Random random = new Random();
            // The upper bound of Random.Next is exclusive, so the index stays below Count.
            this.backgroundMusic = this.gameMusicFiles[
                (GameMusicFile)random.Next(0, (int)GameMusicFile.Count)];
            MediaPlayer.Play(this.backgroundMusic);
        }
    }

    public class SoundComponent : AudioComponent
    {
        private List<SoundEffect> soundEffectList =
            new List<SoundEffect>();

        public SoundComponent()
            : base()
        {
        }

        public override void Initialize()
        {
            base.Initialize();

            ContentManager c = this.Game.Content;

            // Effects are appended in enum order starting at Chalking, and Play indexes the list
            // by (int)type, so that order must match.
            for (SoundType t = SoundType.Chalking;
                t < SoundType.Count; t++)
            {
                string soundFile = 
                    @"Audios\" + t;
                SoundEffect effect = c.Load<SoundEffect>(soundFile);
                this.soundEffectList.Add(effect);
            }
        }

        public void Play(SoundType type, float volume)
        {
            // Volume is clamped to 0–1, with no pitch shift and centre pan.
            this.soundEffectList[(int)type].Play(
                MathHelper.Clamp(volume, 0f, 1f), 0f, 0f);
        }
    }
}
