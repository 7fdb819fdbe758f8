// Stand-in for Microsoft.Xna.Framework.GamerServices, the Xbox LIVE part of XNA 4.0 that MonoGame lacks:
// sign-in, marketplace and trial, and avatars. Only the members the game calls are here.
// The game is unpaid: IsTrialMode is true and the marketplace buys nothing. Sign-in signs in one local
// profile named after the user of the OS. Avatars have no art: the renderer draws nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>No system overlay ever shows here.</summary>
        public static bool IsVisible { get; set; }

        /// <summary>True: the game has not been bought. Only a test sets it otherwise.</summary>
        public static bool IsTrialMode { get; set; } = true;

        /// <summary>Signs in the one local profile, on PlayerIndex.One.</summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (Gamer.SignedInGamers.Count == 0)
            {
                Gamer.SignedInGamers.SignIn(new SignedInGamer(Environment.UserName, PlayerIndex.One));
            }
        }

        /// <summary>There is no marketplace: nothing is bought.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }

    public sealed class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return false; } }
    }

    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        protected Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public static SignedInGamerCollection SignedInGamers { get { return signedInGamers; } }

        public string Gamertag { get; private set; }
    }

    public sealed class SignedInGamer : Gamer
    {
        private readonly GamerPrivileges privileges = new GamerPrivileges();

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
            : base(gamertag)
        {
            PlayerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex { get; private set; }

        public GamerPrivileges Privileges { get { return privileges; } }
    }

    public sealed class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        public SignedInGamerCollection()
            : base(new List<SignedInGamer>())
        {
        }

        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                {
                    if (gamer.PlayerIndex == index)
                        return gamer;
                }
                return null;
            }
        }

        internal void SignIn(SignedInGamer gamer)
        {
            Items.Add(gamer);
        }
    }

    public enum AvatarAnimationPreset
    {
        Stand0 = 0,
        Celebrate = 1,
    }

    public enum AvatarRendererState
    {
        Loading = 0,
        Ready = 1,
        Unavailable = 2,
    }

    /// <summary>The face of an avatar; there is no face art, so it is always the neutral one.</summary>
    public struct AvatarExpression
    {
    }

    public interface IAvatarAnimation
    {
        ReadOnlyCollection<Matrix> BoneTransforms { get; }
        AvatarExpression Expression { get; }
        void Update(TimeSpan elapsedAnimationTime, bool loop);
    }

    /// <summary>A preset animation: every one of the 71 avatar bones at rest.</summary>
    public class AvatarAnimation : IAvatarAnimation
    {
        internal const int BoneCount = 71;

        private readonly ReadOnlyCollection<Matrix> boneTransforms;

        public AvatarAnimation(AvatarAnimationPreset preset)
        {
            Matrix[] bones = new Matrix[BoneCount];
            for (int i = 0; i < bones.Length; i++)
                bones[i] = Matrix.Identity;
            boneTransforms = new ReadOnlyCollection<Matrix>(bones);
        }

        public ReadOnlyCollection<Matrix> BoneTransforms { get { return boneTransforms; } }

        public AvatarExpression Expression { get { return new AvatarExpression(); } }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
        }
    }

    public class AvatarDescription
    {
        public bool IsValid { get { return true; } }

        public static AvatarDescription CreateRandom()
        {
            return new AvatarDescription();
        }

        /// <summary>Completes at once: the callback runs before this returns.</summary>
        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            TaskCompletionSource<AvatarDescription> source = new TaskCompletionSource<AvatarDescription>(state);
            source.SetResult(new AvatarDescription());
            if (callback != null)
                callback(source.Task);
            return source.Task;
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return ((Task<AvatarDescription>)result).Result;
        }
    }

    /// <summary>Holds an avatar's place in the scene; it has no art, so it draws nothing.</summary>
    public class AvatarRenderer : IDisposable
    {
        private static readonly ReadOnlyCollection<Matrix> bindPose;
        private static readonly ReadOnlyCollection<int> parentBones;

        static AvatarRenderer()
        {
            Matrix[] pose = new Matrix[AvatarAnimation.BoneCount];
            int[] parents = new int[AvatarAnimation.BoneCount];
            for (int i = 0; i < pose.Length; i++)
            {
                pose[i] = Matrix.Identity;
                // The root has no parent; every other bone hangs from the root.
                parents[i] = i == 0 ? -1 : 0;
            }
            bindPose = new ReadOnlyCollection<Matrix>(pose);
            parentBones = new ReadOnlyCollection<int>(parents);
        }

        public AvatarRenderer(AvatarDescription description)
        {
            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }

        public AvatarRendererState State { get { return AvatarRendererState.Ready; } }

        public ReadOnlyCollection<Matrix> BindPose { get { return bindPose; } }

        public ReadOnlyCollection<int> ParentBones { get { return parentBones; } }

        public void Draw(IAvatarAnimation animation)
        {
        }

        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
        }

        public void Dispose()
        {
        }
    }
}
