#region File Description
//-----------------------------------------------------------------------------
// Player.cs
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using System.ComponentModel;
#endregion

namespace Billiards
{
    /// <summary>
    /// Value-type bundle of match settings. The constructor allocates each gamer-id array with
    /// exactly two slots, so default(GameConfiguration) leaves all three arrays null while a
    /// constructed one always has them.
    /// </summary>
    public struct GameConfiguration : ICopyable
    {
        public GameRuleType Rule;
        public PlayerIndex HostPlayerIndex;
        public GameDifficulty Difficulty;
        public byte[] ControllerIDs;
        public byte[] LocalGamerIDs;
        public byte[] NetworkGamerIDs;

        public GameConfiguration(GameRuleType rule, PlayerIndex hostPlayerIndex, GameDifficulty difficulty)
        {
            Rule = rule;
            HostPlayerIndex = hostPlayerIndex;
            Difficulty = difficulty;
            ControllerIDs = new byte[2];
            LocalGamerIDs = new byte[2];
            NetworkGamerIDs = new byte[2];
        }

        /// <summary>
        /// Builds a new configuration through the constructor and copies each id array element by
        /// element, so the copy owns separate arrays and later edits to either side do not leak
        /// across. It needs all three source arrays to be non-null and at most two long, because
        /// Array.Copy throws when the destination's two slots are too small.
        /// </summary>
        public Object Copy()
        {
            GameConfiguration copy = new GameConfiguration(Rule, HostPlayerIndex, Difficulty);
            Array.Copy(ControllerIDs, copy.ControllerIDs, ControllerIDs.Length);
            Array.Copy(LocalGamerIDs, copy.LocalGamerIDs, LocalGamerIDs.Length);
            Array.Copy(NetworkGamerIDs, copy.NetworkGamerIDs, NetworkGamerIDs.Length);
            return copy;
        } 
    }

    /// <summary>
    /// Holds only value-typed fields, so this copy gives the same result as a plain struct
    /// assignment.
    /// </summary>
    public struct ItemsConfiguration : ICopyable
    {
        public int TableColorIndex;
        public TableSize TableSize;
        public BallType BallType;

        public Object Copy()
        {
            ItemsConfiguration copy = new ItemsConfiguration();
            copy.TableColorIndex = TableColorIndex;
            copy.TableSize = TableSize;
            copy.BallType = BallType;
            return copy;
        }
    }    

    /// <summary>
    /// Persisted per-gamer statistics and preferences. Being a struct, reading it through a
    /// property hands back a copy, so callers must change a local and assign it back (as
    /// Player.UpdateResult does).
    /// </summary>
    public struct Profile : ICopyable
    {
        public string Gamertag;
        public PlayerIndex Index;
        public int Point;
        public int GameCompleted;
        public int GameAborted;
        public int Token;
        public byte GamerID;
        public bool InvertHorizontal;
        public bool InvertVertical;

        /// <summary>
        /// Field-by-field copy. string.Copy throws on a null Gamertag, so a profile must have a
        /// gamertag before it is copied.
        /// </summary>
        public Object Copy()
        {
            Profile copy = new Profile();
            copy.Gamertag = string.Copy(Gamertag);
            copy.Index = Index;
            copy.Point = Point;
            copy.GameCompleted = GameCompleted;
            copy.GameAborted = GameAborted;
            copy.Token = Token;
            copy.GamerID = GamerID;
            copy.InvertHorizontal = InvertHorizontal;
            copy.InvertVertical = InvertVertical;
            return copy;
        }
    }

    /// <summary>
    /// List of saved profiles backed by an XML file in isolated storage. Load and Save form a round
    /// trip through the LoadProfile/SaveProfile element mapping.
    /// </summary>
    public struct ProfileCollection : ICopyable
    {
        #region Serialized Fields
        /// <summary>
        /// Null means no file was found on load; an empty array means a file existed but held no
        /// Profile elements.
        /// </summary>
        public Profile[] Profile;
        #endregion

        /// <summary>
        /// A null array gives a result whose array is also null, keeping the "nothing loaded"
        /// state; otherwise every entry is copied through Profile.Copy into a new array of the same
        /// length.
        /// </summary>
        public Object Copy()
        {
            ProfileCollection temp = new ProfileCollection();

            if (Profile == null) return temp;

            temp.Profile = new Profile[Profile.Length];

            for (int i = 0; i < Profile.Length; ++i)
                temp.Profile[i] = (Profile)Profile[i].Copy();

            return temp;
        }

        /// <summary>
        /// Reads one Profile element. Each attribute is optional, and a missing one leaves that
        /// field at its default. Numeric and boolean attributes go through int.Parse and
        /// bool.Parse, so malformed text throws instead of being skipped. GamerID is not read here.
        /// </summary>
        private static Profile LoadProfile(XElement item)
        {
            Profile profile = new Profile();
            XAttribute attribute;

            attribute = item.Attribute("Gamertag");
            if (attribute != null)
                profile.Gamertag = attribute.Value;
            // Index is matched against the enum names written by SaveProfile; any other text
            // leaves Index at the enum's default value.
            attribute = item.Attribute("Index");
            if (attribute != null)
            {
                if (attribute.Value == PlayerIndex.One.ToString())
                    profile.Index = PlayerIndex.One;
                else if (attribute.Value == PlayerIndex.Two.ToString())
                    profile.Index = PlayerIndex.Two;
                else if (attribute.Value == PlayerIndex.Three.ToString())
                    profile.Index = PlayerIndex.Three;
                else if (attribute.Value == PlayerIndex.Four.ToString())
                    profile.Index = PlayerIndex.Four;
            }
            attribute = item.Attribute("Point");
            if (attribute != null)
                profile.Point = int.Parse(attribute.Value);
            attribute = item.Attribute("GameCompleted");
            if (attribute != null)
                profile.GameCompleted = int.Parse(attribute.Value);
            attribute = item.Attribute("GameAborted");
            if (attribute != null)
                profile.GameAborted = int.Parse(attribute.Value);
            attribute = item.Attribute("Token");
            if (attribute != null)
                profile.Token = int.Parse(attribute.Value);
            attribute = item.Attribute("InvertHorizontal");
            if (attribute != null)
                profile.InvertHorizontal = bool.Parse(attribute.Value);
            attribute = item.Attribute("InvertVertical");
            if (attribute != null)
                profile.InvertVertical = bool.Parse(attribute.Value);

            return profile;
        }

        /// <summary>
        /// Writes the eight persisted fields as attributes, with enums and bools stored as their
        /// ToString text, which LoadProfile reads back. GamerID is not written. XAttribute refuses
        /// a null value, so Gamertag must be set.
        /// </summary>
        private XElement SaveProfile(Profile data)
        {
            return new XElement("Profile",
                new XAttribute("Gamertag", data.Gamertag),
                new XAttribute("Index", data.Index),
                new XAttribute("Point", data.Point),
                new XAttribute("GameCompleted", data.GameCompleted),
                new XAttribute("GameAborted", data.GameAborted),
                new XAttribute("Token", data.Token),
                new XAttribute("InvertHorizontal", data.InvertHorizontal),
                new XAttribute("InvertVertical", data.InvertVertical));
        }

        /// <summary>
        /// Each direct child named Profile becomes one entry, in document order. When there are
        /// none, the array ends up empty (length 0), not null.
        /// </summary>
        private static ProfileCollection LoadProfileCollection(XElement root)
        {
            ProfileCollection temp = new ProfileCollection();

            var e = root.Elements("Profile");

            if (e != null)
            {
                System.Collections.Generic.List<Profile> profile = new System.Collections.Generic.List<Profile>();

                foreach (XElement item in e)
                {
                    profile.Add(LoadProfile(item));
                }

                temp.Profile = profile.ToArray();
            }

            return temp;
        }

        /// <summary>
        /// When the file is missing, this returns a collection whose array is null instead of
        /// throwing, and callers can tell that apart from an empty saved list. A file that is
        /// present but holds malformed XML makes XDocument.Load throw.
        /// </summary>
        public static ProfileCollection Load(string uri)
        {
            ProfileCollection temp;

            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!storage.FileExists(uri))
                {
                    ProfileCollection collection = new ProfileCollection();
                    collection.Profile = null;
                    return collection;                    
                }

               // The existence check just above means this opens the file that is already there;
               // OpenOrCreate does not create one on this path.
               using (IsolatedStorageFileStream file = storage.OpenFile(uri, FileMode.OpenOrCreate))
               {
                   XDocument xml = XDocument.Load(file);
                   temp = LoadProfileCollection(xml.Root);
               }       
                               
            }

            return temp;
        }

        /// <summary>
        /// Builds the entire XML document in memory first, then writes it to isolated storage at
        /// uri, creating the parent directory if it is missing.
        /// </summary>
        public void Save(string uri, StorageDevice device)
        {
            Program.WriteLine();

            XDocument xml = new XDocument(new XDeclaration("1.0", "utf-8", "yes"),
                        new XElement("ProfileCollection"));

            // A null array is swapped for an empty one so the loop below works; this also changes
            // this instance's Profile field. The file then holds an empty ProfileCollection root,
            // which loads back as an empty array.
            if (Profile == null)
                Profile = new Profile[] { };

            foreach (Profile item in Profile)
                xml.Root.Add(SaveProfile(item));

            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string directory = Path.GetDirectoryName(uri);
                if (!storage.DirectoryExists(directory))
                    storage.CreateDirectory(directory);
                // The old file is deleted before writing. OpenOrCreate on an existing file does
                // not truncate it, so a shorter document would otherwise leave trailing bytes of
                // the old one.
                if (storage.FileExists(uri))
                    storage.DeleteFile(uri);
                using (IsolatedStorageFileStream file = storage.OpenFile(uri, FileMode.OpenOrCreate))
                {
                    xml.Save(file);
                }
            }
        }
    }

    /// <summary>
    /// Three skill tables copied into fresh arrays of matching length. Copy needs all three arrays
    /// to be non-null.
    /// </summary>
    public struct PlayerSkill : ICopyable
    {
        public int[] HitSkill;
        public int[] PotSkill;
        public int[] NextShotSkill;

        public Object Copy()
        {
            PlayerSkill temp = new PlayerSkill();

            temp.HitSkill = new int[HitSkill.Length];
            temp.PotSkill = new int[PotSkill.Length];
            temp.NextShotSkill = new int[NextShotSkill.Length];

            for (int i = 0; i < HitSkill.Length; ++i)
                temp.HitSkill[i] = HitSkill[i];

            for (int i = 0; i < PotSkill.Length; ++i)
                temp.PotSkill[i] = PotSkill[i];

            for (int i = 0; i < NextShotSkill.Length; ++i)
                temp.NextShotSkill[i] = NextShotSkill[i];            

            return temp;
        }
    }

    /// <summary>
    /// Snapshot of rule state for one turn. Copy gives the potted-ball flags a new array, which
    /// must be non-null; the tags are strings and are shared by reference because strings are
    /// immutable.
    /// </summary>
    public struct RuleTurnStatus : ICopyable
    {
        public bool[] PottedBallBitset;
        public ProxyID FirstBallHit;
        public MatchStatusType Status;
        public MatchStateType MatchState;
        public PlayerIndex TurnPlayerIndex;
        public PlayerIndex VisitPlayer;

        public BallGroup PlayerOneBallGroup;
        public BallGroup PlayerTwoBallGroup;
        public string PlayerOneTag;
        public string PlayerTwoTag;

        public Object Copy()
        {
            RuleTurnStatus copy = new RuleTurnStatus();
            copy.PottedBallBitset = new bool[PottedBallBitset.Length];

            for (int i = 0; i < PottedBallBitset.Length; ++i)
                copy.PottedBallBitset[i] = PottedBallBitset[i];

            copy.FirstBallHit = FirstBallHit;
            copy.Status = Status;
            copy.MatchState = MatchState;
            copy.TurnPlayerIndex = TurnPlayerIndex;
            copy.VisitPlayer = VisitPlayer;

            copy.PlayerOneBallGroup = PlayerOneBallGroup;
            copy.PlayerTwoBallGroup = PlayerTwoBallGroup;
            copy.PlayerOneTag = PlayerOneTag;
            copy.PlayerTwoTag = PlayerTwoTag;

            return copy;
        }
    }

    /// <summary>
    /// Plain value record; Copy matches a struct assignment field for field.
    /// </summary>
    public struct Track : ICopyable
    {
        #region Serialized Fields

        public ProxyID BallID;
        public float Time;
        public float Duration;
        public float X1, Y1, X2, Y2, X3, Y3;
        #endregion

        public Object Copy()
        {
            Track copy = new Track();
            copy.BallID = BallID;
            copy.Time = Time;
            copy.Duration = Duration;
            copy.X1 = X1;
            copy.Y1 = Y1;
            copy.X2 = X2;
            copy.Y2 = Y2;
            copy.X3 = X3;
            copy.Y3 = Y3;
            return copy;
        }
    }

    /// <summary>
    /// Three points and the owning gamer id; Copy is a plain value copy.
    /// </summary>
    public struct BallPath : ICopyable
    {
        public Vector3 P1, P2, P3;
        public byte GamerID;

        public Object Copy()
        {
            BallPath copy = new BallPath();
            copy.P1 = P1;
            copy.P2 = P2;
            copy.P3 = P3;
            copy.GamerID = GamerID;
            return copy;
        }
    }

    /// <summary>
    /// The only reference type among these records, so Copy matters here: it returns a separate
    /// instance whose counters can change without touching the original.
    /// </summary>
    public class PlayerResult : ICopyable
    {
        #region Serialized Fields
        public PlayerIndex PlayerIndex;
        public BallGroup BallSet;
        
        public int Sunk;
        public int ShotsTaken;
        public int Fouls;
        public int Wins;
        #endregion


        /// <summary>
        /// base.ToString() is object's version and yields the type name, so the text starts with
        /// the class name and then lists one indented field per line.
        /// </summary>
        public override String ToString()
        {
            return String.Format("{0}:\r\n\tPlayerIndex = {1}\r\n\tBallSet     = {2}\r\n\tSunk        = {3}\r\n\tShotsTaken  = {4}\r\n\tFouls       = {5}\r\n\tWins        = {6}\r\n",
                base.ToString(), PlayerIndex, BallSet, Sunk, ShotsTaken, Fouls, Wins);
        }

        public object Copy()
        {
            PlayerResult copy = new PlayerResult();
            copy.PlayerIndex = PlayerIndex;
            copy.BallSet = BallSet;
            copy.Sunk = Sunk;
            copy.ShotsTaken = ShotsTaken;
            copy.Fouls = Fouls;
            copy.Wins = Wins;
            return copy;
        }
    }

    /// <summary>
    /// Camera parameters kept by value. The Player camera properties copy it, change position,
    /// target and up, and leave the projection fields as they were.
    /// </summary>
    public struct Camera : ICopyable
    {
        public Vector3 Position;
        public Vector3 Target;
        public Vector3 UpVector;
        public AnimationState State;
        public float Fov;
        public float AspectRatio;
        public float Near, Far;
        public byte GamerID;

        public Object Copy()
        {
            Camera copy = new Camera();
            copy.Position = Position;
            copy.Target = Target;
            copy.UpVector = UpVector;
            copy.State = State;
            copy.Fov = Fov;
            copy.AspectRatio = AspectRatio;
            copy.Near = Near;
            copy.Far = Far;
            copy.GamerID = GamerID;
            return copy;
        }
    }

    /// <summary>
    /// Cue settings for one shot. Strength, pitch, spins and heading are read by ShotCueCoord and
    /// the camera properties of Player.
    /// </summary>
    public struct Shot : ICopyable
    {
        public float Strength;
        public float Pitch;
        public float HorizontalSpin, VerticalSpin;
        public float Heading;
        public byte GamerID;

        public Object Copy()
        {
            Shot copy = new Shot();
            copy.Strength = Strength;
            copy.Pitch = Pitch;
            copy.HorizontalSpin = HorizontalSpin;
            copy.VerticalSpin = VerticalSpin;
            copy.Heading = Heading;
            copy.GamerID = GamerID;
            return copy;
        }
    }

    /// <summary>
    /// Per-gamer state for one participant: gamepad snapshot, profile, shot, camera, hints and
    /// match counters. Property setters push changes onward through RaisePropertyChanged or
    /// straight to BilliardGame.
    /// </summary>
    public class Player : IPlayer
    {
        #region GamePad Movement
        public bool InputEnabled
        {
            get
            {
                return inputEnabled;
            }
            set
            {                
                inputEnabled = value;
                Program.WriteLine(inputEnabled);
            }
        }

        /// <summary>
        /// Gets or Sets Buttons.
        /// </summary>
        public GamePadButtons Buttons
        {
            get { return buttons; }
            set
            {
                // Assigning an equal snapshot returns here, so the change hook runs only on a real
                // change.
                if (buttons == value)
                    return;

                string item = string.Empty;

                // Only the first differing button in this fixed order is named. If A and X both
                // change in one assignment, item is "A" and the X change is not reported
                // separately.
                if (buttons.A != value.A)
                    item = "A";
                else if (buttons.B != value.B)
                    item = "B";
                else if (buttons.Back != value.Back)
                    item = "Back";
                else if (buttons.BigButton != value.BigButton)
                    item = "BigButton";
                else if (buttons.LeftShoulder != value.LeftShoulder)
                    item = "LeftShoulder";
                else if (buttons.LeftStick != value.LeftStick)
                    item = "LeftStick";
                else if (buttons.RightShoulder != value.RightShoulder)
                    item = "RightShoulder";
                else if (buttons.RightStick != value.RightStick)
                    item = "RightStick";
                else if (buttons.Start != value.Start)
                    item = "Start";
                else if (buttons.X != value.X)
                    item = "X";
                else if (buttons.Y != value.Y)
                    item = "Y";

                // The field is stored before the hook runs, so an override that reads Buttons sees
                // the new state.
                buttons = value;
                OnGamePadPropertyChanged(buttons, item);
            }
        }

        /// <summary>
        /// Gets or Sets DPad.
        /// </summary>
        public GamePadDPad DPad
        {
            get { return dPad; }
            set
            {
                if (dPad == value)
                    return;

                string item = string.Empty;

                // As with buttons, only the first changed direction (Up, Down, Left, Right) is
                // passed to the hook.
                if (dPad.Up != value.Up)
                    item = "Up";
                else if (dPad.Down != value.Down)
                    item = "Down";
                else if (dPad.Left != value.Left)
                    item = "Left";
                else if (dPad.Right != value.Right)
                    item = "Right";

                dPad = value;
                OnGamePadPropertyChanged(dPad, item);
            }
        }

        /// <summary>
        /// Gets or Sets ThumbSticks.
        /// </summary>
        public GamePadThumbSticks ThumbSticks
        {
            get { return thumbSticks; }
            // Analog input has no per-item name, so any change at all fires the hook.
            set
            {
                if (thumbSticks == value)
                    return;
                thumbSticks = value;
                OnGamePadPropertyChanged(thumbSticks);
            }
        }

        /// <summary>
        /// Gets or Sets Triggers.
        /// </summary>
        public GamePadTriggers Triggers
        {
            get { return triggers; }
            set
            {
                if (triggers == value)
                    return;
                triggers = value;
                OnGamePadPropertyChanged(triggers);
            }
        }

        /// <summary>
        /// Empty hooks that derived players override. The setter picks the overload by argument
        /// type; buttons and D-pad also pass the changed item's name.
        /// </summary>
        protected virtual void OnGamePadPropertyChanged(GamePadButtons buttons, string item) { }
        protected virtual void OnGamePadPropertyChanged(GamePadDPad dPad, string item) { }
        protected virtual void OnGamePadPropertyChanged(GamePadThumbSticks thumbSticks) { }
        protected virtual void OnGamePadPropertyChanged(GamePadTriggers triggers) { }
        #endregion

        #region Fields
        /// <summary>
        /// Last snapshots assigned through the input properties; these are what the equality checks
        /// compare against.
        /// </summary>
        private GamePadButtons buttons;
        private GamePadDPad dPad;
        private GamePadThumbSticks thumbSticks;
        private GamePadTriggers triggers;
        private bool inputEnabled;

        protected Proxy proxyField;
        protected Profile profileField;
        protected Shot shotField;

        protected Camera cameraField;
        protected Vector3 hintBallField, hintTargetField;
        protected BallPath hintPathField;
        protected Coord cueCoordField;
        protected byte idField;
        /// <summary>
        /// 0 picks the zoom-out offset in AimCamera and 1 the zoom-in offset.
        /// </summary>
        protected float zoomFactorField = 0f;
        protected BallGroup turnGroupField;

        /// <summary>
        /// Length of the current streak of IncrementShot calls since the last ResetShot; it sets
        /// the bonus weight for the next shot.
        /// </summary>
        private int continuousShotsTaken;
        /// <summary>
        /// Bonus tokens built up during the game and added to the profile in UpdateResult.
        /// </summary>
        private int tokenReward;

        private bool ballsSelected = false;

        private PlayerResult result = new PlayerResult();

        #endregion

        /// <summary>
        /// Game that owns this player. It is set only by the full constructor and is used for ball
        /// lookup, shot handling, syncing and commands.
        /// </summary>
        protected BilliardGame mGame;
        #region Constructors
        /// <summary>
        /// Leaves mGame and proxyField null, so members that use the game or Proxy cannot run until
        /// those are supplied.
        /// </summary>
        public Player() { }

        /// <summary>
        /// Stamps the same id on the proxy, profile, shot, camera, hint path and cue coordinate so
        /// every piece of per-player data can be traced to its owner. It reads game.Proxy, so the
        /// game's proxy and sim parameters must already exist.
        /// </summary>
        public Player(BilliardGame game, byte id, string gamertag, PlayerIndex playerIndex)
        {
            mGame = game;
            ID = id;

            proxyField = new Proxy();
            proxyField.GamerID = id;

            Profile profile = new Profile();
            profile.GamerID = id;
            profile.Gamertag = gamertag;
            profile.Index = playerIndex;
            // Going through the Profile setter raises a Profile change, which calls
            // BilliardGame.Instance.UpdateProfileUI, so that instance must exist when a player is
            // built.
            Profile = profile;

            result.PlayerIndex = playerIndex;

            shotField = new Shot();
            shotField.GamerID = id;
            // A new player starts aiming at the top of the strength range.
            shotField.Strength = game.Proxy.SimParams.StrengthRange.Maximum;

            cameraField = new Camera();
            cameraField.Position = Vector3.Zero;
            cameraField.Target = Vector3.Zero;
            cameraField.UpVector = Vector3.Up;
            cameraField.GamerID = id;

            hintBallField = Vector3.Zero;
            hintTargetField = Vector3.Zero;
            hintPathField = new BallPath();
            hintPathField.P1 = Vector3.Zero;
            hintPathField.P2 = Vector3.Zero;
            hintPathField.P3 = Vector3.Zero;
            hintPathField.GamerID = id;

            cueCoordField = new Coord();
            cueCoordField.Pos = Vector3.Zero;
            cueCoordField.Rot = Quaternion.Identity;
            cueCoordField.GamerID = id;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The base RaisePropertyChanged acts only on Profile and Result, so for Proxy, Shot,
        /// Camera, hints, cue and zoom the notification matters only where a derived class
        /// overrides it.
        /// </summary>
        public virtual Proxy Proxy
        {
            get { return proxyField; }
            set
            {
                proxyField = value;
                RaisePropertyChanged(PlayerDataType.Proxy);
            }
        }

        public virtual Profile Profile
        {
            get { return profileField; }
            set
            {
                profileField = value;
                RaisePropertyChanged(PlayerDataType.Profile);
            }
        }

        /// <summary>
        /// Unlike the other setters, this pushes the new result straight to the game instead of
        /// going through RaisePropertyChanged.
        /// </summary>
        public virtual PlayerResult Result
        {
            get { return result; }
            set
            {
                result = value;
                BilliardGame.Instance.UpdatePlayerResult(result);
            }
        }

        public virtual Shot Shot
        {
            get { return shotField; }
            set
            {
                shotField = value;
                RaisePropertyChanged(PlayerDataType.Shot);
            }
        }

        public virtual Camera Camera
        {
            get { return cameraField; }
            set
            {
                cameraField = value;
                RaisePropertyChanged(PlayerDataType.Camera);
            }
        }
        public virtual Vector3 HintBall
        {
            get { return hintBallField; }
            set
            {
                hintBallField = value;
                RaisePropertyChanged(PlayerDataType.HintBall);
            }
        }
        public virtual Vector3 HintTarget
        {
            get { return hintTargetField; }
            set
            {
                hintTargetField = value;
                RaisePropertyChanged(PlayerDataType.HintTarget);
            }
        }
        public virtual BallPath HintPath
        {
            get { return hintPathField; }
            set
            {
                hintPathField = value;
                RaisePropertyChanged(PlayerDataType.HintPath);
            }
        }
        public virtual Coord CueCoord
        {
            get { return cueCoordField; }
            set
            {
                cueCoordField = value;
                RaisePropertyChanged(PlayerDataType.CueCoord);
            }
        }
        /// <summary>
        /// Zero is a special id: RequestSync and every SendData overload return early when it is
        /// zero.
        /// </summary>
        public byte ID { get { return idField; } set { idField = value; } }
        [DefaultValue(typeof(float), "0")]
        public float ZoomFactor
        {
            get { return zoomFactorField; }
            set
            {
                zoomFactorField = value;
                RaisePropertyChanged(PlayerDataType.ZoomFactor);
            }
        }

        /// <summary>
        /// Chooses which ball range GetBallRange returns and therefore which balls BallsSelected
        /// marks.
        /// </summary>
        [DefaultValue(typeof(BallGroup), "0")]
        public BallGroup TurnGroup
        {
            get { return turnGroupField; }
            set { turnGroupField = value; }
        }        

        public virtual PlayerType PlayerType
        {
            get { return PlayerType.Human; }
        }
        #endregion

        /// <summary>
        /// Aiming view centred on the cue ball. The view's zoom offsets are turned by the shot
        /// heading about the up axis and negated, then blended by ZoomFactor; the camera sits at
        /// ballPos minus that blend. MathHelper.Lerp does not clamp, so a ZoomFactor outside 0..1
        /// extrapolates beyond the two offsets.
        /// </summary>
        public Camera AimCamera
        {
            get
            {
                Vector3 f = Camera.Position;
                Vector3 t = Camera.Target;

                Vector3 zoomIn = Proxy.View.ZoomIn;
                Vector3 zoomOut = Proxy.View.ZoomOut;

                //Zoom in/out
                Quaternion rot = Quaternion.CreateFromAxisAngle(Vector3.Up, Shot.Heading);
                // Negating here and subtracting later puts the camera at ball + rotated offset.
                zoomIn = -Vector3.Transform(zoomIn, rot);
                zoomOut = -Vector3.Transform(zoomOut, rot);

                Vector3 half = Vector3.Zero;

                // With ZoomFactor 0.25 and zoomOut.Y = 4, zoomIn.Y = 0, this gives half.Y = 3, so
                // the camera sits 0.75 of the way toward the zoom-out distance.
                half.X = MathHelper.Lerp(zoomOut.X, zoomIn.X, ZoomFactor);
                half.Y = MathHelper.Lerp(zoomOut.Y, zoomIn.Y, ZoomFactor);
                half.Z = MathHelper.Lerp(zoomOut.Z, zoomIn.Z, ZoomFactor);

                // The values set into t and f above are replaced here; only the cue ball position
                // and the blended offset decide the result.
                t = mGame.Balls[ProxyID.WhiteBall].Body.Position;
                f = t - half;

                // Copying the current camera keeps Fov, aspect ratio, clip planes, state and gamer
                // id; only the pose is replaced.
                Camera temp = Camera;
                temp.Position = f;
                temp.Target = t;
                temp.UpVector = Vector3.Up;

                return temp;
            }
        }

        /// <summary>
        /// Overview camera: it looks at the view's fixed target from the zoom-out offset turned by
        /// the shot heading. Unlike AimCamera, the offset is added without negation and the cue
        /// ball's position plays no part.
        /// </summary>
        public Camera PlaybackCamera
        {
            get
            {
                Quaternion headingRot = Quaternion.CreateFromAxisAngle(Vector3.Up, Shot.Heading);

                Vector3 t = Proxy.View.Target;
                Vector3 zoomOut = Proxy.View.ZoomOut;

                // Rotating first and then translating keeps the camera at the same distance from
                // the target for any heading.
                zoomOut = Vector3.Transform(zoomOut, headingRot);
                zoomOut += t;

                Camera temp = Camera;
                temp.Position = zoomOut;
                temp.Target = t;
                temp.UpVector = Vector3.Up;

                return temp;
            }
        }

        /// <summary>
        /// Pose of the cue tip for the current shot. The getter places it two ball radii behind the
        /// cue ball's centre in the shot frame and shifts it sideways by the spin values. The
        /// setter runs the same offset backwards to put the cue ball under a given cue pose.
        /// </summary>
        public Coord ShotCueCoord
        {
            get
            {
                // Yaw is the heading and roll is the negated pitch; the local X axis is the line
                // of the shot.
                Quaternion rot = Quaternion.CreateFromYawPitchRoll(Shot.Heading, 0, -Shot.Pitch);

                float R = Proxy.SimParams.BallRadius;
                // Spins act as percentages of one radius: with R = 0.03 and VerticalSpin 50, the
                // tip is raised by 0.01 × 50 × 0.03 = 0.015.
                Vector3 off = new Vector3(
                            -2.0f * R,
                            0.01f * Shot.VerticalSpin * R,
                            0.01f * Shot.HorizontalSpin * R);

                off = Vector3.Transform(off, rot) + mGame.Balls[ProxyID.WhiteBall].Body.Position;

                return new Coord() { Pos = off, Rot = rot };
            }

            // Moves the cue ball, not the cue. It uses value.Rot as given but takes spin from the
            // current Shot, so setting the getter's own result while Shot is unchanged leaves the
            // ball where it was.
            set
            {
                float R = Proxy.SimParams.BallRadius;
                Vector3 off = new Vector3(
                            -2.0f * R,
                            0.01f * Shot.VerticalSpin * R,
                            0.01f * Shot.HorizontalSpin * R);

                off = Vector3.Transform(off, value.Rot);

                BilliardBall wBall = mGame.Balls[ProxyID.WhiteBall];
                // The ball is also made visible, because the cue ball may have been hidden before
                // being placed again.
                wBall.Body.Position = value.Pos - off;
                wBall.Visible = true;
            }
        }

        #region Methods

        /// <summary>
        /// Turns game messages into ball highlighting; any other message is ignored.
        /// </summary>
        public virtual void OnNotify(Message msg, int param1, int param2)
        {
            switch (msg)
            {
                // Zooming in highlights the player's legal balls only during the turn state;
                // elsewhere the message has no effect.
                case Message.ZOOM_IN:
                    if (!BilliardGame.Instance.IsInState(BilliardState.TurnState))
                        break;

                    BallsSelected = true;
                    break;
                // The end of an animation always clears the highlight, whatever the state.
                case Message.END_OF_ANIMATION:
                    BallsSelected = false;
                    break;
            }
        }

        /// <summary>
        /// Allow each Player to take their chance and process data in stead of Game class.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            UpdateCamera();
        }

        /// <summary>
        /// Tell Profile to update it self from local input.
        /// </summary>
        public virtual void Aim()
        {

        }

        /// <summary>
        /// Fire the shot.
        /// </summary>
        public virtual void Shoot()
        {
            // The shot is synced before the Shoot command goes out and before the local
            // HandleShot, so both the remote and local paths work from the same Shot value.
            RequestSync(PlayerDataType.Shot);
            SendCommand(PlayerCommand.Shoot);
            mGame.HandleShot(Shot, ID);
        }

        /// <summary>
        /// Assigns a new Camera, so Fov, aspect ratio, clip planes, state and gamer id go back to
        /// their defaults instead of being kept as AimCamera keeps them.
        /// </summary>
        public virtual void ResetCamera()
        {
            Camera = new Camera
            {
                Position = Proxy.View.ZoomOut,
                Target = Vector3.Zero,
                UpVector = Vector3.Up
            };
        }

        /// <summary>
        /// The aim state is checked first and returns early. In any state other than aim or
        /// playback the camera keeps its last value.
        /// </summary>
        public virtual void UpdateCamera()
        {
            if (BilliardGame.Instance.IsInState(BilliardState.AimState))
            {
                Camera = AimCamera;
                return;
            }

            if (BilliardGame.Instance.IsInState(BilliardState.PlaybackState))
            {
                Camera = PlaybackCamera;
            }
        }

        public virtual void UpdateHint()
        {

        }

        /// <summary>
        /// Looks up this player again by ID and gives it to the game's sync handler. Nothing
        /// happens for id zero or when the game has no player with that id.
        /// </summary>
        public virtual void RequestSync(PlayerDataType type)
        {
            if (ID == 0)
                return;
            Player player = mGame.GetPlayerByID(ID);
            if (player == null)
                return;
            mGame.HandleSync(type, ref player);
        }

        public virtual void SendCommand(PlayerCommand command)
        {
            mGame.SendCommand(command, ID);
        }

        public virtual void OnHitting(ProxyID ball)
        {

        }

        public virtual void OnPotting(ProxyID ball)
        {

        }
    
        /// <summary>
        /// Only Profile and Result changes reach the game here, updating the profile UI and the
        /// result display. All other data types end without any action unless an override handles
        /// them.
        /// </summary>
        public virtual void RaisePropertyChanged(PlayerDataType type)
        {
            if (type == PlayerDataType.Profile)
            {
                BilliardGame.Instance.UpdateProfileUI(Profile);
                return;
            }

            if (type == PlayerDataType.Result)
            {
                BilliardGame.Instance.UpdatePlayerResult(Result);
            }
        }           

        /// <summary>
        /// The setter writes the flag to each ball in the current turn group's range. It uses
        /// BilliardGame.Instance.Balls, not mGame.
        /// </summary>
        public bool BallsSelected
        {
            get { return ballsSelected; }
            set
            {
                ballsSelected = value;
                ProxyID first, last;
                GetBallRange(out first, out last);
                // Relies on ProxyID values being contiguous from first to last: Solids marks Ball1
                // through Ball7, seven balls, inclusive.
                for (ProxyID i = first; i <= last; i++)
                     BilliardGame.Instance.Balls[i].Selected = ballsSelected;
            }
        }

        public BallGroup BallSet
        {
            set { result.BallSet = value; }
        }

        /// <summary>
        /// Maps the turn group to an inclusive range of ball ids. Both ends start at the white
        /// ball, so a group with no case here selects only the cue ball.
        /// </summary>
        protected void GetBallRange(out ProxyID first, out ProxyID last)
        {
            first = ProxyID.WhiteBall;
            last = ProxyID.WhiteBall;

            switch (TurnGroup)
            {
                // Open covers Ball1 to Ball15, which includes the eight ball.
                case BallGroup.Open:
                    first = ProxyID.Ball1;
                    last = ProxyID.Ball15;
                    break;
                case BallGroup.Solids:
                    first = ProxyID.Ball1;
                    last = ProxyID.Ball7;
                    break;
                case BallGroup.Stripes:
                    first = ProxyID.Ball9;
                    last = ProxyID.Ball15;
                    break;
                case BallGroup.Eight:
                    first = last = ProxyID.Ball8;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Count number of sunk balls for later calculating points.
        /// </summary>
        public void IncrementSunk()
        {
            // Each call raises a Result change, so the game display updates after every counted
            // ball.
            result.Sunk++;
            RaisePropertyChanged(PlayerDataType.Result);
        }

        /// <summary>
        /// Count number of shots taken for later calculating points and tokens.
        /// </summary>
        public void IncrementShot()
        {
            result.ShotsTaken++;
            // The bonus grows with the streak: with TokenPerSunk = 2, three calls without a reset
            // add 0, 2 and 4, giving 6 bonus tokens.
            tokenReward += Statistics.TokenPerSunk * continuousShotsTaken;
            continuousShotsTaken += 1;
            RaisePropertyChanged(PlayerDataType.Result);
        }

        /// <summary>
        /// In Nine Ball rule variant (Million Dollar Game), 
        /// reward point and token only if consecutively potting balls.
        /// </summary>
        public void ResetShot()
        {
            // Only the streak goes back to zero; tokens already earned stay in tokenReward.
            continuousShotsTaken = 0;
            RaisePropertyChanged(PlayerDataType.Result);
        }

        /// <summary>
        /// Count number of fouls for later calculating points.
        /// </summary>
        public void IncrementFoul()
        {
            result.Fouls++;
            RaisePropertyChanged(PlayerDataType.Result);
        }

        /// <summary>
        /// Calculate points and tokens to get awarded at end of game.
        /// </summary>
        /// <param name="won"></param>
        public void UpdateResult(bool won)
        {
            // Adds a win when won is true, ends the streak, then adds this game's points, tokens
            // and one completed game to the profile.
            if (won)
            {
                result.Wins++;
                RaisePropertyChanged(PlayerDataType.Result);
            }

            ResetShot();

            // Profile is a struct, so it is copied out, changed, and assigned back; the setter
            // then raises the Profile change.
            Profile temp = Profile;
            // Example: 4 balls sunk and 10 shots give 4 × PointPerSunk + 10 × PointPerShot points.
            int point = result.Sunk * Statistics.PointPerSunk + result.ShotsTaken * Statistics.PointPerShot;
            // Tokens are the streak bonus plus a flat TokenPerSunk for every sunk ball.
            int token = tokenReward + result.Sunk * Statistics.TokenPerSunk;

            temp.Point += point;
            temp.Token += token;
            temp.GameCompleted += 1;
            Profile = temp;
            RaisePropertyChanged(PlayerDataType.Profile);
        }
        #endregion

        #region Session

        /// <summary>
        /// All SendData overloads share one pattern and differ only in payload type. Each returns
        /// false for gamer id zero or when the game has no session component; otherwise it returns
        /// what the session's SendData reports.
        /// </summary>
        public bool SendData(Profile data, PlayerCommand command, byte gamerId, SendDataOptions options)
        {
            if (gamerId == 0x00)
                return false;
            NetworkSessionComponent session = BilliardGame.Instance.SessionComponent;
            if (session == null)
                return false;
            return session.SendData(data, command, gamerId, options);
        }

        public bool SendData(PlayerResult data, PlayerCommand command, byte gamerId, SendDataOptions options)
        {
            if (gamerId == 0x00)
                return false;
            NetworkSessionComponent session = BilliardGame.Instance.SessionComponent;
            if (session == null)
                return false;
            return session.SendData(data, command, gamerId, options);
        }

        public bool SendData(Shot data, PlayerCommand command, byte gamerId, SendDataOptions options)
        {
            if (gamerId == 0x00)
                return false;
            NetworkSessionComponent session = BilliardGame.Instance.SessionComponent;
            if (session == null)
                return false;
            return session.SendData(data, command, gamerId, options);
        }

        public bool SendData(Coord data, PlayerCommand command, byte gamerId, SendDataOptions options)
        {
            if (gamerId == 0x00)
                return false;
            NetworkSessionComponent session = BilliardGame.Instance.SessionComponent;
            if (session == null)
                return false;
            return session.SendData(data, command, gamerId, options);
        }

        /// <summary>
        /// Same guards as SendData, but it forwards a bare zoom factor through the session's own
        /// SendZoomFactor.
        /// </summary>
        public bool SendZoomFactor(float data, byte gamerId, SendDataOptions options)
        {
            if (gamerId == 0x00)
                return false;
            NetworkSessionComponent session = BilliardGame.Instance.SessionComponent;
            if (session == null)
                return false;
            return session.SendZoomFactor(data, gamerId, options);
        }

        #endregion
    }
}
