// Stand-in for the Unity engine (UnityEngine.SocialPlatforms): the namespace only, which ActiveUpgradeData imports.
namespace UnityEngine.SocialPlatforms
{
    public enum TimeScope
    {
        Today,
        Week,
        AllTime
    }
}
