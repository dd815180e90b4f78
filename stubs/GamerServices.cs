// Stands in for Microsoft.Xna.Framework.GamerServices, the Xbox 360's sign-in, Guide and
// marketplace (the avatar types are in Avatar.cs). One gamer is signed in at PlayerIndex.One,
// on Live and allowed online sessions; the gamertag comes from the DANCE_GAMERTAG setting.
// The game is always a trial: only code setting Guide.SimulateTrialMode = false changes that.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum NotificationPosition
    {
        BottomRight,
    }

    public static class Guide
    {
        // GamerServicesComponent updates left before the marketplace closes again.
        static int m_iUpdatesUntilClose = 0;

        public static bool IsVisible { get; private set; }

        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        public static NotificationPosition NotificationPosition { get; set; } = NotificationPosition.BottomRight;

        /// <summary>
        /// There is only one device, so the selector completes at once with it.
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            TaskCompletionSource<StorageDevice> tcs = new TaskCompletionSource<StorageDevice>(state);
            tcs.SetResult(new StorageDevice());
            if (callback != null)
            {
                callback(tcs.Task);
            }
            return tcs.Task;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        /// <summary>
        /// Opens the guide, which closes on the second GamerServicesComponent update with nothing
        /// bought, so a screen polling IsVisible sees it up and then down.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            IsVisible = true;
            m_iUpdatesUntilClose = 2;
        }

        internal static void Update()
        {
            if (IsVisible && --m_iUpdatesUntilClose <= 0)
            {
                IsVisible = false;
            }
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            Guide.Update();
            base.Update(gameTime);
        }
    }

    public class GamerPrivileges
    {
        public bool AllowOnlineSessions
        {
            get { return true; }
        }
    }

    public class Gamer
    {
        static SignedInGamerCollection m_SignedInGamers;

        public string Gamertag { get; protected set; }

        public static SignedInGamerCollection SignedInGamers
        {
            get
            {
                if (m_SignedInGamers == null)
                {
                    string szTag = Environment.GetEnvironmentVariable("DANCE_GAMERTAG");
                    m_SignedInGamers = new SignedInGamerCollection(new List<SignedInGamer>
                    {
                        new SignedInGamer(string.IsNullOrEmpty(szTag) ? "Player1" : szTag, PlayerIndex.One)
                    });
                }
                return m_SignedInGamers;
            }
        }
    }

    public class SignedInGamer : Gamer
    {
        AvatarDescription m_Avatar;

        internal SignedInGamer(string szGamertag, PlayerIndex playerIndex)
        {
            Gamertag = szGamertag;
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges();
        }

        public PlayerIndex PlayerIndex { get; private set; }

        public bool IsSignedInToLive
        {
            get { return true; }
        }

        public GamerPrivileges Privileges { get; private set; }

        public AvatarDescription Avatar
        {
            get
            {
                if (m_Avatar == null)
                {
                    // A gamer keeps the same avatar from start to start: the bytes come from a
                    // seed made from the gamertag (string.GetHashCode changes with each run).
                    int iSeed = 0;
                    foreach (char c in Gamertag)
                    {
                        iSeed = iSeed * 31 + c;
                    }
                    m_Avatar = AvatarDescription.CreateRandom(new Random(iSeed));
                }
                return m_Avatar;
            }
        }
    }

    public class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> gamers)
            : base(gamers)
        {
        }
    }
}
