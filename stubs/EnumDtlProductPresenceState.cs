// Stand-in for the Fuse COM connectivity layer, which talks to real phones and can't be had here.
namespace Fuse
{
    /// <summary>
    /// Whether a phone is on a link
    /// </summary>
    public enum EnumDtlProductPresenceState
    {
        /// <summary>
        /// No phone on the link
        /// </summary>
        enumDtlProductPresenceStateConnectedProductNotPresent,

        /// <summary>
        /// A phone on the link
        /// </summary>
        enumDtlProductPresenceStateConnectedProductPresent
    }
}
