/*
 * Loads one base asset bundle. The download starts in the constructor, and Load then requests
 * "characterbase" and "ragdoll" asynchronously from the finished bundle. IsDoneLoading is polled
 * until both requests finish, and it copies the assets into the public fields. AvatarLoader yields
 * on GetWWW before calling Load.
 */
using UnityEngine;
using NinjaWarriorClassLib;

namespace FirstPass
{
    class AvatarBaseLoader
    {
        public string bundleName;
        public string rig;

        private WWW www;
        private AssetBundleRequest avatarBaseRequest = null;
        private AssetBundleRequest avatarRagdollRequest = null;

        public Object avatarBase = null;
        public Object avatarRagdoll = null;

        private bool startedLoading = false;

        public AvatarBaseLoader(string bundleName)
        {
            this.bundleName = bundleName;
            www = new WWW(AvatarSystemManager.AssetbundleBaseURL + bundleName);
        }

        public AvatarBaseLoader(string setName, string bundleName)
        {
            this.bundleName = bundleName;
            this.rig = setName;
            www = new WWW(AvatarSystemManager.AssetbundleBaseURL + bundleName);
        }

        public bool IsLoading
        {
            // && binds tighter than ||, so this stays true from the moment Load runs, even after
            // both requests finish. AvatarLoader uses it to call Load only once.
            get { return avatarBaseRequest != null &&  !avatarBaseRequest.isDone || startedLoading; }
            private set { }
        }

        public WWW GetWWW()
        {
            return www;
        }

        public void Load()
        {
            avatarBaseRequest = www.assetBundle.LoadAsync("characterbase", typeof(GameObject));
            avatarRagdollRequest = www.assetBundle.LoadAsync("ragdoll", typeof(GameObject));
            startedLoading = true;
        }

        public bool IsDoneLoading()
        {
            // Before Load, both requests are null, so this returns true while both assets are
            // still null.
            if (avatarBaseRequest != null)
            {
                if (avatarBaseRequest.isDone)
                {
                    avatarBase = avatarBaseRequest.asset;
                }
                else
                {
                    return false;
                }
            }

            if (avatarRagdollRequest != null)
            {
                if (avatarRagdollRequest.isDone)
                {
                    avatarRagdoll = avatarRagdollRequest.asset;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
    }
}
